/*
 * Card for one MProduct in a shop section. SetData fills the title, price, currency icon and
 * promotion ribbon, decides whether the player can buy it, and downloads the product image from
 * ShopManager's URL prefix plus the product id. A tap calls BuyItem, which hands the id and that
 * flag to the callback given to SetData, so SetData must run before any tap or profile change.
 * Profile-change notifications repeat the affordability check for non-money products.
 */
using System;
using APIs;
using BaseClasses;
using CoreManagers;
using Managers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Networking;

public class ShopProductItem : BaseMonoBehaviour
{
    #region Variables

    MProduct _product;

    Action<string, bool> _action;

    /// <summary>
    /// Passed to the tap callback as hasEnoughMoney.
    /// </summary>
    bool _canBuy;
    
    #endregion

    #region Outlets

    public Text header;

    public Text price;

    public Text ribbonText;

    public Image ribbon;

    public Image productImage;

    public Image costImage;

    public GameObject activityIndicator;

    #endregion

    #region Methods

    void Start()
    {
        base.Start();
        SubscribeToNotificationWithSelector(SPConstants.NotificationType.ProfileChanged, ProfileChanged);
    }

    public void SetData(MProduct productData, Action<string, bool> action)
    {
        _product = productData;
        _action = action;
        // Real-money products show the localized store title and price, can always be bought, and
        // may carry a promotion ribbon from ShopManager.
        if (_product.Currency == SPConstants.Currency.Money)
        {
	        header.text = _product.LocalizedTitle.ToUpperTR();
	        price.text = _product.LocalizedPrize;
	        _canBuy = true;
	        costImage.gameObject.SetActive(false);
	        if (ShopManager.instance.AmIPromoted(_product.Id))
	        {
		        ribbon.gameObject.SetActive(true);
		        ribbon.sprite = ShopManager.instance.GetPromotionImage(_product.Id);
		        ribbonText.gameObject.SetActive(true);
		        ribbonText.text = ShopManager.instance.GetPromotionText(_product.Id);
	        }
	        else
	        {
		        ribbon.gameObject.SetActive(false);
		        ribbonText.gameObject.SetActive(false);
	        }
        }
        else
        {
	        header.text = _product.Title.ToUpperTR();
	        price.text = _product.Cost.FormatTR();
	        ribbon.gameObject.SetActive(false);
	        ribbonText.gameObject.SetActive(false);
	        costImage.gameObject.SetActive(true);
	        if (_product.Currency == SPConstants.Currency.Gem)
	        {
		        costImage.sprite = AssetBundleManager.instance.GetSprite("gem");
	        }
	        else if (_product.Currency == SPConstants.Currency.Coin)
	        {
		        costImage.sprite = AssetBundleManager.instance.GetSprite("coin");
	        }
	        else
	        {
		        costImage.gameObject.SetActive(false);
	        }
	        // Only gem prices are compared with the balance. For example, 40 gems against a cost
	        // of 50 tints the price dark green and sets _canBuy false; other currencies stay
	        // buyable.
	        if (_product.Currency == SPConstants.Currency.Gem && ProfileViewModel.instance.myProfile.Gem < _product.Cost)
	        {
		        price.color = new Color(17f / 255f, 62f / 255f, 37f / 255f);
		        _canBuy = false;
	        }
	        else
	        {
		        price.color = new Color(1f, 1f, 1f);
		        _canBuy = true;
	        }
        }
		// If the download fails, only the spinner is hidden and the current image stays.
		HTTPAPI.instance.LoadImage(GenerateURL(), SetSprite, s => { activityIndicator.SetActive(false); });
    }

    public string GenerateURL()
    {
	    string url = ShopManager.instance.GetURLPrefix();
	    url = url + _product.Id + ".png";
	    return url;
    }

    void SetSprite(Sprite sprite)
    {
        // The Unity null check returns early if the card was destroyed before the download
        // finished.
        if (this == null || gameObject == null || productImage == null) {
            return;
        }
		activityIndicator.SetActive(false);
        productImage.sprite = sprite;
    }

    public void BuyItem()
    {
        _action(_product.Id, _canBuy);
    }

    void ProfileChanged(Notification notication)
    {
	    if (_product.Currency != SPConstants.Currency.Money)
	    {
		    price.text = _product.Cost.FormatTR();
		    if (_product.Currency == SPConstants.Currency.Gem && ProfileViewModel.instance.myProfile.Gem < _product.Cost)
		    {
			    price.color = new Color(17f / 255f, 62f / 255f, 37f / 255f);
			    _canBuy = false;
		    }
		    else
		    {
			    price.color = new Color(1f, 1f, 1f);
			    _canBuy = true;
		    }
		    // Pot products then override the price with a fixed white label, while _canBuy keeps
		    // the result of the check above.
		    if (_product.SectionType == SPConstants.SectionType.Pot)
		    {
			    price.color = new Color(1f, 1f, 1f);
			    price.text = "İNCELE";
		    }
	    }
    }
    #endregion
}
