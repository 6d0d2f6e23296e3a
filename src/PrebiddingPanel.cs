/*
 * Shows the pre-bid choice panel with a countdown of half the configured bid time, using integer
 * division, so 15 gives 7. DisplayRemaingTime schedules itself every second and plays SeeCards
 * automatically at zero. Bid accepts only the first choice: it locks the panel, reports the choice
 * and seconds left to BidHandler, then slides out and hides. Hide also posts
 * RemoveBlackBackground.
 */
using BaseClasses;
using CoreManagers;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class PrebiddingPanel : BaseMonoBehaviour {
    public Text headerText;
    public Text remainingText;
    public GameObject timerBorderRed;
    public GameObject timerBorderGreen;
    public Text seeCardsButtonText;
    public Text blindNilButtonText;
    public UnityAction<int, int> BidHandler;

    int _remainingTime;
    int _delayedCallId;
    bool _canBid;

    void Awake() {
        base.Awake();
        headerText.text = LocalizationManager.instance.GetLocalizedValue("kSelectBid");
        seeCardsButtonText.text = LocalizationManager.instance.GetLocalizedValue("kSeeCards");
        blindNilButtonText.text = LocalizationManager.instance.GetLocalizedValue("kBlindNil");
        remainingText.text = string.Empty;

        _remainingTime = Singleton<ConfigManager>.instance.bidTime/2;

        // The panel starts hidden and locked.
        Hide();
    }

    public int GetRemainingTime() {
        return _remainingTime;
    }

    void OnDestroy() {
        base.OnDestroy();
        BidHandler = null;
    }

    public void Show() {
        _canBid = true;
        _remainingTime = Singleton<ConfigManager>.instance.bidTime/2;
        timerBorderGreen.SetActive(true);
        timerBorderRed.SetActive(false);
        DisplayRemaingTime();
        SlideIn();
        gameObject.SetActive(true);
    }

    void DisplayRemaingTime() {
        // A delayed call that arrives after the panel is destroyed finds this equal to null in
        // Unity and stops here.
        if (this == null || gameObject == null) return;
        // The count drops right after it is shown, so a bid made while "5" is on screen reports 4.
        // At 10 the border is still green and turns red from 9.
        remainingText.text = _remainingTime + string.Empty;
        timerBorderGreen.SetActive(_remainingTime > 9);
        timerBorderRed.SetActive(_remainingTime < 10);
        if (_remainingTime > 0) {
            _remainingTime--;
            _delayedCallId = LeanTween.delayedCall(1f, DisplayRemaingTime).id;
        } else {
            Bid((int)SPConstants.PrebiddingType.SeeCards);
        }
    }

    void LockUI() {
        _canBid = false;
        LeanTween.cancel(_delayedCallId);
    }

    public void Hide() {
        LockUI();
        SendToTopCenter();
        gameObject.SetActive(false);
        Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.RemoveBlackBackground);
    }

    public void Bid(int bidValue) {
        // The first bid wins: LockUI clears _canBid and cancels the countdown, so a later tap or
        // the timeout cannot bid again.
        if (!_canBid) return;
        LockUI();
        BidHandler(bidValue, _remainingTime);
        SlideOut(Hide);
    }
}
