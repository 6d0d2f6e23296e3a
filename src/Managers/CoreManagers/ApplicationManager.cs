/*
 * Sets up app-wide behavior when the scene starts and turns Unity pause events into app lifecycle
 * notifications. Start keeps the screen awake, wakes the push notification manager, picks a
 * language file from the system language and then waits for localization to be ready.
 * OnApplicationPause uses the _didEnterBackground flag to tell a first resume apart from a return
 * from background.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Managers;
using BaseClasses;

namespace CoreManagers {
  public class ApplicationManager : Singleton<ApplicationManager> {

    private bool _didEnterBackground = false;

    public bool isLaunching = true;

    private ApplicationManager() {
    }

    void Start() {
      Screen.sleepTimeout = SleepTimeout.NeverSleep;

      // PushNotification ile isimiz
      PushNotificationManager.instance.WakeUp();

      // Lokalizasyon
      string SYSTEM_LANGUAGE = "eng";
      // Turkish selects the tr file; every other system language falls back to eng.
      if (Application.systemLanguage == SystemLanguage.Turkish) {
        SYSTEM_LANGUAGE = "tr";
      }
      LocalizationManager.instance.LoadLocalizedText("lng_" + SYSTEM_LANGUAGE);
      StartCoroutine(LocalizationDataIsReady());
    }

    private IEnumerator LocalizationDataIsReady() {
      while (!LocalizationManager.instance.GetIsReady()) {
        yield return null;
      }
    }

    private void OnApplicationPause(bool isPaused) {
      if (isPaused) {
        _didEnterBackground = true;
        NotificationCenter.instance.PostNotification(this, SPConstants.NotificationType.ApplicationDidEnterBackground);
      } else {
        // A resume seen before any pause is reported as the launch finishing.
        if (!_didEnterBackground) {
          NotificationCenter.instance.PostNotification(this, SPConstants.NotificationType.ApplicationDidFinishLaunching);
        } else {
          NotificationCenter.instance.PostNotification(this, SPConstants.NotificationType.ApplicationDidBecomeActive);
        }
      }
    }
  }
}
