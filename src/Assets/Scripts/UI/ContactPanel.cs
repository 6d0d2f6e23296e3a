/*
 * Contact form that keeps one live copy through a static reference and fades and slides in on
 * start. On Send it opens a mailto link to the configured address, carrying the user's message
 * plus account and device details.
 */
using System;
using BaseClasses;
using CoreManagers;
using UnityEngine;
using UnityEngine.UI;

public class ContactPanel : MonoBehaviour
{

	public Text NameText;
	public Text EmailText;
	public Text SubjectText;
	public GameObject Content;
	public CanvasGroup CG;

	private static GameObject instance;

	void Start() {
		// A second panel started while one is already open destroys itself before animating.
		if (instance == null)
		{
			instance = gameObject;
		}
		else
		{
			Destroy(gameObject);
			return;
		}

		SetupForAnimation();
		PlayIntroAnimation();
	}

	public void Close()
	{
		// Clearing the reference first lets a new panel open while this one is still animating
		// out.
		instance = null;
		PlayOutroAnimation();
	}

	public void Send()
	{
		// A message of only whitespace is rejected the same way as an empty one.
		if (String.IsNullOrEmpty(SubjectText.text.Trim()))
		{
			InfoMessageManager.instance.DisplayNegativeMessage("SUBJECT CAN NOT BE EMPTY!", SPConstants.InfoMessageType.AvatarUploadError, null);
			return;
		}
		string to = ConfigManager.instance.ContactMail;
		string subject = "Spades Destek".EscapeURL();
		string body = SubjectText.text;
		body += "\n\n___________________________________\n\n";
		body += "Bu bilgiler gereklidir, lütfen silmeyin!\n\n";
		body += "User Id:\t\t\t" + ProfileViewModel.instance.myProfile.Id + "\n";
		body += "Version:\t\t\t" + Application.version + "\n";
		body += "Platform:\t\t\t" + Application.platform + "\n";
		body += "Device Model:\t\t" + SystemInfo.deviceModel + "\n";
		body += "OS:\t\t\t\t" + SystemInfo.operatingSystem + "\n";
		body += "Memory Size:\t\t" + SystemInfo.systemMemorySize.FormatTR() + " MB\n";
		body += "\n___________________________________\n";
		// The subject and body are URL-escaped so line breaks and tabs survive inside the mailto
		// query.
		body = body.Trim().EscapeURL();
		Application.OpenURL("mailto:" + to + "?subject=" + subject + "&body=" + body);
		Destroy(gameObject);
	}

	private void SetupForAnimation()
	{
		CG.alpha = 0f;
		// The panel starts transparent and raised by 1.5 times the content height, the same point
		// the outro returns to.
		Content.transform.localPosition = new Vector3(0, Content.GetHeight() * 1.5f);
	}

	private void PlayIntroAnimation()
	{
		LeanTween.alphaCanvas(CG, 1f, .4f);
		LeanTween.moveLocalY(Content, 0f, .4f).setEase(LeanTweenType.easeOutBack);
	}

	private void PlayOutroAnimation()
	{
		LeanTween.moveLocalY(Content, Content.GetHeight() * 1.5f, .3f).setEase(LeanTweenType.easeInBack);
		LeanTween.alphaCanvas(CG, 0f, .3f);
		LeanTween.delayedCall(.3f, () => { 
			if (this == null || gameObject == null)
				return;
			Destroy(gameObject);
		});
	}

}
