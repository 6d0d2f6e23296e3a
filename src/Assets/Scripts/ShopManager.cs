/*
 * Runs the in-game shop: it fetches shop data over HTTP, registers each IAP-priced product with
 * Unity IAP, and routes buy requests either to the store or straight to the game server for gem
 * and coin prices. Once Unity IAP initializes, store prices and titles are copied into the model
 * records and ShopDataReady is posted. Every store purchase is left Pending by ProcessPurchase,
 * and CheckForPurchaseComplete sends its receipt to the server. The transaction is confirmed with
 * the store only when a server notification comes back: success, existing purchase, or a failure
 * not marked "retry". The purchase flags, latestPurchasedProduct and latestPurchasedCampaignId
 * carry the in-flight purchase between these callbacks.
 */
using System;
using System.Collections.Generic;
using BaseClasses;
using CoreManagers;
using Managers;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Implements IStoreListener, so Unity IAP calls OnInitialized, OnInitializeFailed, ProcessPurchase
/// and OnPurchaseFailed on this object after UnityPurchasing.Initialize.
/// </summary>
public class ShopManager : Singleton<ShopManager>, IStoreListener
{
    // Purchasing Events.

    public Action Success;
    /// <summary>
    /// Invoked after a store failure, an existing-purchase notice or a server failure notice; each
    /// call site checks it for null first.
    /// </summary>
    public Action Failed;

    /// <summary>
    /// Product whose purchase is in flight; set by BuyItemWithId before the store call or adopted
    /// in ProcessPurchase, and cleared only by IAPPurchasedSuccessfully.
    /// </summary>
    private Product latestPurchasedProduct = null;
    /// <summary>
    /// Together with purchaseSuccessful and a non-null latestPurchasedProduct, this must be true
    /// for CheckForPurchaseComplete to send a receipt rather than take the reload path.
    /// </summary>
    private bool attemptedToPurchase;
    private bool purchaseSuccessful;

    // Shop data.
    public MShopData shopData = null;
    /// <summary>
    /// True only from OnInitialized until the next LoadIAPProducts call.
    /// </summary>
    public bool isDataLoaded;
    public bool ShouldOpenVIPTab = false;
    /// <summary>
    /// Set by BindProductsDataToModel, cleared on pause, and set again on a resume within five
    /// minutes.
    /// </summary>
    public bool isReady = false;
    
    /// <summary>
    /// Starts true so the first ProfileReceived notification loads products; a pause longer than
    /// five minutes sets it again.
    /// </summary>
    bool needsToReload = true;
    private DateTime lastLogOutTime;

    /// <summary>
    /// Set together in OnInitialized and cleared together in LoadIAPProducts; IsInitialized needs
    /// both to be non-null.
    /// </summary>
    private static IStoreController m_StoreController;
    private static IExtensionProvider m_StoreExtensionProvider;

    /// <summary>
    /// Gate for ShouldShowCampaign, which may push it four hours into the future.
    /// </summary>
    DateTime lastLoginTime = DateTime.Now;

    /// <summary>
    /// Campaign id sent to the server with IAPurchase or StorePurchase so the server can tie the
    /// purchase to its campaign.
    /// </summary>
    private string latestPurchasedCampaignId = null;

    /// <summary>
    /// Private, so no other class can create an instance with new.
    /// </summary>
    private ShopManager()
    {
    }

    /// <summary>
    /// ProfileReceived goes to CheckForPurchaseComplete, which either sends a pending receipt or
    /// starts the product load.
    /// </summary>
    void Start()
    {
        base.Start();

        attemptedToPurchase = false;
        purchaseSuccessful = false;
        isDataLoaded = false;

        SubscribeToNotificationWithSelector(SpadesPlusPlus.SPConstants.NotificationType.ProfileReceived, CheckForPurchaseComplete);
        SubscribeToNotificationWithSelector(SpadesPlusPlus.SPConstants.NotificationType.IAPurchase, IAPPurchasedSuccessfully);
        SubscribeToNotificationWithSelector(SpadesPlusPlus.SPConstants.NotificationType.IAPExistingPurchase, ExistingPurchase);
        SubscribeToNotificationWithSelector(SpadesPlusPlus.SPConstants.NotificationType.IAPurchaseFailed, IAPPurchaseFailed);
        SubscribeToNotificationWithSelector(SpadesPlusPlus.SPConstants.NotificationType.StorePurchaseFailed, IAPPurchaseFailed);
    }

    public void WakeUp()
    {
        
    }

    /// <summary>
    /// Needs shopData to be loaded; it checks only that the VIP list exists, not that it has
    /// entries.
    /// </summary>
    public bool CanShowVIP()
    {
        return shopData.VIPProducts != null;
    }

    /// <summary>
    /// Example: paused at 12:00 and resumed at 12:06 gives 360 s &gt; 300, so needsToReload is set
    /// and isReady stays false until the next ProfileReceived reloads and binds; resumed at 12:03,
    /// isReady is restored at once.
    /// </summary>
    public void OnApplicationPause(bool isPaused)
    {
        if (isPaused)
        {
            isReady = false;
            lastLogOutTime = DateTime.Now;
        }
        else
        {
            // Resets the campaign timer only when it lies in the past, so a four-hour hold set by
            // ShouldShowCampaign survives the resume.
            if (lastLoginTime < DateTime.Now)
            {
                lastLoginTime = DateTime.Now;
            }
            

            DateTime now = DateTime.Now;
            if ((DateTime.Now - lastLogOutTime).TotalSeconds > 5*60)
            {
                needsToReload = true;
            }
            else
            {
                isReady = true;
            }
         
        }
    }

    /// <summary>
    /// Returns true once more than 60 seconds have passed since lastLoginTime, then moves
    /// lastLoginTime to now plus four hours. Example: lastLoginTime 10:00 and a call at 10:02 gives
    /// diff 120 s, so it returns true and sets 14:02; the next true comes after 14:03.
    /// </summary>
    public bool ShouldShowCampaign()
    {
        if (shopData == null || shopData.Campaigns == null || shopData.Campaigns.Count < 1)
        {
            return false;
        }

        DateTime now = DateTime.Now;

        TimeSpan diff = (DateTime.Now) - lastLoginTime;

        Debug.Log("TIME DIFFERENCE : " + diff.TotalSeconds);

        if (diff.TotalSeconds > 60)
        {
            lastLoginTime = DateTime.Now;
            lastLoginTime = lastLoginTime.AddHours(4);
            return true;
        }

        return false;
        
    }

    public string GetUnlockedItemImageURL()
    {
        if (shopData == null)
        {
            return null;
        }

        return null;
    }

    public bool HasShopData()
    {
        return shopData != null;
    }

    /// <summary>
    /// Clearing both store references makes IsInitialized false, so InitializePurchasing registers
    /// the new catalog; the error callback does nothing, so isDataLoaded stays false on failure.
    /// </summary>
    private void LoadIAPProducts()
    {
        isDataLoaded = false;
        m_StoreExtensionProvider = null;
        m_StoreController = null;

        Singleton<APIs.HTTPAPI>.instance.LoadIAPProducts(
            data =>
            {
                shopData = data;
                InitializePurchasing();
            },
            message =>
            {
            }
        );
    }

	/// <summary>
	/// Registers section products and VIP products by Id and campaigns by ProductId. Sections and
	/// VIPProducts must be non-null; a null Campaigns list is allowed.
	/// </summary>
	public void InitializePurchasing() 
	{
		if (IsInitialized()) 
		{
			return;
		}
		
		var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

		for (int i = 0; i < shopData.Sections.Count; i++)
		{
			ShopSection shopSection = shopData.Sections[i];
			
			for (int j = 0; j < shopSection.Products.Count; j++)
			{
				MProduct product = shopSection.Products[j];

				if (product.Currency == SPConstants.Currency.IAP)
				{
					builder.AddProduct(product.Id, ProductType.Consumable);	
				}
			}
		}
		// VIP products are registered as Subscription on iOS and on any other non-Android
		// platform, and as Consumable on Android.
		for (int i = 0; i < shopData.VIPProducts.Count; i++)
		{
			VIPProduct product = shopData.VIPProducts[i];
			
			if (product.Currency == SPConstants.Currency.IAP)
			{
                if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    builder.AddProduct(product.Id, ProductType.Subscription);
                }
                else if (Application.platform == RuntimePlatform.Android)
                {
                    builder.AddProduct(product.Id, ProductType.Consumable);
                }
                else
                {
                    builder.AddProduct(product.Id, ProductType.Subscription);
                }
				
			}
		}

        if (shopData.Campaigns != null && shopData.Campaigns.Count > 0)
        {
            for (int i = 0; i < shopData.Campaigns.Count; i++)
            {
                Campaign product = shopData.Campaigns[i];

                if (product.Currency == SPConstants.Currency.IAP)
                {
                    builder.AddProduct(product.ProductId, ProductType.Consumable);
                }
            }
        }

		// Runs asynchronously; the result comes back through OnInitialized or OnInitializeFailed.
		UnityPurchasing.Initialize(this, builder);
	}

	private bool IsInitialized() 
	{
		return m_StoreController != null && m_StoreExtensionProvider != null;
	}

	/// <summary>
	/// Does nothing before initialization; for an unavailable product it clears the pending state
	/// so no stale purchase is reported later.
	/// </summary>
	private void BuyProduct(Product product) 
	{
		if (IsInitialized()) 
		{
			if (product != null && product.availableToPurchase) 
			{
                attemptedToPurchase = true;
                purchaseSuccessful = false;
				m_StoreController.InitiatePurchase(product);
				
			}
			else 
			{
                latestPurchasedProduct = null;
                latestPurchasedCampaignId = null;
                attemptedToPurchase = false;
			}
		}
	}

	/// <summary>
	/// Acts only on Apple platforms; restored transactions arrive through ProcessPurchase, and the
	/// result callback ignores its flag.
	/// </summary>
	public void RestorePurchases() 
	{
		if (!IsInitialized()) 
		{
            return;
		}

		if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer) 
		{
            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
            
            apple.RestoreTransactions((result) => {
			});
		}
	}
		
	/// <summary>
	/// Binds store metadata before isDataLoaded is set, so readers of that flag see localized
	/// prices.
	/// </summary>
	public void OnInitialized(IStoreController controller, IExtensionProvider extensions) 
	{
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;

        BindProductsDataToModel();
        isDataLoaded = true;
	}

	public void OnInitializeFailed(InitializationFailureReason error) 
	{
    }

	/// <summary>
	/// Always returns Pending, so the store keeps each transaction until ConfirmPendingPurchase is
	/// called from a server notification handler. With nothing in flight, such as a transaction
	/// replayed at startup, the product is adopted. If the id matches the in-flight product, the
	/// store's copy, which carries the receipt, replaces it. A different id while another purchase
	/// is in flight is left pending with no action.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args) 
	{
		if (!IsInitialized()) 
		{
			return PurchaseProcessingResult.Pending;
		}

		if (latestPurchasedProduct == null) 
		{
			latestPurchasedProduct = args.purchasedProduct;

            var productData = findProductWithId(latestPurchasedProduct.definition.id);

            if (productData != null && productData is Campaign) 
            {
                latestPurchasedCampaignId = ((Campaign)productData).CampaignId;
            }
            else
            {
                latestPurchasedCampaignId = null;
            }

            attemptedToPurchase = true;
            purchaseSuccessful = true;
            // When the socket is down, the flags stay set and the receipt is sent on the next
            // ProfileReceived notification.
            if (Singleton<APIs.WSAPI>.instance.IsConnected)
            {
                CheckForPurchaseComplete(null);
            }
        }
        else if (String.Equals(args.purchasedProduct.definition.id, latestPurchasedProduct.definition.id, StringComparison.Ordinal))
        {
            // attemptedToPurchase is already true from BuyProduct here, so only the success flag
            // is set.
            purchaseSuccessful = true;
            latestPurchasedProduct = args.purchasedProduct;


            var productData = findProductWithId(latestPurchasedProduct.definition.id);

            if (productData != null && productData is Campaign)
            {
                latestPurchasedCampaignId = ((Campaign)productData).CampaignId;
            }
            else
            {
                latestPurchasedCampaignId = null;
            }
            if (Singleton<APIs.WSAPI>.instance.IsConnected) CheckForPurchaseComplete(null);
        }

        return PurchaseProcessingResult.Pending;
	}

	/// <summary>
	/// Reports failure to listeners but leaves latestPurchasedProduct and the purchase flags as
	/// they are.
	/// </summary>
	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason) 
	{
		Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));

		if (Failed != null)
		{
			Failed();
		}
	}

	
	/// <summary>
	/// These getters return null until shop data has loaded.
	/// </summary>
	public List<ShopSection> GetSections()
	{
		if (shopData == null)
		{
			return null;
		}
		
		return shopData.Sections;
	}

    public List<ItemSection> GetItemSections()
    {
        if (shopData == null)
        {
            return null;
        }

        return shopData.ItemSections;
    }
	
	public List<VIPProduct> GetVIPProducts()
	{
		if (shopData == null)
		{
			return null;
		}

		return shopData.VIPProducts;
	}


	/// <summary>
	/// Reads the same field as GetBaseURL; it needs shopData to be loaded.
	/// </summary>
	public string GetURLPrefix()
    {
        return shopData.Extra.ImgBaseURL;
    }
	
	public string GetURLPrefixForVIPIcons()
	{
		return shopData.Extra.IconBaseURL;
	}


	//// PUBLIC

	public void BuyItemWithId(string id)
    {
        // Routes by record type and currency. MProduct goes to the store for IAP and to the server
        // for Gem, while a Coin-priced MProduct does nothing. VIPProduct and Campaign go to the
        // store for IAP and to the server for Gem or Coin. ItemProduct always goes to the server.
        // An unknown id does nothing. The IAP branches dereference m_StoreController, so
        // OnInitialized must have run.
        object data = findProductWithId(id);

        if (data is MProduct)
        {
            if (data != null)
            {
                MProduct product = data as MProduct;

                if (product.Currency == SpadesPlusPlus.SPConstants.Currency.IAP)
                {
                    latestPurchasedProduct = m_StoreController.products.WithID(id);

                    if (latestPurchasedProduct != null)
                    {
                        BuyProduct(latestPurchasedProduct);
                    }
                }
                else if (product.Currency == SpadesPlusPlus.SPConstants.Currency.Gem)
                {
                    Singleton<APIs.WSAPI>.instance.StorePurchase(id, null);
                }
            }
            else
            {
                if (Failed != null)
                {
                    Failed();
                }
            }
        }
        else if (data is VIPProduct)
        {
            if (data != null)
            {
                VIPProduct product = data as VIPProduct;

                if (product.Currency == SpadesPlusPlus.SPConstants.Currency.IAP)
                {
                    latestPurchasedProduct = m_StoreController.products.WithID(id);

                    if (latestPurchasedProduct != null)
                    {
                        BuyProduct(latestPurchasedProduct);
                    }
                }
                else if (product.Currency == SpadesPlusPlus.SPConstants.Currency.Gem || product.Currency == SpadesPlusPlus.SPConstants.Currency.Coin)
                {
                    Singleton<APIs.WSAPI>.instance.StorePurchase(id, null);
                }
            }
            else
            {
                if (Failed != null)
                {
                    Failed();
                }
            }
        }
        else if (data is ItemProduct)
        {

            if (data != null)
            {
                ItemProduct product = data as ItemProduct;

                Singleton<APIs.WSAPI>.instance.StorePurchase(id, null);
            }           
            else
            {
                if (Failed != null)
                {
                    Failed();
                }
            }

        }
        else if(data is Campaign)
        {

            if (data != null)
            {
                Campaign product = data as Campaign;

                if (product.Currency == SpadesPlusPlus.SPConstants.Currency.IAP)
                {
                    latestPurchasedProduct = m_StoreController.products.WithID(id);

                    if (latestPurchasedProduct != null)
                    {
                        // The campaign id is recorded only when the store knows the product, and
                        // CheckForPurchaseComplete later sends it with the receipt.
                        latestPurchasedCampaignId = product.CampaignId;
                        BuyProduct(latestPurchasedProduct);
                    }
                }
                else if (product.Currency == SpadesPlusPlus.SPConstants.Currency.Gem || product.Currency == SpadesPlusPlus.SPConstants.Currency.Coin)
                {
                    latestPurchasedCampaignId = product.CampaignId;
                    Singleton<APIs.WSAPI>.instance.StorePurchase(id, latestPurchasedCampaignId);
                }
            }
            else
            {
                if (Failed != null)
                {
                    Failed();
                }
            }

        }
    }

    /// <summary>
    /// Sets the campaign id before buying; BuyItemWithId looks up ProductId again, so the search
    /// order in findProductWithId decides which record it is routed as.
    /// </summary>
    public void BuyCampaign(string productId)
    {
        Campaign campaign = findProductWithId(productId) as Campaign;

        latestPurchasedCampaignId = campaign != null ? campaign.CampaignId : null;

        if (campaign != null && campaign.ProductId != null && campaign.ProductId != "") 
        {
            BuyItemWithId(campaign.ProductId);
        }
    }
    
    /// <summary>
    /// Needs shopData to be loaded; it compares the id with the two promoted ids in Extra.
    /// </summary>
    public bool AmIPromoted(string id)
    {
        return shopData.Extra.BestValue == id || shopData.Extra.MostPopular == id;
    }

    public string GetPromotionText(string id)
    {
        // MostPopular is checked first, so an id that is both promoted ids gets the most-popular
        // text.
        if (shopData.Extra.MostPopular == id)
        {
            return LocalizationManager.instance.GetLocalizedValue("kcMostPopular");
        }

        if (shopData.Extra.BestValue == id)
        {
            return LocalizationManager.instance.GetLocalizedValue("kcBestValue");
        }

        return "";
    }

    public Sprite GetPromotionImage(string id)
    {
        // Same order as GetPromotionText: most-popular takes precedence over best-value.
        if (shopData.Extra.MostPopular == id)
        {
            return AssetBundleManager.instance.GetSprite("mostpopuler_bg");
        }

        if (shopData.Extra.BestValue == id)
        {
            return AssetBundleManager.instance.GetSprite("besta_value_bg");
        }

        return null;
    }

    /// <summary>
    /// A Campaign counts as IAP whatever its Currency; ItemProduct and unknown ids return false.
    /// </summary>
    public bool IsProductIAP(string id)
    {
        object data = findProductWithId(id);

        if (data != null)
        {
            if (data is MProduct)
            {
                MProduct product = data as MProduct;
                return product.Currency == SPConstants.Currency.IAP;
            }
            else if (data is VIPProduct)
            {
                VIPProduct product = data as VIPProduct;
                return product.Currency == SPConstants.Currency.IAP;
            }
            else if (data is Campaign)
            {
                return true;
            }
        }

        return false;
    }

    public string GetAlertHeaderForProductId(string id)
    {
        // Campaign records and unknown ids fall through to an empty header.
        object data = findProductWithId(id);

        if (data is MProduct)
        {
            MProduct product = data as MProduct;

            return LocalizationManager.instance.GetLocalizedValue("kBuyCoinHeader", product.Amount.FormatTR());
        }
        else if (data is VIPProduct)
        {
            VIPProduct product = data as VIPProduct;

            // Example: a VIP product with Amount 1 and Weekly type gives "1 " plus the localized
            // weekly word plus " V.I.P.".
            return product.Amount + " " + GetStringForVIPAmountType(product) + " V.I.P.";
        }
        else if (data is ItemProduct)
        {
            ItemProduct product = data as ItemProduct;

            return product.Title;
        }

        return string.Empty;
    }

    public string GetAlertDescriptionForProductId(string id)
    {
        object data = findProductWithId(id);

        if (data is MProduct)
        {
            MProduct product = data as MProduct;

            string costOfItem = product.Cost.FormatTR();
            // For IAP prices the currency word is empty, so the template receives an empty string
            // there.
            string currencyForItem = GetStringForCurrency(product.Currency);
            string amountOfCoins = product.Amount.FormatTR();

            return LocalizationManager.instance.GetLocalizedValue("kBuyCoins", costOfItem, currencyForItem, amountOfCoins);
        }
        else if (data is VIPProduct)
        {
            VIPProduct product = data as VIPProduct;

            string costOfItem = product.Cost.FormatTR();
            string currencyForItem = GetStringForCurrency(product.Currency);
            string amountOfVIP = product.Amount + " " + GetStringForVIPAmountType(product);

            return LocalizationManager.instance.GetLocalizedValue("kBuyVIP", costOfItem, currencyForItem, amountOfVIP);
        }
        else if (data is ItemProduct)
        {
            ItemProduct product = data as ItemProduct;

            string costOfItem = product.Cost.FormatTR();

            string currencyForItem = GetStringForCurrency(product.Currency);

            // Item products use this fixed sentence instead of a localization key.
            return costOfItem + " " + currencyForItem + " karşılığında " + product.Title + " almak ister misin?";
        }

        return string.Empty;
    }

    /// <summary>
    /// An unlisted amount type gives an empty string.
    /// </summary>
    public string GetStringForVIPAmountType(VIPProduct vipProduct) 
    {
        if (vipProduct.VIPAmountType == SPConstants.VIPAmountType.Daily)
        {
            return LocalizationManager.instance.GetLocalizedValue("kcDaily");
        }
        else if (vipProduct.VIPAmountType == SPConstants.VIPAmountType.Weekly)
        {
            return LocalizationManager.instance.GetLocalizedValue("kcWeekly");
        }
        else if (vipProduct.VIPAmountType == SPConstants.VIPAmountType.Monthly)
        {
            return LocalizationManager.instance.GetLocalizedValue("kcMonthly");
        }

        return string.Empty;
    }

    public string GetBaseURL()
    {
        return shopData.Extra.ImgBaseURL;
    }

    /// <summary>
    /// A VIP reward's Amount is read as seconds. Example: 2,592,000 s is 30 days, giving "1" with
    /// the month label; 1,209,600 s is 14 days, giving "2" with the week label; under 7 days gives
    /// "0" with an empty label. Other rewards show the formatted amount and the localized reward
    /// name. Entries are joined by newlines unless threeOrCount is 1, when they are joined by
    /// spaces, and nothing follows the last entry.
    /// </summary>
    public string GetCampaignDescriptionFor(Campaign campaign, int threeOrCount)
    {
        string desc = string.Empty;

        for (int i = 0; i < campaign.Contents.Count; i++)
        {
            CampaignProduct product = campaign.Contents[i];

            if (product.CampaignRewardType == SPConstants.PotRewardType.VIP)
            {
                TimeSpan time = TimeSpan.FromSeconds(product.Amount);

                int day = 0;
                string label = string.Empty;

                if (time.Days >= 30)
                {
                    day = (time.Days / 30);

                    label = LocalizationManager.instance.GetLocalizedValue("kcm");

                }else if (time.Days >= 7 && time.Days < 30)
                {
                    day = (time.Days / 7);

                    label = LocalizationManager.instance.GetLocalizedValue("kcw");
                }

                desc += "<color=\"#ebab2f\">" + day + "</color> " + label + " VIP";   
            }
            else
            {
                desc += "<color=\"#ebab2f\">" + product.Amount.FormatTR() + "</color> ";
                desc += LocalizationManager.instance.GetLocalizedValue(product.CampaignRewardType.ReverseLocalizedTransformPotRewardType());
            }

            if (threeOrCount != 1 && i != campaign.Contents.Count - 1)
            {
                desc += "\n";
            }
            else if (threeOrCount == 1 && i < campaign.Contents.Count - 1)
            {
                desc += " ";
            }
        }

        return desc;
    }

    // PRIVATE


	/// VERIFY RECEIPT

	void CheckForPurchaseComplete(Notification notification)
	{
        // Also works as the reload trigger. When no successful purchase is pending, the first call
        // after start or after a long pause loads products. When a purchase is pending,
        // needsToReload is left untouched for a later call.
        if (!attemptedToPurchase || !purchaseSuccessful || latestPurchasedProduct == null)
        {
            if (needsToReload)
            {
                needsToReload = false;
                LoadIAPProducts();
            }
            return;
        }

        // Platforms that match none of the branches below send nothing.
        SpadesPlusPlus.SPConstants.StoreType storeType = SpadesPlusPlus.SPConstants.StoreType.IOs;

		if (Application.platform == RuntimePlatform.Android) 
		{
			// The Android receipt is nested JSON: the receipt holds Payload as a string, Payload
			// holds "json" as a string, and that holds orderId and purchaseToken, so three parses
			// are needed.
			string receiptString = latestPurchasedProduct.receipt;
			JObject receiptObj = JObject.Parse(receiptString);
			string store = receiptObj.Value<string>("Store");
			string payloadString = receiptObj.Value<string>("Payload");
            
			JObject payloadObj = JObject.Parse(payloadString);
			JObject jsonObj = JObject.Parse(payloadObj.Value<string>("json"));
					
			storeType = SpadesPlusPlus.SPConstants.StoreType.Android;

			Singleton<APIs.WSAPI>.instance.IAPurchase(
				jsonObj.Value<string>("orderId"),
				storeType,
				latestPurchasedProduct.definition.id,
				jsonObj.Value<string>("purchaseToken"), latestPurchasedCampaignId);

            AMR.AMRSDK.trackPurchaseForAndroid(latestPurchasedProduct.receipt, latestPurchasedProduct.metadata.localizedPrice, latestPurchasedProduct.metadata.isoCurrencyCode);
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer) 
		{
            storeType = SpadesPlusPlus.SPConstants.StoreType.IOs;
            // iOS sends the whole app receipt from the Apple configuration rather than the
            // product's own receipt, keyed by transactionID.
            ConfigurationBuilder cb = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            string appReceipt = cb.Configure<IAppleConfiguration>().appReceipt; 
            Singleton<APIs.WSAPI>.instance.IAPurchase(
				latestPurchasedProduct.transactionID,
				storeType,
				latestPurchasedProduct.definition.id,
                appReceipt, latestPurchasedCampaignId);

            AMR.AMRSDK.trackPurchaseForIOS(latestPurchasedProduct.transactionID, latestPurchasedProduct.metadata.localizedPrice, latestPurchasedProduct.metadata.isoCurrencyCode);

        }
        else if (Application.platform == RuntimePlatform.WebGLPlayer)
        {
            // WebGL sends the raw product receipt and never a campaign id.
            storeType = SpadesPlusPlus.SPConstants.StoreType.Facebook;

            Singleton<APIs.WSAPI>.instance.IAPurchase(
                latestPurchasedProduct.transactionID,
                storeType,
                latestPurchasedProduct.definition.id,
                latestPurchasedProduct.receipt, null);
        }
	}

    /// <summary>
    /// The server accepted the receipt; confirming stops the store from replaying the transaction
    /// through ProcessPurchase, and clearing the state lets the next purchase start.
    /// </summary>
    void IAPPurchasedSuccessfully(Notification Notification)
    {
        m_StoreController.ConfirmPendingPurchase(latestPurchasedProduct);
        attemptedToPurchase = false;
        purchaseSuccessful = false;
        latestPurchasedProduct = null;

    }

    /// <summary>
    /// Confirms so the store drops the duplicate transaction, yet still reports Failed, and the
    /// purchase flags stay set.
    /// </summary>
    void ExistingPurchase(Notification Notification)
    {
        if (latestPurchasedProduct != null)
        {
            m_StoreController.ConfirmPendingPurchase(latestPurchasedProduct);
        }
        
        if (Failed != null)
        {
            Failed();
        }
    }

    /// <summary>
    /// Handles both the IAP and the gem/coin failure notices. Data "retry" keeps the transaction
    /// pending so the store can resend it, any other string confirms and drops it, and null data
    /// confirms nothing.
    /// </summary>
    void IAPPurchaseFailed(Notification obj)
    {
        if (Failed != null)
        {
            Failed();

        }
        if (obj.Data != null)
        {
            if ((string)obj.Data != "retry")
            {
                if (latestPurchasedProduct != null)
                {
                    m_StoreController.ConfirmPendingPurchase(latestPurchasedProduct);
                }
            }
        }
        
    }

    /// <summary>
    /// IAP and any unlisted currency give an empty string.
    /// </summary>
    string GetStringForCurrency(SPConstants.Currency currency) 
    {
        string currencyString = string.Empty;

        switch (currency)
        {
            case SPConstants.Currency.IAP:
                break;
            case SPConstants.Currency.Gem:
                currencyString = LocalizationManager.instance.GetLocalizedValue("kcGem");
                break;
            case SPConstants.Currency.Coin:
                currencyString = LocalizationManager.instance.GetLocalizedValue("kcCoin");
                break;
        }

        return currencyString;
    }

	/// <summary>
	/// Copies store price and title into the matching model record; store products with an empty
	/// localized title are skipped. Title cleanup example: "1000 Coins (Spades)" becomes "1000
	/// Coins ()" and is trimmed, then the brackets are removed, leaving "1000 Coins " with a
	/// trailing space, because Trim runs before the brackets go.
	/// </summary>
	public void BindProductsDataToModel()
	{
		foreach (var product in m_StoreController.products.all)
		{
            var data = findProductWithId(product.definition.id);

            if (string.IsNullOrEmpty(product.metadata.localizedTitle))
            {
                continue;
            }

            if (data is MProduct)
            {
                ((MProduct)data).LocalizedPrize = product.metadata.localizedPriceString;
                ((MProduct)data).LocalizedTitle = product.metadata.localizedTitle;
                ((MProduct)data).LocalizedTitle = ((MProduct)data).LocalizedTitle.Replace("Spades", "").Trim().Replace("(", "").Replace(")","");

            }else if (data is VIPProduct)
            {
                ((VIPProduct)data).LocalizedPrize = product.metadata.localizedPriceString;
                ((VIPProduct)data).LocalizedTitle = product.metadata.localizedTitle;
                ((VIPProduct)data).LocalizedTitle = ((VIPProduct)data).LocalizedTitle.Replace("Spades", "").Trim().Replace("(", "").Replace(")", "");

            }else if(data is Campaign)
            {
                ((Campaign)data).LocalizedPrize = product.metadata.localizedPriceString;
                ((Campaign)data).LocalizedTitle = product.metadata.localizedTitle;
                ((Campaign)data).LocalizedTitle = ((Campaign)data).LocalizedTitle.Replace("Spades", "").Trim().Replace("(", "").Replace(")", "");

            }
		}

        // Set only after every store product is bound, so ShopDataReady listeners see localized
        // prices.
        isReady = true;
        
        NotificationCenter.instance.PostNotification(this, SpadesPlusPlus.SPConstants.NotificationType.ShopDataReady);
    }

    /// <summary>
    /// Searches sections, then VIP products, then item sections, then campaigns, and returns null
    /// if nothing matches. Campaigns match on ProductId, the others on Id. Sections, VIPProducts
    /// and ItemSections must be non-null.
    /// </summary>
    public object findProductWithId(string id)
    {
        object result=null;
        for (int i = 0; i < shopData.Sections.Count; i++)
        {
            ShopSection shopSection = shopData.Sections[i];

            for (int j = 0; j < shopSection.Products.Count; j++)
            {
                if (shopSection.Products[j].Id == id)
                {
                    result = shopSection.Products[j];
                    break;
                }
            }

            if (result != null)
            {
                break;
            }
        }

        if (result == null)
        {
            for (int i = 0; i < shopData.VIPProducts.Count; i++)
            {
                if (shopData.VIPProducts[i].Id == id)
                {
                    result = shopData.VIPProducts[i];
                }

                if (result != null)
                {
                    break;
                }
            }
        }
        

        if (result == null)
        {
            // The outer loop keeps going after a hit here, so with a duplicate id a later item
            // section's record wins.
            for (int i = 0; i < shopData.ItemSections.Count; i++)
            {
                ItemSection shopSection = shopData.ItemSections[i];

                for (int j = 0; j < shopSection.Products.Count; j++)
                {
                    if (shopSection.Products[j].Id == id)
                    {
                        result = shopSection.Products[j];
                        break;
                    }
                }
            }
        }

        if (result == null && shopData.Campaigns != null)
        {
            for (int i = 0; i < shopData.Campaigns.Count; i++)
            {
                if (shopData.Campaigns[i].ProductId == id)
                {
                    result = shopData.Campaigns[i];
                    break;
                }
            }
        }

 
        return result;
		
        
	}

    /// <summary>
    /// An empty list is reported as null, the same as a missing one.
    /// </summary>
    public List<Campaign> GetCampaigns()
    {
        if (shopData != null && shopData.Campaigns != null && shopData.Campaigns.Count > 0)
        {
            return shopData.Campaigns;
        }

        return null;
    }

    /// <summary>
    /// Only a strictly greater Discount replaces the best, starting from 0. Example: discounts [10,
    /// 25, 25] return index 1, and a list of zero discounts returns null.
    /// </summary>
    public Campaign GetHighestCampaign()
    {
        if (shopData.Campaigns == null)
        {
            return null;
        }

        int maxDiscount = 0;

        int maxIndex = -1;

        for (int i = 0; i < shopData.Campaigns.Count; i++)
        {
            if (shopData.Campaigns[i].Discount > maxDiscount)
            {
                maxDiscount = shopData.Campaigns[i].Discount;
                maxIndex = i;
            }
        }

        if (maxIndex > -1)
        {
            return shopData.Campaigns[maxIndex];
        }

        return null;
    }

    /// <summary>
    /// Removes the first match only; an emptied list is set to null so the null checks in
    /// GetCampaigns, ShouldShowCampaign and findProductWithId treat it as having no campaigns.
    /// </summary>
    public void RemoveCampaign(string campaignId)
    {
        int index = -1;
        for (int i = 0; i < shopData.Campaigns.Count; i++)
        {
            if (shopData.Campaigns[i].CampaignId == campaignId)
            {
                index = i;
                break;
            }
        }

        if (index > -1)
        {
            shopData.Campaigns.RemoveAt(index);

            if (shopData.Campaigns.Count == 0)
            {
                shopData.Campaigns = null;
            }
        }
    }
}
