/*
 * Shows a toast-style message that slides in from the left, takes a background sprite from the
 * feedback type, and slides back out and destroys itself when clicked. DisplayMessage has to run
 * first because it records the width that Close uses as the off-screen x. Update's click check
 * runs the optional click action before closing, and destruction fires the close notification.
 */
using Managers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class InfoMessage : MonoBehaviour
{
	/// <summary>
	/// Invoked from OnDestroy, so it fires whenever the object is destroyed, not only after a
	/// click.
	/// </summary>
	public UnityAction NotifyDelegateOnClose = null;

	public UnityAction ClickAction = null;
	public Text MessageText;
	public Image BG;
	public LayoutElement LE;
    public ContentSizeFitter CSF;

	public Sprite ErrorBG;
	public Sprite SuccessBG;
	public Sprite InfoBG;

	/// <summary>
	/// Preferred width captured in DisplayMessage; it stays 0 until then, so a Close before
	/// DisplayMessage slides to x = 0.
	/// </summary>
	float width = 0;
	// Use this for initialization
	void Awake ()
	{
	
	}
 
	void Update ()
	{
		// Reacts to a left-button press whose screen position falls inside this object's rect,
		// with no Button component involved.
		if (Input.GetMouseButtonDown(0) && RectTransformUtility.RectangleContainsScreenPoint(gameObject.GetComponent<RectTransform>(), Input.mousePosition))
		{
			if (ClickAction != null)
			{
				ClickAction();
			}
			
			Close();
		}
	
	}

	public void DisplayMessage(string message, SPConstants.FeedbackType feedbackType, UnityAction clickAction)
	{
		MessageText.text = message.ToUpperTR();
		

		transform.SetAsLastSibling();
        width = LE.preferredWidth;
		ClickAction = clickAction;
		// Places the message its preferred width left of x = 0 and 10 units below the screen's
		// top, so the tween below slides it in to x = 0.
		transform.position = new Vector3(-width, Screen.height - 10, 0);
		BG.overrideSprite = InfoBG;
        if (feedbackType == SPConstants.FeedbackType.Negative)
            BG.overrideSprite = ErrorBG;
        else if (feedbackType == SPConstants.FeedbackType.Positive)
            BG.overrideSprite = SuccessBG;
        else if (feedbackType == SPConstants.FeedbackType.None)
        {
        }
		LeanTween.moveX(gameObject, 0, 0.6f).setEase(LeanTweenType.easeOutCubic);
	}
	void OnDestroy()
	{
		if (NotifyDelegateOnClose != null)
			NotifyDelegateOnClose();
	}
	public void Close()
	{
		// The guard skips Destroy if the object was already destroyed before the 0.4 s tween
		// completed.
		LeanTween.moveX(gameObject, -width, 0.4f).setEase(LeanTweenType.easeInCubic).setOnComplete(() => { if (this == null || gameObject == null) return;  Destroy(gameObject); });
	}
}
