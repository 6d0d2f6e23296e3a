/*
 * A shop tile for one Campaign. SetData fills in the discount, the price and currency icon,
 * affordability and text colour, a background chosen by discount tier, and a description. It also
 * starts downloading the tile image. Update shows the countdown to the campaign's end every frame
 * and drops the data when it expires. BuyCampaign asks for confirmation when the price is in a
 * real currency and affordable. Otherwise it calls DidTapToBuyCampaign directly, passing canBuy so
 * the caller can react to missing funds.
 */
using System;
using BaseClasses;
using Managers;
using Popups;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using APIs;

public class CampaignItem : BaseMonoBehaviour 
{
	private Campaign _campaignData;

	public Text discount;
	public Text remainingTime;
	public Image campaignImage;
	public Image campaignImageBG;
	public Image currencyImage;
	public Text campaignCost;
	public Text descriptionText;
	public CanvasGroup campaignImageCG;
	public UnityAction<Campaign,bool> DidTapToBuyCampaign;
	/// <summary>
	/// True for IAP campaigns, or when the player's gem or coin balance covers Cost.
	/// </summary>
	bool canBuy;
	AlertWindow alertWindow;

	DateTime EPOCH_DATE = new DateTime(1970,1,1);
	
	void Start ()
	{
		base.Start();
		alertWindow = AlertWindow.Instance();
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (_campaignData != null) {
			// Seconds left = EndsAt − whole seconds since 1970 + SettingsManager.timestampDelta.
			// For example, EndsAt 1000 s ahead with a delta of 0 gives 1000.
			double Left = (_campaignData.EndsAt - Math.Floor((DateTime.Now - EPOCH_DATE).TotalSeconds)) + SettingsManager.instance.timestampDelta;
			if (Left > 0)
			{
				// Examples: Left 200000 shows 2 plus the day label. Left 7300 has 0 days, so it
				// shows 2 plus the hour label. Left 754 shows "12:34".
				int day = (int)(Left/86400f);
				if(day>0){
					remainingTime.text = string.Format(LocalizationManager.instance.GetLocalizedValue("kCampaignRemainingTime"),day+LocalizationManager.instance.GetLocalizedValue("kCampaignDay"));
				}else{
					int hour = (int)(Left/3600f);
					if(hour > 0)
					{
						remainingTime.text = string.Format(LocalizationManager.instance.GetLocalizedValue("kCampaignRemainingTime"),hour+LocalizationManager.instance.GetLocalizedValue("kCampaignHour"));
					}else{
						double minute = Math.Floor((Left%3600) / 60);
						double second = Math.Floor((Left%3600) % 60);
						remainingTime.text = string.Format(LocalizationManager.instance.GetLocalizedValue("kCampaignRemainingTime"),minute.ToString("00")+":"+second.ToString("00"));
					}
				}
			}else{
				// Once expired, clearing the data stops the countdown and makes both buy methods
				// do nothing; the last text stays on screen.
				_campaignData = null;
			}
		}
	}
	public void BuyCampaign()
	{
		// The currency is not None here, so IAP and affordable gem or coin prices get the yes/no
		// alert. Unaffordable prices skip the alert and go straight to the callback with canBuy
		// false.
		if (_campaignData != null && _campaignData.Currency != SPConstants.Currency.None && canBuy) {
			alertWindow.ShowAlertYesNo (LocalizationManager.instance.GetLocalizedValue ("kCampanigAlertHeader"), LocalizationManager.instance.GetLocalizedValue ("kCampanigAlertDescription"), BuyCampaignAfterAlert);
		} else {
			if (_campaignData != null) {
				DidTapToBuyCampaign(_campaignData,canBuy);
			}
		}
	}
	public void BuyCampaignAfterAlert()
	{
		if (_campaignData != null) {
			DidTapToBuyCampaign (_campaignData, canBuy);
		}
	}
	public void SetData(Campaign campaign,UnityAction<Campaign,bool> buy)
	{
		_campaignData = campaign;
		DidTapToBuyCampaign = buy;
		// The percent sign comes first; for example, a discount of 30 shows "%30".
		discount.text = "%" + _campaignData.Discount;
		if (_campaignData.Currency == SPConstants.Currency.IAP) {
			canBuy = true;
			currencyImage.gameObject.SetActive (false);
            campaignCost.text = _campaignData.LocalizedPrize;
		} else {
			if (_campaignData.Currency == SPConstants.Currency.Gem) {
				currencyImage.gameObject.SetActive (true);
				currencyImage.sprite = Resources.Load<Sprite> ("gem");
				campaignCost.text = _campaignData.Cost.FormatTR ();
				canBuy = ProfileViewModel.instance.myProfile.Gem >= _campaignData.Cost;
				if(canBuy){
					campaignCost.color = new Color (1f, 1f,1f);
				}else{
					// An unaffordable price is tinted dark green instead of white.
					campaignCost.color = new Color(0.06666667f, 0.24313726f, 0.14509805f);
				}
			}
			if (_campaignData.Currency == SPConstants.Currency.Coin) {
				currencyImage.gameObject.SetActive (true);
				currencyImage.sprite = Resources.Load<Sprite> ("coin");
				campaignCost.text = _campaignData.Cost.FormatTR ();
				canBuy = ProfileViewModel.instance.myProfile.Coin >= _campaignData.Cost;
				if(canBuy){
					campaignCost.color = new Color (1f, 1f,1f);
				}else{
					campaignCost.color = new Color(0.06666667f, 0.24313726f, 0.14509805f);
				}
			}
		}
		int campaignCount = ShopManager.instance.GetCampaigns ().Count;
		// The tile size is the campaign count capped at 3; for example, 5 campaigns give 3. It
		// picks both the image variant and the description.
		int tileSize = campaignCount > 3 ? 3 : campaignCount;

		// A discount of 75 or more gets the "empty" background, above 50 gets campaign02_bg, and
		// everything else gets campaign01_bg.
		if (_campaignData.Discount >= 75) {
			campaignImageBG.sprite = Resources.Load<Sprite> ("empty");
		} else {
			if (_campaignData.Discount > 50) {
				campaignImageBG.sprite = Resources.Load<Sprite> ("campaign02_bg");
			} else {
				campaignImageBG.sprite = Resources.Load<Sprite> ("campaign01_bg");
			}
		}

		// For example, an ImageURL "base" with tile size 2 requests "base_2.png".
		string imageURL = _campaignData.ImageURL+"_"+tileSize+".png";
		descriptionText.text = ShopManager.instance.GetCampaignDescriptionFor(campaign,tileSize);
		// A failed download is only logged, and the previous sprite stays.
		HTTPAPI.instance.LoadImage (imageURL,SetSprite,(string s) => {
			LogManager.Msg("Download Campaign Image Error: "+s);
		});
	}

	void SetSprite(Sprite sprite)
	{
		// Unity's null check catches a tile destroyed before the download finished.
		if (this == null || gameObject == null) {
			return;
		}
		campaignImage.sprite = sprite;
		// Fades the image's CanvasGroup to full opacity over 0.3 s.
		LeanTween.alphaCanvas(campaignImageCG,1f,0.3f);
	}
}
