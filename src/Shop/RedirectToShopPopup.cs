/*
 * Shows a popup saying the player lacks coins or gems, and lets them either open the shop or
 * dismiss it. Start parks the popup above the screen and registers it as an open view; SetData
 * fills the texts and slides it to the centre. Buy and the Escape key both end in Cancel, which
 * unregisters the view, slides the popup off the bottom and then destroys it.
 */
using UnityEngine;
using UnityEngine.UI;
using BaseClasses;
using Managers;

public class RedirectToShopPopup : BaseMonoBehaviour {
	public Text descriptionText;

	public Text headerText;
	
	private RedirectReason _reason;
		
	public enum RedirectReason {
		InsufficientGem,
		InsufficientCoin
	}

	private void Start()
	{
		base.Start ();
		// Starting at 1.5 screen heights (for example y = 1620 on a 1080-high screen) keeps the
		// popup hidden until SetData moves it in.
		transform.position = new Vector3(Screen.width / 2, Screen.height * 1.5f);
        Singleton<SceneManager>.instance.AddToOpenViews(gameObject.name);
    }
	private void Update()
	{
		base.Update ();
		
		if(Input.GetKeyDown(KeyCode.Escape) && AmIOnTop())
			Cancel();
	}

	public void SetData(RedirectReason reason)
	{
		_reason = reason;
		
		// Any reason other than InsufficientCoin gets the gem texts.
		descriptionText.text = Singleton<LocalizationManager>.instance.GetLocalizedValue(_reason == RedirectReason.InsufficientCoin ? "kBuyCoinsDescription" : "kBuyGemsDescription");
		headerText.text = Singleton<LocalizationManager>.instance.GetLocalizedValue(_reason == RedirectReason.InsufficientCoin ? "kNotEnoughCoin" : "kNotEnoughGem");

		LeanTween.move(gameObject, new Vector3(Screen.width / 2, Screen.height / 2, 0), 0.5f).setEaseOutBack();
	}

	public void Buy()
	{
		Instantiate(Resources.Load<Shop>("Shop"), GameObject.FindGameObjectWithTag("Scene").transform);
		Cancel ();
	}

	public void Cancel()
	{
        Singleton<SceneManager>.instance.RemoveFromOpenViews(gameObject.name);
		LeanTween.move(gameObject, new Vector3(Screen.width / 2, -Screen.height / 2, 0), 0.3f).setEaseInBack().setOnComplete(() => {
            // The callback runs about 0.3 s later; if the object was already destroyed, Unity's
            // null comparison stops a second Destroy.
            if (this == null || gameObject == null) return;
            Destroy(gameObject);
		});
	}
}
