/*
 * Gives scene controllers shared UI helpers. It spawns a busy overlay from the
 * SceneActivityIndicator prefab under the object tagged Scene, and removes it again by finding
 * that component. It also shows or hides a ConnectionAlertIndicator under the Canvas object when a
 * reachability notification arrives. Start keeps the device screen from dimming.
 */
using Newtonsoft.Json;

using UnityEngine;
using UnityEngine.SceneManagement;

using Managers;

namespace BaseClasses{
	public class BaseSceneController : BaseMonoBehaviour{

		private SPConstants.NotificationType lastReceivedRemoteNotification;
		private object willBePassedRemoteNotificationData;

		#region Unity LifeCycle methods.

		public void Start (){
			base.Start ();
			// Screen.sleepTimeout is an app-wide setting, so NeverSleep stays in force after this
			// scene ends unless something resets it.
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
		}


		public void showOverlay()
		{
				GameObject activityIndicator = (GameObject)Instantiate(Resources.Load("SceneActivityIndicator"));
				Transform parentScene = GameObject.FindGameObjectWithTag("Scene").transform;
				// Passing false for worldPositionStays keeps the prefab's own local layout values
				// relative to the scene root. An active object tagged Scene is required, since
				// FindGameObjectWithTag returns null when none is found.
				activityIndicator.gameObject.transform.SetParent(parentScene, false);
		}

        public void showSmallOverlay()
        {
            GameObject activityIndicator = (GameObject)Instantiate(Resources.Load("SceneActivityIndicator"));
            var rt = activityIndicator.GetComponent<RectTransform>();
            // Moves the top edge 130 units below its top anchor, so the overlay leaves a strip at
            // the top uncovered. The offset is set before parenting and survives it because
            // SetParent is called with false.
            rt.offsetMax = new Vector2(rt.offsetMax.x, -130);
            Transform parentScene = GameObject.FindGameObjectWithTag("Scene").transform;
            activityIndicator.gameObject.transform.SetParent(parentScene, false);
        }

		public void hideOverylay()
		{
			// Only the first indicator found is destroyed, so each show needs its own hide. With
			// none present the call does nothing.
			SceneActivityIndicator indicator = FindObjectOfType(typeof (SceneActivityIndicator)) as SceneActivityIndicator;
			
			if (indicator == null)
			{
				return;
			}
			
			Destroy(indicator.gameObject);
		}

		public void showConnectionAlert ()
		{
				// Each call adds another alert, and hideConnectionAlert removes one per call.
				Instantiate (Resources.Load<ConnectionAlertIndicator>("ConnectionAlertIndicator"), GameObject.Find("Canvas").transform, false);
		}
		
		public void hideConnectionAlert()
		{
			ConnectionAlertIndicator indicator = FindObjectOfType(typeof(ConnectionAlertIndicator)) as ConnectionAlertIndicator;
			
			if(indicator == null)
			{
				return;
			}
			
			Destroy(indicator.gameObject);
		}

		public void ReachabilityChanged (Notification notification)
		{
			// notification.Data must hold a boxed bool, or this cast throws.
			bool isReachable = (bool)notification.Data;
			if (isReachable) {
				hideConnectionAlert ();
			} else {
				showConnectionAlert ();
			}

		}
			
		public void DisplayLeaderboard ()
		{
			
		}
		
		public void DisplayShop ()
		{
			
		}

		public void DisplayProfile (string profileId)
		{
			
		}

		public void DisplayFriends ()
		{
			
		}

		public void DisplayRoom (string roomId)
		{
			
		}

		public void DisplayGame ()
		{
			
		}


		#endregion

	}
}
