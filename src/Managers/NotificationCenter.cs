/*
 * Routes notifications by type to observers. AddObserver and RemoveObserver keep a map from each
 * type to one callback per observer object. PostNotification wraps the sender, type and data into
 * a Notification and runs the matching callbacks through UnityThreadHelper's dispatcher.
 */
using System;
using System.Collections.Generic;
using BaseClasses;
using UnityEngine;
using Wizcorp.Utils.Logger;

namespace Managers
{
    public class NotificationCenter : Singleton<NotificationCenter>
    {
        /// <summary>
        /// Each type holds at most one callback per observer, and a type's inner map is dropped
        /// once it is empty.
        /// </summary>
        private Dictionary<SPConstants.NotificationType, Dictionary<UnityEngine.Object, Action<Notification>>>
            _notifications =
                new Dictionary<SPConstants.NotificationType,
                    Dictionary<UnityEngine.Object, Action<Notification>>>();

        private NotificationCenter()
        {
        }

        public void AddObserver(UnityEngine.Object observer, SPConstants.NotificationType type,
            Action<Notification> action)
        {
            if (!_notifications.ContainsKey(type))
            {
                _notifications[type] = new Dictionary<UnityEngine.Object, Action<Notification>>();
            }

            Dictionary<UnityEngine.Object, Action<Notification>> actions = _notifications[type];

            // A second add for the same observer and type is ignored, so the first callback stays
            // rather than being replaced.
            if (!actions.ContainsKey(observer))
            {
                actions.Add(observer, action);
            }
        }

        public void RemoveObserver(UnityEngine.Object observer, SPConstants.NotificationType type)
        {
            if (!_notifications.ContainsKey(type))
            {
                return;
            }

            Dictionary<UnityEngine.Object, Action<Notification>> actions = _notifications[type];

            if (actions.ContainsKey(observer))
            {
                actions.Remove(observer);
            }

            // Once the empty map is dropped, PostNotification skips the type at its first check.
            if (actions.Count == 0)
            {
                _notifications.Remove(type);
            }
        }

        public void PostNotification(UnityEngine.Object sender, SPConstants.NotificationType type)
        {
            PostNotification(sender, type, null);
        }

        public void PostNotification(UnityEngine.Object sender, SPConstants.NotificationType type, object data)
        {
            PostNotification(new Notification(sender, type, data));
        }

        // This (private) version of PostNotification is
        // called by all the others, and is responsible for
        // performing the notification action
        private void PostNotification(Notification not)
        {
         // The lookup runs inside the dispatched action, not at post time, so the observers
         // present when that action runs are the ones notified.
         UnityThreadHelper.Dispatcher.Dispatch(() =>
         {
           if (!_notifications.ContainsKey(not.Type))
           {
             return;
           }

           Dictionary<UnityEngine.Object, Action<Notification>> actions = _notifications[not.Type];

           if (actions == null)
           {
             return;
           }
           // Notify all the observers
           foreach (KeyValuePair<UnityEngine.Object, Action<Notification>> pair in new List<KeyValuePair<UnityEngine.Object, Action<Notification>>>(actions))
           {
             pair.Value(not);
           }
         });
        }
    }
}
