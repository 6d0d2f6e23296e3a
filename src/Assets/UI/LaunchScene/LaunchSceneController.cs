/*
 * Drives the launch screen's loading bar and shows alerts in response to three notifications. Each
 * frame, Update reads AssetBundleManager's progress and maps it onto the text, the fill image and
 * the sparkle position. An UpdateRequired notification stores the update URL and sets a flag. From
 * then on, every ApplicationDidBecomeActive notification shows the update alert again, and its OK
 * button opens that URL. A ban notification converts the ban's end time to the local clock and
 * shows an access-denied alert with that date.
 */
using System;
using Managers;
using UnityEngine;
using UnityEngine.UI;
using CoreManagers;
using System.Globalization;

public class LaunchSceneController : BaseClasses.BaseSceneController
{
    private bool _updateRequired;
    private string _loadingStr;
    private float _sparkleStartingPosX;
    public float loadingBarWidth;
    public Text loadingText;
    public Image loadingFillImage;
    public Image sparkleImage;
    private AlertWindow _alertWindow;
    private string _updateURL;

    void Awake()
    {
        base.Awake();
    }

	// Use this for initialization
	void Start ()
    {
        base.Start();
        _alertWindow = AlertWindow.Instance();
        SubscribeToNotificationWithSelector(SPConstants.NotificationType.UpdateRequired, UpdateRequired);
        SubscribeToNotificationWithSelector(SPConstants.NotificationType.ShowBannedAlert, UserBanned);
        SubscribeToNotificationWithSelector(SPConstants.NotificationType.ApplicationDidBecomeActive, CheckIfUpdateRequired);

        _loadingStr = LocalizationManager.instance.GetLocalizedValue("kLoading");
        // Captured once, so the sparkle is always placed relative to its design-time start rather
        // than its position in the last frame.
        _sparkleStartingPosX = sparkleImage.rectTransform.anchoredPosition.x;
    }

    void Update()
    {
        if (this == null || gameObject == null) return;
        loadingText.text = _loadingStr + " % " + AssetBundleManager.instance.progressValue.ToString();
        loadingFillImage.fillAmount = AssetBundleManager.instance.progressValue/100f;
        // Progress is divided by 100 for both the fill and the offset. At 50 with loadingBarWidth
        // 400, the fill is 0.5 and the sparkle sits 200 units right of its start x, with its y
        // unchanged.
        sparkleImage.rectTransform.anchoredPosition = new Vector2(_sparkleStartingPosX + ((AssetBundleManager.instance.progressValue / 100f) * loadingBarWidth), sparkleImage.rectTransform.anchoredPosition.y);
    }

    private void CheckIfUpdateRequired(Managers.Notification notification)
    {
        // Once an update has been flagged, the alert is shown again each time the application
        // becomes active.
        if (_updateRequired)
        {
            _alertWindow.ShowAlertOk(LocalizationManager.instance.GetLocalizedValue("kUpdateRequiredHeader"),
                LocalizationManager.instance.GetLocalizedValue("kUpdateRequiredDescription"), GoToAppStore);
        }
    }

    private void UpdateRequired(Managers.Notification notification)
    {
        // Data is cast to string, and GoToAppStore skips opening the URL while it is still null.
        _updateURL = (string)notification.Data;
        _updateRequired = true;

        _alertWindow.ShowAlertOk(LocalizationManager.instance.GetLocalizedValue("kUpdateRequiredHeader"),
                LocalizationManager.instance.GetLocalizedValue("kUpdateRequiredDescription"), GoToAppStore);
    }

    public void GoToAppStore()
    {
        if (_updateURL != null)
        {
            Application.OpenURL(_updateURL);
        }
    }

    void UserBanned(Managers.Notification notification)
    {
        MLoginBanInfo info = (MLoginBanInfo)notification.Data;
        TimeSpan ts = DateTime.Now - new DateTime(1970, 1, 1);
        // The offset is the local seconds since the epoch minus the server's timestamp, so a local
        // clock 30 s ahead of the server gives 30.
        int serverOffsetSec = Convert.ToInt32(ts.TotalSeconds - info.ServerTimestamp);

        // Shifts the server's ban end by that offset, so the displayed date follows the local
        // clock.
        long bannedFinis = info.EndsAt + serverOffsetSec;
        DateTime date = new DateTime(1970, 1, 1).AddSeconds(bannedFinis);

        _alertWindow.ShowAlertOk(LocalizationManager.instance.GetLocalizedValue("kAccessDenied"),
            LocalizationManager.instance.GetLocalizedValue("kAccessDeniedDescription", date.ToString("dd MMMM yyyy", CultureInfo.CurrentCulture), ConfigManager.instance.ContactMail), null);
    }
}
