/*
 * Runs the timed bid picker. Awake loads the localized header, clears the countdown text and hides
 * the panel. Show enables bidding, turns every bid toggle on and starts a countdown that ticks
 * once per second through LeanTween delayed calls. A bid from a button, or a minimal bid of 1 when
 * the countdown runs out, goes through Bid. Bid locks the UI, passes the value to BidHandler, then
 * slides the panel out and hides it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using BaseClasses;
using CoreManagers;
using Managers;

public class SpadesBiddingPanel : BaseMonoBehaviour
{
    public Text headerText;
    public Text remainingText;
    public GameObject timerBorderRed;
    public GameObject timerBorderGreen;
    public List<Toggle> bidButtons;

    public UnityAction<int> BidHandler;

    int _remainingTime = 0;
    int _delayedCallId = 0;
    bool _canBid = false;

    void Awake()
    {
        base.Awake();

        headerText.text = LocalizationManager.instance.GetLocalizedValue("kSelectBid");
        remainingText.text = string.Empty;
        Hide();
    }

    void OnDestroy()
    {
        base.OnDestroy();
        BidHandler = null;
    }

    public void Show(int remainingFromPrebidding)
    {
        _canBid = true;
        // Integer division drops the odd second of bidTime. For example, a bidTime of 31 with 4
        // seconds carried over gives 15 + 4 = 19.
        _remainingTime = (ConfigManager.instance.bidTime / 2) + remainingFromPrebidding;

        for (int i = 0; i < bidButtons.Count; i++)
        {
            bidButtons[i].isOn = true;
        }
        timerBorderGreen.SetActive(true);
        timerBorderRed.SetActive(false);
        DisplayRemaingTime();

        SlideIn();
        gameObject.SetActive(true);
    }


    void DisplayRemaingTime()
    {
        if (this == null || this.gameObject == null)
        {
            return;
        }
        remainingText.text = _remainingTime.ToString();

        // Exactly one border is active at a time: 10 shows green and 9 shows red.
        timerBorderGreen.SetActive(_remainingTime > 9);
        timerBorderRed.SetActive(_remainingTime < 10);

        // The value is shown before it is decremented. Starting at 19, the text runs from 19 down
        // to 0, and the call that shows 0 submits the bid at once.
        if (_remainingTime > 0)
        {
            _remainingTime--;
            //time count
            _delayedCallId = LeanTween.delayedCall(1f, DisplayRemaingTime).id;
        }
        else
        {
            // This only takes effect while _canBid is still true. A tapped bid already cleared it
            // and cancelled the pending tick.
            Bid(1); // just as minimal bid
        }
    }

    void LockUI()
    {
        _canBid = false;
        // Cancelling the stored id stops the countdown chain, so an expired timer cannot bid after
        // the UI is locked.
        LeanTween.cancel(_delayedCallId);
        for (int i = 0; i < bidButtons.Count; i++)
        {
            bidButtons[i].isOn = false;
        }
    }

    public void Hide()
    {
        LockUI();
        SendToTopCenter();
        gameObject.SetActive(false);
        // Awake also reaches this line, so the notification is posted once before any Show.
        NotificationCenter.instance.PostNotification(this, SPConstants.NotificationType.RemoveBlackBackground);
    }

    public void Bid(int bidValue)
    {
        // Rejects a second submission, such as a double tap or a timer expiry racing a tap.
        if (_canBid == false)
            return;

        LockUI();
        BidHandler(bidValue);
        // Hide is passed to SlideOut as its callback, so the panel is deactivated only through
        // that path.
        SlideOut(Hide);
    }
}
