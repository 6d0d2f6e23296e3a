/*
 * Uses the same countdown as the bid panel, this time for choosing the trump. Show starts a
 * one-second tick from setTrumpTime. SelectTrump accepts a suit only while selection is open, then
 * locks the panel, hands the suit to SetTrumpHandler and slides out. LockUI cancels the pending
 * tick, so a timeout cannot follow a choice.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using BaseClasses;
using CoreManagers;
using Managers;

// The Auction's winner chooses the trump: the suit buttons call SelectTrump with the card type (1 Clubs, 2 Diamonds,
// 3 Hearts, 4 Spades). When the time runs out, spades are trumps.
public class SelectTrumpPanel : BaseMonoBehaviour
{
    public Text remainingText;
    public GameObject timerBorderRed;
    public GameObject timerBorderGreen;

    public UnityAction<int> SetTrumpHandler;

    int _remainingTime = 0;
    int _delayedCallId = 0;
    bool _canSelect = false;

    void Awake()
    {
        base.Awake();

        remainingText.text = string.Empty;
        // Hide runs LockUI, so the panel starts hidden with selection closed.
        Hide();
    }

    void OnDestroy()
    {
        base.OnDestroy();
        SetTrumpHandler = null;
    }

    public void Show()
    {
        _canSelect = true;
        _remainingTime = ConfigManager.instance.setTrumpTime;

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

        // Green from 10 up, red from 9 down.
        timerBorderGreen.SetActive(_remainingTime > 9);
        timerBorderRed.SetActive(_remainingTime < 10);

        if (_remainingTime > 0)
        {
            _remainingTime--;
            _delayedCallId = LeanTween.delayedCall(1f, DisplayRemaingTime).id;
        }
        else
        {
            SelectTrump((int)SPConstants.CardType.Spades);
        }
    }

    void LockUI()
    {
        _canSelect = false;
        LeanTween.cancel(_delayedCallId);
    }

    public void Hide()
    {
        LockUI();
        SendToTopCenter();
        gameObject.SetActive(false);
        NotificationCenter.instance.PostNotification(this, SPConstants.NotificationType.RemoveBlackBackground);
    }

    public void SelectTrump(int trump)
    {
        if (_canSelect == false)
            return;

        // Values outside Clubs to Spades, such as 0 or 5, are ignored and selection stays open.
        if (trump < (int)SPConstants.CardType.Clubs || trump > (int)SPConstants.CardType.Spades)
            return;

        LockUI();
        SetTrumpHandler(trump);
        SlideOut(Hide);
    }
}
