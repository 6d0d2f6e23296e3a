/*
 * Card for one VIPProduct in the VIP section. SetData fills the labels, picks a background and
 * currency icon, computes whether the coin or gem balance covers the cost, and starts the image
 * download. BuyItem then passes the id and that flag back to the callback. Real-money VIP products
 * also show their first bonus when it is a coin reward, and profile changes recompute
 * affordability for non-money products.
 */
using System;
using System.Linq;
using APIs;
using BaseClasses;
using CoreManagers;
using Managers;
using UnityEngine;
using UnityEngine.UI;

public class ShopVIPItem : BaseMonoBehaviour
{
    #region Variables

    VIPProduct _product;

    Action<string, bool> _action;

    /// <summary>
    /// Passed to the tap callback as hasEnoughMoney; set by SetData and refreshed on profile
    /// changes.
    /// </summary>
    bool _canBuy;
    
    #endregion

    #region Outlets

    public Text header;

    public Text price;

    public Image backgroundImage;

    public Image productImage;

    public Image costImage;

    public GameObject activityIndicator;

    public GameObject bonusPanel;

    public Text bonusText;

    #endregion

    #region Methods

    void Start()
    {
        base.Start();
        SubscribeToNotificationWithSelector(SPConstants.NotificationType.ProfileChanged, ProfileChanged);
    }

    public void SetData(VIPProduct productData, Action<string, bool> action)
    {
        _product = productData;
        _action = action;
        if (_product.Currency == SPConstants.Currency.Money)
        {
	        header.text = _product.LocalizedTitle;
	        price.text = _product.LocalizedPrize;
	        costImage.gameObject.SetActive(false);
	        _canBuy = true;
	        // Only the first bonus is considered. For example, a first Coin bonus of 5000 shows "+
	        // " followed by 5000 formatted with FormatTR.
	        VIPBonus firstBonus = _product.Bonuses.FirstOrDefault();
	        if (firstBonus != null && firstBonus.BonusRewardType == SPConstants.PotRewardType.Coin)
	        {
		        bonusPanel.SetActive(true);
		        bonusText.text = "+ " + firstBonus.Amount.FormatTR();
	        }
        }
        else
        {
	        header.text = _product.Title.ToUpperTR();
	        bonusPanel.SetActive(false);
	        // Coin and gem products each compare their own balance using >=, so an exact balance
	        // is enough: 100 coins against a cost of 100 gives _canBuy true. Each currency also
	        // loads its own background sprite from Resources.
	        if (_product.Currency == SPConstants.Currency.Coin)
	        {
		        _canBuy = ProfileViewModel.instance.myProfile.Coin >= _product.Cost;
		        costImage.sprite = AssetBundleManager.instance.GetSprite("coin");
		        backgroundImage.sprite = Resources.Load<Sprite>("vip_box_bg03");
	        }
	        else if (_product.Currency == SPConstants.Currency.Gem)
	        {
		        _canBuy = ProfileViewModel.instance.myProfile.Gem >= _product.Cost;
		        costImage.sprite = AssetBundleManager.instance.GetSprite("gem");
		        backgroundImage.sprite = Resources.Load<Sprite>("vip_box_bg02");
	        }

	        if (_canBuy)
	        {
		        price.color = new Color(1f, 1f, 1f);
	        }
	        else
	        {
		        price.color = new Color(17f / 255f, 62f / 255f, 37f / 255f);
	        }
	        price.text = _product.Cost.FormatTR();
	        costImage.gameObject.SetActive(true);
        }
		// If the download fails, only the spinner is hidden.
		HTTPAPI.instance.LoadImage(GenerateURL(), SetSprite, s => { activityIndicator.SetActive(false); });
    }
    
    void SetSprite(Sprite sprite)
    {
        // Returns early if the card was destroyed during the download; otherwise it also activates
        // productImage once the sprite arrives.
        if (this == null || gameObject == null || productImage == null) {
            return;
        }
		activityIndicator.SetActive(false);
        productImage.sprite = sprite;
		productImage.gameObject.SetActive(true);
    }

    public string GenerateURL()
    {
	    string url = ShopManager.instance.GetURLPrefix();
	    url = url + _product.Id + ".png";
	    return url;
    }

    public void BuyItem()
    {
        _action(_product.Id, _canBuy);
    }

    void ProfileChanged(Notification notication)
    {
	    // Refreshes only the flag, price colour and icon. The price text and background set by
	    // SetData are left as they are.
	    if (_product.Currency != SPConstants.Currency.Money)
	    {
		    if (_product.Currency == SPConstants.Currency.Coin)
		    {
			    _canBuy = ProfileViewModel.instance.myProfile.Coin >= _product.Cost;
			    costImage.sprite = AssetBundleManager.instance.GetSprite("coin");
		    }
		    else if (_product.Currency == SPConstants.Currency.Gem)
		    {
			    _canBuy = ProfileViewModel.instance.myProfile.Gem >= _product.Cost;
			    costImage.sprite = AssetBundleManager.instance.GetSprite("gem");
		    }

		    if (_canBuy)
		    {
			    price.color = new Color(1f, 1f, 1f);
		    }
		    else
		    {
			    price.color = new Color(17f / 255f, 62f / 255f, 37f / 255f);
		    }
		    
		    
		    costImage.gameObject.SetActive(true);
	    }
    }
    #endregion
}
