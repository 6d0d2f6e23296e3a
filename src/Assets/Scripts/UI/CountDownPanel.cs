/*
 * Game-start countdown that shows the seconds remaining and ticks once a second through chained
 * LeanTween delayed calls. It slides out to Hide when the time runs out or when the player chooses
 * Continue or Stand.
 */
using BaseClasses;
using Managers;
using UnityEngine;
using UnityEngine.UI;

public class CountDownPanel : BaseMonoBehaviour
{

	public Text headerText;
	public Text infoText;
	public Text remainingText;
	public GameObject timerBorderRed;
	public GameObject timerBorderGreen;
	public Text contineButtonText;
	public Text standButtonText;
	public UnityEngine.Events.UnityAction StandHandler;

	private int _remainingTime;
	private int _delayedCallId;

	private new void Awake()
	{
		base.Awake();
		headerText.text = LocalizationManager.instance.GetLocalizedValue("kGameStarting");
		infoText.text = LocalizationManager.instance.GetLocalizedValue("kGameStartingDesc");
		contineButtonText.text = LocalizationManager.instance.GetLocalizedValue("kContinue");
		standButtonText.text = LocalizationManager.instance.GetLocalizedValue("kStand");
		remainingText.text = string.Empty;
		SendToTopCenter();
		gameObject.SetActive(false);
	}

	private new void OnDestroy()
	{
		base.OnDestroy();
		// Drops the handler so the destroyed panel keeps no reference to it.
		StandHandler = null;
	}

	public void SetData(int remainingTime)
	{
		// Milliseconds become whole seconds by integer division, so 4500 becomes 4.
		_remainingTime = remainingTime / 1000;
		timerBorderGreen.SetActive(false);
		timerBorderRed.SetActive(false);
		DisplayRemaingTime();
		SlideIn();
		gameObject.SetActive(true);
	}

	private void DisplayRemaingTime()
	{
		if (this == null || gameObject == null)
			return;
		remainingText.text = _remainingTime + string.Empty;
		// Shows the current value, then schedules the next tick; 3000 ms shows 3, 2, 1 and 0, then
		// slides out on 0.
		if (_remainingTime > 0)
		{
			_remainingTime--;
			_delayedCallId = LeanTween.delayedCall(1, DisplayRemaingTime).id;
		}
		else
		{
			SlideOut(this.Hide);
		}
	}

	public void Hide()
	{
		// Cancelling the stored id stops a pending tick when the panel is hidden early through
		// Continue or Stand.
		LeanTween.cancel(_delayedCallId);
		SendToTopCenter();
		gameObject.SetActive(false);
		NotificationCenter.instance.PostNotification(this, SPConstants.NotificationType.RemoveBlackBackground);
	}

	public void Continue()
	{
		SlideOut(this.Hide);
	}

	public void Stand()
	{
		StandHandler();
		SlideOut(this.Hide);
	}

}
