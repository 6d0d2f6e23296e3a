/*
 * A base class for UI scripts. At Start it stops every active Text in the loaded scenes from
 * catching raycasts, and on each Update it plays a click sound when the mouse is pressed while a
 * Button or Toggle is selected. Notification subscriptions are recorded in a list so that
 * OnDestroy can unregister them. LeanTween helpers slide the panel in from above and out below,
 * and an activity-indicator overlay can be shown and hidden.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

using Managers;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BaseClasses
{
    public class BaseMonoBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Notification types this object is subscribed to; the list blocks duplicate subscriptions
        /// and drives removal on destroy.
        /// </summary>
        List<SPConstants.NotificationType> _notifications = new List<SPConstants.NotificationType>();


        protected virtual void Start ()
        {
			// FindObjectsOfType searches the whole scene, not just this object's children, so each
			// subclass's Start makes all labels let clicks pass through to the controls behind
			// them.
			var textObjects = UnityEngine.Object.FindObjectsOfType<Text> ();
			foreach (Text textObject in textObjects) {
				textObject.raycastTarget = false;
			}
			
        }

        protected virtual void Awake()
        {
        }

        public bool AmIOnTop (){
            // Returns false for a missing object, otherwise asks SceneManager about this
            // GameObject's name.
            if (gameObject == null || transform == null) {
                return false;
            }
            return SceneManager.instance.IsOnTop (gameObject.name);
        }

        protected virtual void Update(){
            if (Input.GetMouseButtonDown (0)) {
			// This needs an EventSystem in the scene, and only a selected object carrying a Toggle
			// or Button triggers the sound.
			if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject != null) {
				if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.GetComponent<Toggle> () != null || UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.GetComponent<Button> () != null) {
						SoundManager.instance.PlayClickSound ();
                    }
                }
            }
        }

        protected virtual void OnDestroy ()
        {
            // Subclasses that override OnDestroy must call base, or their observers stay
            // registered.
            RemoveObservers();
        }

        protected void SendToTopCenter(){
            // This places the panel one screen height above centre; SendToTop uses 1.5 heights,
            // for example 1620 on a 1080-pixel screen. SlideIn then animates it to 0.
            transform.localPosition = new Vector3(0,Screen.height);
        }
        
        protected void SendToTop(){
            transform.localPosition = new Vector3(0,Screen.height*1.5f);
        }
        protected void SlideIn (){
            // SetAsLastSibling draws the panel above its siblings before it moves to local Y 0
            // over 0.5 seconds with an overshooting ease.
            transform.SetAsLastSibling ();
            LeanTween.moveLocalY (gameObject, 0, 0.5f).setEaseOutBack ();
        }
        protected void SlideOut (UnityAction callBack = null){
            // The callback runs only after the 0.3-second slide to one screen height below centre
            // completes.
            LeanTween.moveLocalY (gameObject, -Screen.height, 0.3f).setEaseInBack ().setOnComplete (() => {
                if(callBack != null){
                    callBack();
                }
            });
        }

        public void showOverlay()
        {
            // Each call creates a new indicator parented to the object tagged "Scene". Passing
            // false keeps the prefab's local layout.
            GameObject activityIndicator = (GameObject)Instantiate(Resources.Load("SceneActivityIndicator"));
            Transform parentScene = GameObject.FindGameObjectWithTag("Scene").transform;
            activityIndicator.gameObject.transform.SetParent(parentScene, false);
        }


        public void hideOverylay()
        {
            // FindObjectOfType returns a single instance, so each call removes at most one
            // indicator.
            SceneActivityIndicator indicator = FindObjectOfType(typeof(SceneActivityIndicator)) as SceneActivityIndicator;
            
            if (indicator == null)
            {
                return;
            }
            
            Destroy(indicator.gameObject);
        }

        protected void SubscribeToNotificationWithSelector (SPConstants.NotificationType notificationType, Action<Notification> action)
        {
            // A second subscription to the same type is ignored, so its action is never
            // registered.
            if(_notifications.Contains(notificationType))
            {
                return;
            }

            NotificationCenter.instance.AddObserver(this, notificationType, action);

            _notifications.Add(notificationType);
        }

        protected void UnSubscribe(SPConstants.NotificationType notificationType)
        {
            if(_notifications.Contains(notificationType))
            {
                NotificationCenter.instance.RemoveObserver(this, notificationType);
                // Dropping the type from the list keeps RemoveObservers from unregistering it
                // again.
                _notifications.Remove(notificationType);
            }
        }

        protected void RemoveObservers()
        {
            foreach(var notify in _notifications)
            {
                // This skips removal when the notification center no longer exists, for example
                // during teardown.
                if(NotificationCenter.instance != null)
                {
                    NotificationCenter.instance.RemoveObserver(this, notify);
                }
            }
        }

        protected void ShowPurchaseReward(MPurchaseData purchaseData)
        {
            if(purchaseData == null)
            {
                return;
            }

            if(purchaseData.Campaign == null)
            {
                return;
            }
            if (purchaseData.Campaign.ExtraPot < 0 ) {
				return;
            }
        }
    }
}
