using BaseClasses;
using Managers;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

// Asks before standing up from, or leaving, a game in progress: doing so costs the penalty shown.
public class LeaveGamePopup : BaseMonoBehaviour
{
    public Text headerText;
    public Text descriptionText;
    public Text penaltyText;
    public Text yesButtonText;
    public Text noButtonText;

    /// <summary>
    /// Receives the justStand value that Show was given: true means stand up, false means leave the
    /// table.
    /// </summary>
    public UnityAction<bool> LeaveGameYesHandler;

    private bool _justStand;

    private new void Awake () {
        base.Awake ();
        yesButtonText.text = LocalizationManager.instance.GetLocalizedValue ("kYes");
        noButtonText.text = LocalizationManager.instance.GetLocalizedValue ("kNo");
        // The popup starts hidden. Only Show makes it active.
        Hide ();
    }

    private new void OnDestroy () {
        base.OnDestroy ();
        // Drops the subscriber so it is no longer referenced once the popup is gone.
        LeaveGameYesHandler = null;
    }

    // penalty: the coins lost; justStand: stand up and stay at the table as a spectator, else leave the table
    public void Show (int penalty, bool justStand) {
        // The mode is kept so that Yes can report whether this was a stand-up or a leave.
        _justStand = justStand;
        headerText.text = LocalizationManager.instance.GetLocalizedValue (justStand ? "kStand" : "kQuitGameHeader");
        descriptionText.text = LocalizationManager.instance.GetLocalizedValue ("kQuitGameDesc");
        penaltyText.text = LocalizationManager.instance.GetLocalizedValue ("kXCoins", penalty.FormatTR ());
        SlideIn ();
        gameObject.SetActive (true);
    }

    public void Hide () {
        SendToTopCenter ();
        gameObject.SetActive (false);
        // The dimmed background behind the popup goes away together with it.
        NotificationCenter.instance.PostNotification (this, SPConstants.NotificationType.RemoveBlackBackground);
    }

    public void Yes () {
        if (LeaveGameYesHandler != null) {
            // The subscriber runs before the slide-out starts. A missing subscriber only closes
            // the popup.
            LeaveGameYesHandler (_justStand);
        }
        SlideOut (Hide);
    }

    public void No () {
        SlideOut (Hide);
    }
}
