/*
 * Connects the UTNotifications manager to the game's server and launch flow. Start reads from
 * PlayerPrefs whether a push token has been received in an earlier run; if not, it initializes the
 * notifications manager and resets the badge. WakeUp attaches handlers: a delivered registration
 * id goes to RegisterDeviceToken, a clicked notification is handed to LaunchManager, and arriving
 * notifications clear the badge. RegisterDeviceToken sends the token through WSAPI at once when
 * the user is logged in and the socket is connected. Otherwise it keeps the token and provider
 * name and sends them when ProfileReceived fires.
 */
using System;
using System.Collections.Generic;
using BaseClasses;
using UnityEngine;
using APIs;
using static SPConstants;
using Managers;
using UTNotifications;

namespace CoreManagers
{
    public class PushNotificationManager : Singleton<PushNotificationManager>
    {
        private bool isRegisteredForRemoteNotifications = false;
        private bool isUserPrompetForNativePushPermission = false;
        private bool isUserRejectedNativePushPermission = false;
        /// <summary>
        /// True once a registration id has arrived in this run or an earlier one. It is persisted
        /// under the isPMInitialized PlayerPrefs key and gates the badge reset on resume.
        /// </summary>
        private bool isInitialized = false;
        private Manager notificationsManager;
        /// <summary>
        /// Token and provider name are kept so that ProfileReceived can register them after a
        /// deferred login.
        /// </summary>
        private string _deviceToken;
        private string _providerName;

        private PushNotificationManager()
        {

        }

        void Start()
        {
            base.Start();
            // This field is also reassigned by WakeUp. OnApplicationPause,
            // PromtForNotificationIfRequired and ClearAllNotifications use it without a null
            // check, so one of these assignments must have run first.
            notificationsManager = Manager.Instance;
            if (PlayerPrefs.HasKey("isPMInitialized"))
            {
                this.isInitialized = Convert.ToBoolean(PlayerPrefs.GetInt("isPMInitialized"));
            }
            else
            {
                this.isInitialized = false;
            }
            
            // Initialize only runs here when no token has been recorded yet; later launches skip
            // it.
            if (notificationsManager != null&!this.isInitialized)
            {
                notificationsManager.Initialize(true);
                notificationsManager.SetBadge(0);
            }
        }

        void OnApplicationPause(bool pauseStatus)
        {
            // pauseStatus is false when the app resumes. The badge is cleared only after a token
            // has been received.
            if (!pauseStatus&&this.isInitialized)
            {
                notificationsManager.SetBadge(0);
            }
        }

        /// <summary>
        /// Call this once: each call adds another handler to every event, so a second call would
        /// register the token twice.
        /// </summary>
        public void WakeUp()
        {
            notificationsManager = Manager.Instance;

            notificationsManager.OnSendRegistrationId += (string providerName, string registrationId) => {
                this.RegisterDeviceToken(providerName, registrationId);
            };
                
            notificationsManager.OnNotificationClicked += (ReceivedNotification notification) => {
                // The clicked notification is only stored on LaunchManager for that class to read.
                Singleton<LaunchManager>.instance.notification = notification;
            };

            notificationsManager.OnNotificationsReceived += (IList<ReceivedNotification> receivedNotifications) => {
                notificationsManager.SetBadge(0);
            };
        }

        /// <summary>
        /// Marking the manager initialized comes first, so even a deferred registration stops Start
        /// from calling Initialize on the next launch. Only the APNS and FCM provider names are
        /// sent to the server; any other name is stored and nothing more.
        /// </summary>
        private void RegisterDeviceToken(string providerName, string receivedDeviceToken)
        {
            this.isInitialized = true;
            PlayerPrefs.SetInt("isPMInitialized", 1);

            _deviceToken = receivedDeviceToken;
            _providerName = providerName;
            if (Singleton<RegisterLoginManager>.instance.isLoggedIn && Singleton<WSAPI>.instance.IsConnected) {
                if (_providerName == "APNS")
                {
                    Singleton<WSAPI>.instance.RegisterAPNS(_deviceToken);
                }
                else if (_providerName == "FCM")
                {
                    Singleton<WSAPI>.instance.RegisterGCM(_deviceToken);
                }
            }
            else
            {
                // Not logged in or not connected yet: wait for the next ProfileReceived
                // notification, then register the stored token.
                SubscribeToNotificationWithSelector(NotificationType.ProfileReceived, ProfileReceived);
            }
        }

        private void ProfileReceived(Managers.Notification notification)
        {
            // Unsubscribing first means later profile updates do not register the token again. An
            // FCM token goes through RegisterGCM.
            UnSubscribe(NotificationType.ProfileReceived);
            if (_providerName == "APNS")
            {
                Singleton<WSAPI>.instance.RegisterAPNS(_deviceToken);
            }
            else if (_providerName == "FCM")
            {
                Singleton<WSAPI>.instance.RegisterGCM(_deviceToken);
            }
        }

        //The purpose of this function is to prompt native notification permission
        public void PromtForNotificationIfRequired()
        {
            notificationsManager.Initialize(true);
        }

        public void ClearAllNotifications()
        {
            notificationsManager.CancelAllNotifications();
        }

        /// <summary>
        /// Posts one notification now and schedules four more, using ids 1 to 5. One fires after 15
        /// seconds, one repeats every 25 seconds starting after 5, an image notification fires
        /// after 10 seconds, and a daily gift reminder starts one day from now and carries an
        /// event_type entry in its user data.
        /// </summary>
        public void CreateLocalNotification()
        {
            Manager.Instance.PostLocalNotification("Title", "Text", 1);

            Manager.Instance.ScheduleNotification(15, "Title", "Text", 2);

            Manager.Instance.ScheduleNotificationRepeating(5, 25, "Title", "Text", 3);

            Manager.Instance.ScheduleNotification(10, "Image Notification", "Image notification text", 4, new Dictionary<string, string>() {
                { "image_url", "http://thecatapi.com/api/images/get?format=src&type=png&size=med" }
            });
            
            Manager.Instance.ScheduleNotificationRepeating(DateTime.Now.AddDays(1), TimeUtils.DaysToSeconds(1), "A gift for you!", "Start the game to receive your gift", 5, new Dictionary<string, string>() {
                { "event_type", "DAILY_GIFT_RECEIVED" }
            });
        }

        public void ReadNotification()
        {
            Manager.Instance.OnNotificationClicked += (ReceivedNotification notification) => {
            };

            Manager.Instance.OnNotificationsReceived += (IList<ReceivedNotification> receivedNotifications) => {
            };
        }
    }
}
