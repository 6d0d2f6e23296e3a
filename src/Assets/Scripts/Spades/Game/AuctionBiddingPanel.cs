/*
 * Runs one bid turn. Show enables only the bids above maxBid and starts a countdown that ticks
 * once a second; when the countdown reaches zero the panel passes. Bid checks the value, locks the
 * buttons and the timer, hands the value to BidHandler and slides out. LockUI is the one place
 * that stops the countdown, and every exit runs it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using BaseClasses;
using CoreManagers;
using Managers;

// The Auction bid: a bid higher than the highest bid so far, or pass (-1). bidButtons[i] stands for the bid i + 1;
// its button calls Bid(i + 1), the pass button Bid(-1).
public class AuctionBiddingPanel : BaseMonoBehaviour
{
    public Text headerText;
    public Text remainingText;
    public GameObject timerBorderRed;
    public GameObject timerBorderGreen;
    public List<Toggle> bidButtons;

    public UnityAction<int> BidHandler;

    int _remainingTime = 0;
    int _delayedCallId = 0;
    int _maxBid = 0;
    bool _canBid = false;

    void Awake()
    {
        base.Awake();

        headerText.text = LocalizationManager.instance.GetLocalizedValue("kSelectBid");
        remainingText.text = string.Empty;
        // Hide also locks the buttons and posts RemoveBlackBackground, so the panel starts hidden
        // and inert.
        Hide();
    }

    void OnDestroy()
    {
        base.OnDestroy();
        BidHandler = null;
    }

    public void Show(int maxBid)
    {
        _canBid = true;
        _maxBid = maxBid;
        _remainingTime = ConfigManager.instance.bidTime;

        for (int i = 0; i < bidButtons.Count; i++)
        {
            // With maxBid 7, buttons 0 to 6 (bids 1 to 7) are off and disabled, and bids 8 and up
            // are on.
            bool canBid = i + 1 > _maxBid;
            bidButtons[i].isOn = canBid;
            bidButtons[i].interactable = canBid;
        }
        timerBorderGreen.SetActive(true);
        timerBorderRed.SetActive(false);
        DisplayRemaingTime();

        SlideIn();
        gameObject.SetActive(true);
    }

    void DisplayRemaingTime()
    {
        // A scheduled tick can arrive after the panel is destroyed.
        if (this == null || this.gameObject == null)
        {
            return;
        }
        remainingText.text = _remainingTime.ToString();

        // 10 or more shows the green border, 9 or less the red.
        timerBorderGreen.SetActive(_remainingTime > 9);
        timerBorderRed.SetActive(_remainingTime < 10);

        // With bidTime 15 the text shows 15, 14 … 0 over 15 seconds, and the pass is sent on the
        // tick that shows 0.
        if (_remainingTime > 0)
        {
            _remainingTime--;
            _delayedCallId = LeanTween.delayedCall(1f, DisplayRemaingTime).id;
        }
        else
        {
            Bid(-1); // pass
        }
    }

    void LockUI()
    {
        _canBid = false;
        LeanTween.cancel(_delayedCallId);
        for (int i = 0; i < bidButtons.Count; i++)
        {
            bidButtons[i].isOn = false;
            bidButtons[i].interactable = false;
        }
    }

    public void Hide()
    {
        LockUI();
        SendToTopCenter();
        gameObject.SetActive(false);
        NotificationCenter.instance.PostNotification(this, SPConstants.NotificationType.RemoveBlackBackground);
    }

    public void Bid(int bidValue)
    {
        // After a bid, a timeout or Hide, further calls do nothing.
        if (_canBid == false)
            return;

        // a bid must top the highest bid and can be at most the 13 tricks of a hand; a negative bid passes
        if (bidValue >= 0 && (bidValue <= Mathf.Max(_maxBid, 0) || bidValue > 13))
            return;

        // Reaching here with maxBid 7 means Bid(8) to Bid(13) or a pass, since Bid(7) and Bid(14)
        // returned above. LockUI runs before the handler, so a pending tick cannot also pass.
        LockUI();
        BidHandler(bidValue);
        SlideOut(Hide);
    }
}
