/*
 * A single playing card in the hand or on the table. It shows its back until a face is revealed.
 * Taps, holds and upward swipes are passed to callbacks, and selection is animated by moving the
 * card on Y. PointerDown reports a tap through onCardClicked. When auto-throw is on, it also
 * schedules a 1.5 s delayed throw, which PointerUp cancels. OnDrag throws the card once the
 * pointer rises 5 px above the press point, and OnDrop returns an unthrown card through
 * onCardSwipedDown. The isInDeck and isEnabled flags gate all of this, and the callbacks are
 * invoked directly, so InitializeForDeck has to run before input reaches a deck card.
 */
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using BaseClasses;
using CoreManagers;

/// <summary>
/// Only OnDrag arrives through the IDragHandler interface; PointerDown, PointerUp and OnDrop are
/// plain public methods.
/// </summary>
public class Card : BaseMonoBehaviour, IDragHandler
{
	public Image backImage;
	public Image cardImage;
	public Shadow shadowEffect;
	public Image shadow;
	
	public SPConstants.CardType cardType;
	public int cardValue;
	
	public UnityEngine.Events.UnityAction<Card> onCardClicked;
	public UnityEngine.Events.UnityAction<MCard, Card> onCardSwipedUp;
	public UnityEngine.Events.UnityAction<Card> onCardSwipedDown;
	
	/// <summary>
	/// Scale used for cards lying in a trick; Deck's throw animation shrinks cards to this same
	/// ratio.
	/// </summary>
	public const float SCALE_RATIO_IN_TRICK = 0.55f;
	
	/// <summary>
	/// -1000 is a marker for "not measured yet"; ExpandOrShrink fills both Y positions the first
	/// time it runs while the card can be dragged.
	/// </summary>
	private float _selectedYPos = -1000;
	private float _deselectedYPos = -1000;

	private bool _isHighlighted = true;
	private bool _isSelected = false;
	private bool isEnabled = true;
	private bool isInDeck = false;
	
	private bool canThrowAutomatically = false;
	private bool canDrag = false;
	private bool allowThrowing = false;
	private Vector3 originalPosition;
	
	private Vector3 lastMousePosition;
	/// <summary>
	/// Measured in screen pixels, and only on vertical movement away from the press point.
	/// </summary>
	private const int swipeThreshold = 5;
	
	private MCard _mCard;

	private int _initialPosTweenId;
	private int _shrinkTweenId;
	private int _yTweenId;
	/// <summary>
	/// Tween ids are kept so that one animation can be cancelled without stopping the card's other
	/// tweens.
	/// </summary>
	private int _autoThrowTweenId;

	private RectTransform _rectTransform;
	
	protected new void Awake ()
	{
		base.Awake();
		this.cardImage.enabled = false;
		this.backImage.enabled = true;
		this.shadow.enabled = false;
		// The CanvasGroup lets Deck fade the card out with alphaCanvas when a trick is given away.
		gameObject.AddComponent<CanvasGroup> ();
		_rectTransform = gameObject.GetComponent<RectTransform>();
	}

	public void PointerDown()
	{
		if (isInDeck && isEnabled)
		{
			canDrag = true;
			allowThrowing = false;

			onCardClicked(this);
			if (canThrowAutomatically)
			{
				// Holding the card for 1.5 s throws it as if it had been swiped up; releasing
				// sooner reaches PointerUp, which cancels this call.
				_autoThrowTweenId = LeanTween.delayedCall(1.5f, delegate
				{
					canDrag = false;
					allowThrowing = true;
					onCardSwipedUp(_mCard, this);
					// Also clears canDrag, so drag events that are still arriving cannot throw the
					// card a second time.
					SetAsCannotThrowAutomatically();
				}).id;
			}
		}
	}

	public void PointerUp()
	{
		canDrag = false;
		// Releasing the pointer stops the pending hold-to-throw call and ends dragging, but leaves
		// the card where it is.
		LeanTween.cancel(_autoThrowTweenId);
	}
	
	public void OnDrop()
	{
		if (isInDeck && isEnabled)
		{
			canDrag = false;
			// The card stays put only when a throw was flagged and auto-throw is still on; every
			// other drop in deck state hands it back through onCardSwipedDown.
			if (allowThrowing)
			{
				if(!canThrowAutomatically)
					SendToInitialPosition();
			}
			else
			{
				SendToInitialPosition();
			}
		}

	}
	
	public void SendToInitialPosition()
	{
		// When Deck wires the card, this callback is its DeselectCard, which lowers the card to
		// its unselected Y.
		onCardSwipedDown(this);
	}
	
	public void SetOriginalPosition(Vector3 originalPosition)
	{
		this.originalPosition = originalPosition;
	}
	
	public void OnDrag (PointerEventData eventData)
	{
		if (!canDrag)
			return;
		if (isInDeck && isEnabled && canThrowAutomatically)
		{
			PointerEventData data = eventData;
			
			if (data == null)
				return;
			
			// Pointer positions outside the screen rectangle are ignored.
			if(data.position.x > 0 && data.position.x < Screen.width)
			{
				if(data.position.y > 0 && data.position.y < Screen.height)
				{
					// Example: pressed at y=200, a drag to y=204.9 gives (int)4.9 = 4 and is
					// ignored, while y=205 gives 5 and throws. Downward and sideways movement
					// never count.
					if((int)(data.position.y - data.pressPosition.y) >= swipeThreshold)
					{
						LeanTween.cancel(_autoThrowTweenId);
						canDrag = false;
						allowThrowing = true;
						onCardSwipedUp(this._mCard,this);
						SetAsCannotThrowAutomatically();
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Two cards are equal when their type and value match, whatever the object.
	/// Deck.RemoveThrownCardFromDeck finds the hand entry this way.
	/// </summary>
	public override bool Equals(object other)
	{
		if (!(other is Card))
			return false;
		
		return ((Card)other).cardType == this.cardType && ((Card)other).cardValue == this.cardValue;
	}
	
	public MCard GetMCard()
	{
		return _mCard;
	}
	
	public void InitializeForDeck(MCard mCard, UnityEngine.Events.UnityAction<Card> onCardClicked
	                              , UnityEngine.Events.UnityAction<MCard, Card> onCardSwipedUp
	                              , UnityEngine.Events.UnityAction<Card> onCardSwipedDown)
	{
		Initialize (mCard);
		SetAsInDeck ();
		this.onCardClicked = onCardClicked;
		this.onCardSwipedDown = onCardSwipedDown;
		this.onCardSwipedUp = onCardSwipedUp;
	}

	public void InitializeForTrick(MCard mCard)
	{
		Initialize (mCard);
		SetAsNotInDeck ();
		SetAsDisabled ();
		// Trick cards are shrunk to 55% immediately, with no animation.
		transform.localScale = new Vector3 (SCALE_RATIO_IN_TRICK, SCALE_RATIO_IN_TRICK, 1);
		this.cardImage.enabled = true;
		this.backImage.enabled = false;
	}

	/// <summary>
	/// Same as InitializeForTrick except that the current scale is kept.
	/// </summary>
	public void IntializeForLastTrick(MCard mCard)
	{
		Initialize (mCard);
		SetAsNotInDeck ();
		SetAsDisabled ();
		this.cardImage.enabled = true;
		this.backImage.enabled = false;
	}
	
	public void StopAnyTween()
	{
		// Cancels the tweens on the card's own object; tweens running on its child images are not
		// touched.
		LeanTween.cancel (gameObject);
	}

	public void SeeFace()
	{
		// Flip effect: the face starts at zero width and grows to full width over 0.3 s while the
		// back narrows to zero. Meanwhile the card hops 50 units up for 0.1 s and drops back after
		// 0.17 s. The return target is read now, so it is the starting Y.
		this.cardImage.transform.localScale = new Vector3(0,1f,1f);
		this.cardImage.enabled = true;
		LeanTween.scaleX (cardImage.gameObject, 1f, 0.3f);
		LeanTween.scaleX (backImage.gameObject, 0f, 0.3f);
		LeanTween.moveLocalY (gameObject, this.transform.localPosition.y + 50, 0.1f);
		LeanTween.moveLocalY (gameObject, this.transform.localPosition.y, 0.1f).setDelay (0.17f);
	}

	public void SeeFaceImmediately()
	{
		this.cardImage.enabled = true;
		cardImage.transform.localScale = new Vector3(1,1,1);
		// The back is collapsed to zero width rather than disabled, the same end state that
		// SeeFace reaches.
		backImage.transform.localScale = new Vector3(0,1f,1f);
	}
	
	public void Highlight()
	{
		shadow.enabled = false;
		_isHighlighted = true;
	}
	
	public void Blackout()
	{
		// The shadow image is drawn over the card to darken it; Blackout also drops any selection.
		shadow.enabled = true;
		_isHighlighted = false;
		Deselect ();
	}
	
	public void Select()
	{
		_isSelected = true;
		ExpandOrShrink ();
	}
	
	public void Deselect()
	{
		_isSelected = false;
		ExpandOrShrink ();
	}
	
	public bool HasSelected()
	{
		return _isSelected;
	}
	
	public void SetAsInDeck()
	{
		isInDeck = true;
	}
	
	public void SetAsNotInDeck()
	{
		isInDeck = false;
	}
	
	public void SetAsEnabled()
	{
		isEnabled = true;
	}
	
	public void SetAsDisabled()
	{
		isEnabled = false;
	}
	
	public void SetAsCanThrowAutomatically()
	{
		canThrowAutomatically = true;
		LeanTween.cancel (_initialPosTweenId);
	}
	
	public void SetAsCannotThrowAutomatically()
	{
		canThrowAutomatically = false;
		canDrag = false;
	}
	
	private void Initialize(MCard mCard)
	{
		_mCard = mCard;
		this.cardType = mCard.type;
		this.cardValue = mCard.value;
		// The sprite key is the numeric card type, an underscore and the value; for example, type
		// 2 and value 11 give "2_11". The shadow uses the same sprite so the darkening overlay has
		// the card's shape.
		Sprite sprite = AssetBundleManager.instance.GetSprite("" + (int) this.cardType + "_" + this.cardValue);

		cardImage.sprite = sprite;
		shadow.sprite = sprite;
		// Every newly bound card starts highlighted, with the shadow hidden.
		Highlight ();
	}
	
	private void ExpandOrShrink()
	{
		// Cards outside the hand never move on selection.
		if (!isInDeck)
			return;
		
		// Example: on the first call while dragging at y=0, the deselected Y becomes 0 and the
		// selected Y becomes 110, and later calls reuse both. Until that first measurement the
		// card does not move at all.
		if (_selectedYPos == -1000 && canDrag) {
			_deselectedYPos = transform.localPosition.y;
			_selectedYPos = transform.localPosition.y + 110;
		}
		
		// Cancelling the previous Y tween first keeps a quick select followed by a deselect from
		// fighting over the card's position.
		LeanTween.cancel (_yTweenId);
		if (_selectedYPos != -1000) {
			_yTweenId = LeanTween.moveLocalY (gameObject, _isSelected ? _selectedYPos : _deselectedYPos, 0.3f).id;
		}
	}

}
