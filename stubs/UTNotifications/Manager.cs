// Stand-in for UTNotifications (push and local notification plug-in): push notifications are not rebuilt;
// initializing succeeds and hands out the device's token (made from its id, with the provider its platform implies:
// FCM on Android, APNS on iOS), as the push service does once set up; nothing is ever sent, scheduled or received.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UTNotifications
{
    public class Manager
    {
        static readonly Manager instance = new Manager();

        public static Manager Instance { get { return instance; } }

        public event Action<string, string> OnSendRegistrationId;
        public event Action<ReceivedNotification> OnNotificationClicked;
        public event Action<IList<ReceivedNotification>> OnNotificationsReceived;

        public bool Initialize(bool willHandleReceivedNotifications)
        {
            string provider = Application.platform == RuntimePlatform.IPhonePlayer ? "APNS" : "FCM";
            // Fires at once inside Initialize, so only handlers added before the call get it; the
            // real token comes later from the push service.
            OnSendRegistrationId?.Invoke(provider, provider.ToLowerInvariant() + "-" + SystemInfo.deviceUniqueIdentifier);
            return true;
        }

        public void SetBadge(int badgeNumber) { }
        public void CancelAllNotifications() { }
        public void PostLocalNotification(string title, string text, int id) { }
        public void ScheduleNotification(int triggerInSeconds, string title, string text, int id) { }
        public void ScheduleNotification(int triggerInSeconds, string title, string text, int id, IDictionary<string, string> userData) { }
        public void ScheduleNotificationRepeating(int firstTriggerInSeconds, int intervalSeconds, string title, string text, int id) { }
        public void ScheduleNotificationRepeating(DateTime firstTriggerDateTime, int intervalSeconds, string title, string text, int id, IDictionary<string, string> userData) { }
    }

    public class ReceivedNotification
    {
    }

    public static class TimeUtils
    {
        public static int DaysToSeconds(int days) { return days * 24 * 60 * 60; }
    }
}
