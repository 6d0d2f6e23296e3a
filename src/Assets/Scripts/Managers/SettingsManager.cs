/*
 * Holds user settings and session values. Vibration, sound and invite toggles are loaded from
 * PlayerPrefs in Awake, defaulting to on, and written back on pause and destroy. The server clock
 * offset and session key come from the LoggedIn notification, and the chat profile settings from
 * ProfileSettingsRecieved; WakeUp subscribes to both.
 */
using UnityEngine;
using System;
using BaseClasses;
using static SPConstants;
using APIs;
using UnityEngine.SceneManagement;

namespace Managers
{
    public class SettingsManager : BaseClasses.Singleton<SettingsManager>
    {
        /// <summary>
        /// Local Unix seconds minus the server timestamp at login. For example, local 1000 and
        /// server 990 give 10.
        /// </summary>
        public long timestampDelta;
        public string sessionKey;
        public bool IsVibrateEnabled;
        public bool IsSoundEnabled;
        public bool IsInviteEnabled;
        public bool isDebugMode;
        private bool shouldUseCacheImage = false;
        private const string VibrationKey = "Vibration";
        private const string SoundKey = "Sound";
        private const string InviteKey = "Invite";

        //Chat Settings
        public string chat_config;
        public bool is_private;
        public int nickname_updated_at;
        public int avatar_uploaded_at;

        private SettingsManager()
        {

        }

        /// <summary>
        /// True only if avatar_upload_time exists and lies within one hour (3600 seconds) of the
        /// current local Unix time, on either side. For example, a stored 1000 with a current time
        /// of 4700 gives false.
        /// </summary>
        public bool ShouldUseCacheImage
        {
            get
            {
                if (!PlayerPrefs.HasKey("avatar_upload_time"))
                {
                    return false;
                }

                int time = PlayerPrefs.GetInt("avatar_upload_time");
                // Seconds since 1970 computed from the local DateTime.Now rather than UTC, so the
                // value includes the device's time-zone offset.
                int timeStamp = Convert.ToInt32((DateTime.Now - new DateTime(1970, 1, 1)).TotalSeconds);

                if (Math.Abs(time - timeStamp) > 60 * 60)
                {
                    return false;
                }
                else {
                    return true;
                }
            }
            set
            {
                shouldUseCacheImage = value;
            }
        }

        public void WakeUp()
        {
            this.SubscribeToNotificationWithSelector(NotificationType.LoggedIn, LoggedInNotificationHandler);
            this.SubscribeToNotificationWithSelector(NotificationType.ProfileSettingsRecieved, ProfileSettingsRecieved);
        }

        private void ProfileSettingsRecieved(Notification notification) {
            MProfileSettings settings = (MProfileSettings)notification.Data;
            this.chat_config = settings.chat_config;
            this.is_private = settings.is_private;
            this.nickname_updated_at = settings.nickname_updated_at;
            this.avatar_uploaded_at = settings.avatar_uploaded_at;
        }

        // Use this for initialization
        void Awake()
        {
            base.Awake();

            //Set Default vibration and sound
            this.IsVibrateEnabled = PlayerPrefs.HasKey(VibrationKey) ? PlayerPrefs.GetInt(VibrationKey) == 1 ? true:false:true;
            // Each toggle is on unless a stored value exists and differs from 1. For example, a
            // stored 0 gives off and a missing key gives on.
            this.IsSoundEnabled = PlayerPrefs.HasKey(SoundKey) ? PlayerPrefs.GetInt(SoundKey) == 1 ? true : false : true;
            this.IsInviteEnabled = PlayerPrefs.HasKey(InviteKey) ? PlayerPrefs.GetInt(InviteKey) == 1 ? true : false : true;
        }

        void OnDestroy()
        {
            this.Save();
        }

        void OnApplicationPause()
        {
            this.Save();
        }

        private void LoggedInNotificationHandler(Notification notification)
        {
            MLoginInfo message = (MLoginInfo)notification.Data;
            System.TimeSpan diff = System.DateTime.Now - new DateTime(1970, 1, 1);

            // The local seconds are truncated to int before the server timestamp is subtracted.
            this.timestampDelta = (int)diff.TotalSeconds - message.ServerTimestamp;
            this.sessionKey = message.SessionKey;
        }

        /// <summary>
        /// Stores the toggles as 1 or 0 to match the reads in Awake, then flushes with
        /// PlayerPrefs.Save.
        /// </summary>
        private void Save()
        {
            PlayerPrefs.SetInt(SoundKey, this.IsSoundEnabled ? 1 : 0);
            PlayerPrefs.SetInt(VibrationKey, this.IsVibrateEnabled ? 1 : 0);
            PlayerPrefs.SetInt(InviteKey, this.IsInviteEnabled ? 1 : 0);
            PlayerPrefs.Save();
        }

    }
}
