/*
 * Gives ScriptableObject subclasses the same duplicate-checked notification subscription as the
 * MonoBehaviour base. Each subscribed type is recorded once in a list, and OnDestroy unregisters
 * every recorded type while the notification center still exists.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

using Managers;

namespace BaseClasses{

	public class BaseScriptableObject : ScriptableObject{

		List<SPConstants.NotificationType> notifications = new List<SPConstants.NotificationType>();

		#region Unity lifecycle methods.

		public void OnDestroy ()
		{
			RemoveObservers();
		}

		#endregion

		#region methods 

		protected void SubscribeToNotificationWithSelector (SPConstants.NotificationType notificationType, Action <Notification> action)
		{
			// A repeated type is ignored, so the first action registered for it stays in effect.
			if(notifications.Contains(notificationType))
			{
				return;
			}

			NotificationCenter.instance.AddObserver(this, notificationType, action);

			notifications.Add(notificationType);
		}

		protected void RemoveObservers()
		{
			foreach(var notify in notifications)
			{
				if(NotificationCenter.instance != null)
				{
					NotificationCenter.instance.RemoveObserver(this, notify);
				}
			}
		}
		#endregion
	}
}
