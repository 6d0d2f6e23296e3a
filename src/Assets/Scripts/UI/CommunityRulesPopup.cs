/*
 * Animated modal popup that slides from 1.5 times the screen height to the screen centre and
 * registers itself as an open view; on close or Escape it unregisters, clears the dark backdrop
 * and slides away before destroying itself.
 */
using BaseClasses;
using Managers;
using UnityEngine;
using UnityEngine.UI;

public class CommunityRulesPopup : BaseMonoBehaviour
{

	public static string PREF_KEY = "cannotDisplayCommunityRules1";

	private void Start()
	{
		base.Start();
		this.transform.position = new Vector3(Screen.width / 2, Screen.height * 1.5f);
		LeanTween.move(this.gameObject, new Vector3(Screen.width / 2, Screen.height / 2), .5f).setEaseOutBack();

		SceneManager.instance.AddToOpenViews(gameObject.name);
	}

	private void Update()
	{
		base.Update();
		// Escape closes this popup only when AmIOnTop reports it as the topmost view.
		if (Input.GetKeyDown(KeyCode.Escape) && AmIOnTop())
		{
			Close();
		}
	}

	public void Close()
	{
		SceneManager.instance.RemoveFromOpenViews(gameObject.name);
		NotificationCenter.instance.PostNotification(this, SPConstants.NotificationType.RemoveBlackBackground);
		LeanTween.move(this.gameObject, new Vector3(Screen.width / 2, Screen.height * 1.5f), .3f).setEaseInBack().setOnComplete(() =>
		{
			if (this == null || gameObject == null)
				return;
			Destroy(this.gameObject);
		});
	}

}
