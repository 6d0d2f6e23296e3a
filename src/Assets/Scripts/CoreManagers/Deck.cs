/*
 * The local player's hand and the current trick, each held as a list of card GameObjects. AddCard
 * fills the hand. SeeCards or SeeCardsImmediately then bind each card to an MCard by index and
 * connect taps to SelectCard, swipes to ThrowCardHandler, and returns to DeselectCard. AlignCards
 * animates the hand into a centred row. ThrowCard moves a played card from the hand into the trick
 * and slides it toward the table centre. ThrowCardToNorth, West and East do the same for cards
 * thrown into the trick. The GiveTrickTo methods send all trick cards off toward one screen edge
 * and destroy them. HighlightThrowableCards narrows input to the cards that may be played.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;
using BaseClasses;

public class Deck : BaseMonoBehaviour
{
	public GameObject cardPrefab;
	public RectTransform rectTransform;
	/// <summary>
	/// Pixel width at a reference scale; AlignCards converts it with Screen.width / 3532.8.
	/// </summary>
	public int cardWidth;
	
	private List<GameObject> _cards;
	private List<GameObject> _trick;
	private float _width;

	public const float AUTOLAYOUT_TIME = 0.8f;
	
	/// <summary>
	/// Called when a selected card is tapped again, and also handed to every card as its swipe-up
	/// callback.
	/// </summary>
	public UnityAction<MCard, Card> ThrowCardHandler; 
	
	public bool areFacesUp = false;
	public float baseY = 0;
	
	protected new void Awake ()
	{
		base.Awake ();
		_cards = new List<GameObject> ();
		_trick = new List<GameObject>();
		_width = rectTransform.rect.width;
	}
	
	void Start ()
	{
		_width = rectTransform.rect.width;
	}
	
	public void AddCard (GameObject card)
	{
		_cards.Add (card);
	}
	
	public int GetCardCount()
	{
		return _cards.Count;
	}
	
	public void Clear ()
	{
		// Destroys only the hand; trick cards stay until ClearTrick or a GiveTrickTo method
		// removes them.
		areFacesUp = false;
		foreach (GameObject card in _cards)
		{
			Destroy (card);
		}
		
		_cards.Clear ();
	}
	
	public void ClearTrick ()
	{
		foreach (GameObject card in _trick) {
			Destroy(card);
		}
		
		_trick.Clear ();
	}
	
	public void HighlightThrowableCards (List<MCard> mCards)
	{
		if (mCards == null)
			return;

		// Every card is darkened and disabled first, so that after the second pass only the cards
		// listed in mCards are lit and accept input. A null list returns before this; an empty
		// list leaves every card disabled.
		foreach (GameObject card in _cards)
		{
			Card cardScript = card.GetComponent<Card> ();

			cardScript.Blackout ();
			cardScript.SetAsDisabled ();
		}

		foreach (GameObject card in _cards)
		{
			Card cardScript = card.GetComponent<Card> ();
			// Matches on type and value, because the MCard objects in the list need not be the
			// ones bound to the cards.
			if (mCards.Find (x => x.type == cardScript.cardType && x.value == cardScript.cardValue) != null)
			{
				cardScript.Highlight();
				cardScript.SetAsEnabled();
				cardScript.SetAsInDeck();
			}
		}

		AlignCards ();
	}

	public void SetAllCardsAsCanThrowAutomatically()
	{
		foreach (GameObject card in _cards)
		{
			Card cardScript = card.GetComponent<Card>();
			cardScript.SetAsCanThrowAutomatically();
		}
	}
	
	public void SetAllCardsAsCannotThrowAutomatically()
	{
		foreach (GameObject card in _cards)
		{
			Card cardScript = card.GetComponent<Card>();
			cardScript.SetAsCannotThrowAutomatically();
		}
	}
	
	public void AlignCards ()
	{
		GameObject card;
		Vector3 cardPosition = Vector3.zero;
		// Example: with cardWidth 300 on a 1080 px wide screen, cardSize = 300 / 3.2711 ≈ 91.7.
		// With 13 cards, startPos = (1080 − 91.7 × 14) / 2 ≈ −102, so card 12 sits at x ≈ −10 and
		// card 0 at x ≈ 1090.
		float cardSize = cardWidth / (3532.8f / Screen.width);
		int count = _cards.Count;
		float startPos = (Screen.width - (cardSize * ((count + 1)))) / 2;
		// The loop runs from the last index down, and each card is made the last sibling, so card
		// 0 ends up drawn on top as the rightmost card.
		for (int j = count - 1; j > -1; j--) {
			card = _cards[j];
			card.transform.SetAsLastSibling();
			cardPosition.x = startPos + (cardSize * ((count+1) - (j+1)));
			cardPosition.y = baseY;

			Card cardScript = card.GetComponent<Card> ();
			cardScript.SetOriginalPosition (cardPosition);

			// The ease-out-back curve overshoots slightly before settling; the scale is reset to 1
			// at the same time.
			LeanTween.move(card, cardPosition, AUTOLAYOUT_TIME).setEaseOutBack();
			LeanTween.scale (card, Vector3.one, AUTOLAYOUT_TIME);
		}
	}
	
	public void SeeCards(List<MCard> hand)
	{
		int count = _cards.Count;
		for (int i = count-1; i>-1; i--)
		{
			GameObject card = _cards[i];
			Card cardScript = card.GetComponent<Card>();
			// Cards are bound to hand entries by index, so hand needs at least as many entries as
			// there are cards.
			cardScript.InitializeForDeck(hand[i],SelectCard,ThrowCardHandler,DeselectCard);
			
			// The flips are staggered by (13 − i) × 0.07 s. Card 12 turns after 0.07 s and card 0
			// after 0.91 s. The check skips the flip if the deck was destroyed before the call
			// fired.
			LeanTween.delayedCall ( (13 - i) * 0.07f, delegate{
				if(this == null || gameObject == null){
					return;
				}
				cardScript.SeeFace();
			});
		}
		
		// Set at once, even though the flips are still pending.
		areFacesUp = true;
	}

	public void SeeCardsImmediately(List<MCard> hand)
	{
		int count = _cards.Count;
		for (int i = count-1; i>-1; i--)
		{
			GameObject card = _cards[i];
			Card cardScript = card.GetComponent<Card>();
			
			cardScript.InitializeForDeck(hand[i],SelectCard,ThrowCardHandler,DeselectCard);
			cardScript.SeeFaceImmediately();
		}
		
		areFacesUp = true;
	}
	
	public void ThrowCard (MCard card)
	{
		Card cardScript = null;
		// Linear search by type and value for the hand entry of the played card.
		for (int i=0; i<_cards.Count; i++)
		{
			cardScript = _cards[i].GetComponent<Card> ();
			if (cardScript.cardType == card.type && cardScript.cardValue == card.value)
			{
				break;
			}
		}

		// The card leaves the hand first, so the disable, deselect and highlight loops pass it
		// over and AlignCards closes the gap it left.
		RemoveThrownCardFromDeck (cardScript);
		DisableAllCards ();
		DeselectAllCards ();
		HighlightAllCards ();
		// A card thrown from this hand always lands at the south slot, 85 px below the screen
		// centre.
		ThrowCardToSouth (cardScript);
		AlignCards ();
	}

	private void SelectCard (Card sender)
	{
		// The first tap on a card deselects the others and raises this one; a tap on the already
		// raised card throws it.
		if (sender.HasSelected())
		{
			ThrowCardHandler (sender.GetMCard(), sender);
			return;
		}

		DeselectAllCards ();
		sender.Select();
	}

	private void DeselectCard (Card sender)
	{
		sender.Deselect ();
	}
	
	public void GiveTrickToNorth()
	{
		// Drains from the front. The completion handler later calls Remove again, and List.Remove
		// on a missing item just returns false.
		while (_trick.Count > 0)
		{
			GameObject card = _trick[0];
			_trick.RemoveAt (0);
			GiveCardToPositionWithAngle (card, new Vector2(Screen.width/2,Screen.height), 180);
		}
	}
	
	public void GiveTrickToSouth()
	{
		while (_trick.Count > 0)
		{
			GameObject card = _trick[0];
			_trick.RemoveAt (0);
			GiveCardToPositionWithAngle (card, new Vector2(Screen.width/2,0), 0);
		}
	}
	
	public void GiveTrickToWest()
	{
		while (_trick.Count > 0)
		{
			GameObject card = _trick[0];
			_trick.RemoveAt (0);
			// West and East targets sit at two thirds of the screen height; for example, 1920 /
			// 1.5 = 1280.
			GiveCardToPositionWithAngle (card, new Vector2(0,Screen.height / 1.5f), 270);
		}
	}
	
	public void GiveTrickToEast()
	{
		while (_trick.Count > 0)
		{
			GameObject card = _trick[0];
			_trick.RemoveAt (0);
			GiveCardToPositionWithAngle (card, new Vector2(Screen.width,Screen.height / 1.5f), 90);
		}
	}
	
	private void GiveCardToPositionWithAngle(GameObject card, Vector2 to, float angle)
	{
		// Each animation waits 0.8 s, the same as AUTOLAYOUT_TIME, so the trick stays in view
		// before it rotates, fades and flies off over 0.3 s.
		float delay = AUTOLAYOUT_TIME;
		if (card == null)
			return;

		LeanTween.rotateZ (card, angle, 0.3f).setDelay (delay);
		LeanTween.alphaCanvas (card.GetComponent<CanvasGroup> (), 0f, 0.3f).setDelay (delay);
		LeanTween.move(card, to, 0.3f).setEaseInBack().setOnComplete( delegate() {
			// The card or the deck may have been destroyed during the delay; only live objects are
			// removed and destroyed.
			if(this != null && gameObject != null && card != null)
			{
				_trick.Remove(card);				
				Destroy(card);
			}
		}).setDelay (delay);
	}

	public void ThrowCardToNorth(Card card)
	{
		AddThrownCardToTrick(card.gameObject);
		// North lands 80 px above centre, South 85 px below, and West and East 90 px to either
		// side.
		ThrowCardToPositionWithAngle (card, new Vector2(Screen.width/2, Screen.height/2 + 80), 0);
	}
	
	public void ThrowCardToSouth(Card card)
	{
		AddThrownCardToTrick(card.gameObject);
		// throw to south
		ThrowCardToPositionWithAngle(card, new Vector2(Screen.width/2, Screen.height/2 - 85), -180);
	}
	
	public void ThrowCardToWest(Card card)
	{
		AddThrownCardToTrick(card.gameObject);
		ThrowCardToPositionWithAngle(card, new Vector2(Screen.width/2 - 90, Screen.height/2), 90);
	}
	
	public void ThrowCardToEast(Card card)
	{
		AddThrownCardToTrick(card.gameObject);
		ThrowCardToPositionWithAngle(card, new Vector2(Screen.width/2 + 90, Screen.height/2), 270);
	}
	
	private void ThrowCardToPositionWithAngle(Card card, Vector2 to, float angle)
	{
		card.transform.SetAsLastSibling ();
		
		// The shadow offset is set per throw angle; any angle other than these four keeps the
		// previous offset.
		if (angle == 0)
			card.shadowEffect.effectDistance = new Vector2(-8,0);
		
		else if (angle == -180)
			card.shadowEffect.effectDistance = new Vector2(8,0);
		
		else if (angle == 90)
			card.shadowEffect.effectDistance = new Vector2(0,8);
		
		else if (angle == 270)
			card.shadowEffect.effectDistance = new Vector2(0,-8);

		LeanTween.move (card.gameObject, to, 0.6f).setEaseOutCirc ();
		LeanTween.rotateZ (card.gameObject, angle, 0.6f).setEaseOutCirc ();
		LeanTween.scaleX (card.gameObject, Card.SCALE_RATIO_IN_TRICK, 0.6f);
		LeanTween.scaleY (card.gameObject, Card.SCALE_RATIO_IN_TRICK, 0.6f);
		SoundManager.instance.PlayCardThrowSound ();
	}
	
	public void HighlightAllCards ()
	{
		foreach (GameObject card in _cards)
		{
			Card cardScript = card.GetComponent<Card> ();
			cardScript.Highlight ();
		}
	}
	
	public void EnableAllCards ()
	{
		foreach (GameObject card in _cards)
		{
			Card cardScript = card.GetComponent<Card> ();
			cardScript.SetAsEnabled ();
		}
	}
	
	public void DisableAllCards ()
	{
		foreach (GameObject card in _cards)
		{
			Card cardScript = card.GetComponent<Card> ();
			cardScript.SetAsDisabled ();
		}
	}
	
	public void DeselectAllCards ()
	{
		foreach (GameObject card in _cards)
		{
			Card cardScript = card.GetComponent<Card> ();
			DeselectCard (cardScript);
		}
	}
	
	/// <summary>
	/// Marking the card as out of the hand first stops it reacting to further input. The method
	/// returns right after the Remove call, so the foreach never continues over the changed list.
	/// It returns null when no card is equal.
	/// </summary>
	private GameObject RemoveThrownCardFromDeck (Card sender)
	{
		sender.SetAsNotInDeck ();
		
		foreach (GameObject card in _cards)
		{
			if (sender.Equals (card.GetComponent<Card> ()))
			{
				_cards.Remove (card);
				return card;
			}
		}
		
		return null;
	}

	public void AddThrownCardToTrick (GameObject card)
	{
		Card cardScript = card.GetComponent<Card> ();
		// Stops hand tweens such as the AlignCards move, so they do not compete with the throw
		// animation.
		cardScript.StopAnyTween ();
		_trick.Add (card);
	}
}
