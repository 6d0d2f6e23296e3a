/*
 * Tracks internet reachability by polling Application.internetReachability once a second from a
 * coroutine that WakeUp starts. Whenever the new value differs from the stored one, it posts
 * ReachibilityChanged through NotificationCenter with that value.
 */
using UnityEngine;
using System.Collections;
using BaseClasses;
using Managers;
using static SPConstants;

namespace CoreManagers
{
	public class ReachabilityManager : Singleton<ReachabilityManager> {
		private bool _isReachable;

		private bool _shouldPushNotification = true;

		private ReachabilityManager ()
		{

		}

		public bool isReachable {
			get {
				// The getter reads the platform state directly, so it can change up to a second
				// before the stored value and the notification catch up.
				return !Application.internetReachability.Equals(NetworkReachability.NotReachable);
			}
			set {
				if ((value != this._isReachable) && this._shouldPushNotification) {
					Singleton<NotificationCenter>.instance.PostNotification (this, NotificationType.ReachibilityChanged, value);
				}
				this._isReachable = value;
			}
		}

		public void WakeUp()
		{
			this.isReachable = !Application.internetReachability.Equals(NetworkReachability.NotReachable);
			StartCoroutine(CheckConnection());
		}

		IEnumerator CheckConnection()
		{
			while (true)
			{
				this.isReachable = !Application.internetReachability.Equals(NetworkReachability.NotReachable);
				yield return new WaitForSeconds(1.0f);
			}
		}
	}
}
