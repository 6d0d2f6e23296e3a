/*
 * Drives the shop screen. It slides in from the right, shows the coin and gem balances, and fills
 * a scrolling content area with section prefabs for either the products tab (0) or the VIP tab
 * (1), once ShopManager reports its data loaded; until then it polls every second. A tap on a
 * product card comes back through DidTapToBuyItemWithId, which chooses a direct purchase, a
 * confirm dialog or a not-enough-currency prompt, and may remember the product in
 * _lastTappedProductId. Purchase notifications then close the spinner and, for VIP purchases,
 * download the product icon and show an activation panel.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Globalization;
using UnityEngine.UI;
using BaseClasses;
using UnityEngine.Networking;
using APIs;
using Managers;
using CoreManagers;
using System.Runtime.CompilerServices;
using LogManager = Managers.LogManager;
using System.Security.Cryptography;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

public class Shop : BaseMonoBehaviour
{
    
    public Toggle productsToggle;

    public Toggle vipToggle;

    public Text coinText;

    public Text gemText;

    public GameObject content;

    public GameObject sectionPrefab;

    public GameObject activityIndicator;

    public Text[] tabTexts;

    public GameObject vipFeaturesPopup;

    private int _selectedTab;

    /// <summary>
    /// Set from the profile in Start to the coin balance just written to coinText; -1 until then.
    /// </summary>
    private int _previousCoin = -1;

    private bool _canAnimateCoin;

    private int _previousGem = -1;

    private bool _canAnimateGem;

    /// <summary>
    /// Product awaiting confirmation or a purchase result: set on tap, read by BuyItem and the
    /// purchase handlers, cleared by CancelBuy and after a purchase completes.
    /// </summary>
    private string _lastTappedProductId;
    
    private AlertWindow alertWindow;

    /// <summary>
    /// LeanTween id of the pending one-second retry from TrySetupLayout, cancelled in OnDestroy so
    /// no retry fires on a destroyed view.
    /// </summary>
    private int _callId;

    public ScrollRect scrollRect;

    public Image girlImage;
    public Image girlVIPImage;
    public GameObject VIPTimerPanel;
    public Text VIPEndsAt;
    public GameObject VIPInfoButton;
    
    #region Overrides

    void Update()
    {
        base.Update();

        // The back key closes the shop only while AmIOnTop reports this view on top, so a view
        // opened above it keeps the key.
        if (Input.GetKeyDown(KeyCode.Escape) && AmIOnTop()) {
            Hide();
        }
    }

    void Start()
    {
        base.Start();
        vipFeaturesPopup.SetActive(false);
        activityIndicator.SetActive(true);

        // Starts two screen widths to the right, then tweens local X to 0 over half a second with
        // an overshoot ease.
        this.transform.localPosition = new Vector3(Screen.width * 2, 0);
        LeanTween.moveLocalX(gameObject, 0,0.5f).setEaseOutBack();
        coinText.text = ProfileViewModel.instance.myProfile.Coin.FormatTR();
        gemText.text = ProfileViewModel.instance.myProfile.Gem.FormatTR();

        _previousCoin = ProfileViewModel.instance.myProfile.Coin;
        _canAnimateCoin = true;

        _previousGem = ProfileViewModel.instance.myProfile.Gem;
        _canAnimateGem = true;

        alertWindow = AlertWindow.Instance();
		SubscribeToNotificationWithSelector(SPConstants.NotificationType.ProfileChanged, ProfileChanged);
		SubscribeToNotificationWithSelector(SPConstants.NotificationType.StorePurchase, StorePurchaseComplete);
		SubscribeToNotificationWithSelector(SPConstants.NotificationType.IAPurchase, HandleIAPurchase);
		
	   // ShouldOpenVIPTab is a one-shot request: it is reset to false here and the VIP toggle is
	   // switched on.
	   _selectedTab = ShopManager.instance.ShouldOpenVIPTab ? 1 : 0;
	   if (_selectedTab == 1)
	   {
		   ShopManager.instance.ShouldOpenVIPTab = false;
		   vipToggle.isOn = true;
	   }

   // If the shop data is not ready yet, TrySetupLayout keeps retrying once a second until it is.
   if (ShopManager.instance.isDataLoaded)
   {
       SetupLayout();
   }
   else
   {
       TrySetupLayout();
   }

   // Either outcome of a ShopManager operation hides the activity indicator; these assignments
   // replace any callbacks set before.
   ShopManager.instance.Failed = () => { CloseIndicator(null); };
   ShopManager.instance.Success = () => { CloseIndicator(null); };
   SubscribeToNotificationWithSelector(SPConstants.NotificationType.ShowBlackBackground, ShowBlackOverlay);
   SubscribeToNotificationWithSelector(SPConstants.NotificationType.RemoveBlackBackground, RemoveBlackOverlay);
   
   if (ProfileViewModel.instance.myProfile.isVip)
   {
       girlImage.gameObject.SetActive(false);
       girlVIPImage.gameObject.SetActive(true);
       VIPTimerPanel.gameObject.SetActive(true);
       // VIPEndsAt plus SettingsManager's timestampDelta is added as seconds to 1 January 1970.
       // For example, a sum of 86400 gives 02 January 1970, with the month name taken from the
       // current culture.
       var milliseconds = ProfileViewModel.instance.profileExtra.VIPEndsAt + SettingsManager.instance.timestampDelta;
       DateTime time = new DateTime(1970, 1, 1).AddSeconds(milliseconds);
       VIPEndsAt.text = time.ToString("dd MMMM yyyy", CultureInfo.CurrentCulture);
   }
   else
   {
       girlImage.gameObject.SetActive(true);
       girlVIPImage.gameObject.SetActive(false);
       VIPTimerPanel.gameObject.SetActive(false);
   }
   // Registers the view under its GameObject name; Hide removes the same name.
   SceneManager.instance.AddToOpenViews(gameObject.name);
	}

	/// <summary>
	/// Instantiates the PFBlackBackground prefab as a child of the shop, fully transparent, and
	/// fades it in over 0.25 s. Each call adds one more overlay.
	/// </summary>
	void ShowBlackOverlay(Notification n)
	{
		GameObject overlayPF = Resources.Load<GameObject>("PFBlackBackground");
		GameObject blackBG = Instantiate(overlayPF, transform.gameObject.transform);
		blackBG.GetComponent<PFBlackBackground>().CG.alpha = 0.0f;
		LeanTween.alphaCanvas(blackBG.GetComponent<PFBlackBackground>().CG,1,0.25f);
	}
	
	/// <summary>
	/// Fades out every child carrying a PFBlackBackground, so all overlays added so far are
	/// removed. Destruction waits for the 0.25 s fade, so the loop over children is not disturbed.
	/// </summary>
	void RemoveBlackOverlay(Notification n)
	{
		foreach (Transform child in transform)
		{
			if (child.gameObject.GetComponent<PFBlackBackground>() != null)
			{
				LeanTween.alphaCanvas(child.gameObject.GetComponent<PFBlackBackground>().CG,0,0.25f).setOnComplete(() =>
				{
					Destroy(child.gameObject);
				});
			}
		}
	}
	
	/// <summary>
	/// Polls through LeanTween.delayedCall. Each retry overwrites _callId with the newest pending
	/// call, which is the one OnDestroy cancels.
	/// </summary>
	void TrySetupLayout()
	{
		if (ShopManager.instance.isDataLoaded) {
			SetupLayout();
		}

		else {
			_callId = LeanTween.delayedCall(1f, TrySetupLayout).id;
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		LeanTween.cancel(_callId);
	}

	/// <summary>
	/// Called by the tab toggles with 0 for products or 1 for VIP; the value is used as an index
	/// into tabTexts, so it must be in range.
	/// </summary>
	public void TabChanged(int selectedTab)
	{
	    _selectedTab = selectedTab;
	    SetupLayout();
	}

	public void CloseIndicator(Notification notification)
	{
	    activityIndicator.SetActive(false);
	}

	#endregion
	
	#region Methods
	
	#region PublicMethods

	/// <summary>
	/// Unregisters the view at once, then slides it two screen widths right over 0.5 s and destroys
	/// it when the tween ends. The null check covers the object being destroyed during the tween.
	/// </summary>
	public void Hide()
	{
        SceneManager.instance.RemoveFromOpenViews(gameObject.name);
		LeanTween.moveLocalX(gameObject, Screen.width * 2, 0.5f).setEaseInBack().setOnComplete(() => {
			if (this == null || gameObject == null) {
				return;
			}
			Destroy(gameObject);
		});
	}

	#endregion
	
	#region PrivateMethods

	/// <summary>
	/// Clears the previous sections. Destroy is deferred to the end of the frame, so iterating the
	/// children here stays valid.
	/// </summary>
	void SetupLayout()
	{
		foreach (Transform child in content.transform)
		{
			Destroy(child.gameObject);
		}

		// Greys every tab label, then makes the selected one white.
		foreach (var text in tabTexts)
		{
			text.color = new Color(122f/255f, 117f/255f, 117f/255f);
		}
		
		tabTexts[_selectedTab].color = Color.white;

		if (_selectedTab == 0)
		{
		    // Products tab: one section prefab per section from ShopManager, each wired to
		    // DidTapToBuyItemWithId.
		    var sections = ShopManager.instance.GetSections();

		    for (int i = 0; i < sections.Count; i++)
		    {
		        var sectionGO = Instantiate(sectionPrefab, content.transform, false);
		        var section = sectionGO.GetComponent<PFShopSection>();
		        section.SetData(sections[i], DidTapToBuyItemWithId);
		    }
		}
		else if (_selectedTab == 1)
		{
			// VIP tab: all VIP products go into a single section.
			var products = ShopManager.instance.GetVIPProducts();

			var sectionGO = Instantiate(sectionPrefab, content.transform, false);
			var section = sectionGO.GetComponent<PFShopSection>();
			section.SetData(products, DidTapToBuyItemWithId);
			
			// The VIP features popup opens automatically only the first time, tracked by a
			// PlayerPrefs flag saved at once, and only when ShopManager allows VIP.
			if (!PlayerPrefs.HasKey("hasSeenVIPFeatures") && ShopManager.instance.CanShowVIP())
			{
				ShowVIPFeatures();
				PlayerPrefs.SetInt("hasSeenVIPFeatures", 1);
				PlayerPrefs.Save();
			}
		}

		MoveToTop();
		// The VIP toggle and info button show only when the shop data holds at least one VIP
		// product.
		vipToggle.gameObject.SetActive(ShopManager.instance.shopData.VIPProducts.Count > 0);
		VIPInfoButton.SetActive(ShopManager.instance.shopData.VIPProducts.Count > 0);
		activityIndicator.SetActive(false);
	}

	/// <summary>
	/// Receives product-card taps; hasEnoughMoney comes from the card's own balance check. The
	/// branch is chosen by the runtime type that findProductWithId returns.
	/// </summary>
	public void DidTapToBuyItemWithId(string productId, bool hasEnoughMoney)
	{
		var obj = ShopManager.instance.findProductWithId(productId);
		if (obj is MProduct)
		{
			MProduct product = (MProduct) obj;
			if (product.SectionType == SPConstants.SectionType.Pot)
			{
				
			}
			else if (hasEnoughMoney)
		    {
			    // Real-money products go straight to ShopManager with the spinner on.
			    // Virtual-currency ones first ask for confirmation, answered by BuyItem or
			    // CancelBuy.
			    if (ShopManager.instance.IsProductIAP(productId))
			    {
				    activityIndicator.SetActive(true);
				    ShopManager.instance.BuyItemWithId(productId);
			    }
			    else
			    {
				    _lastTappedProductId = productId;
				    string header = ShopManager.instance.GetAlertHeaderForProductId(_lastTappedProductId);
				    string description = ShopManager.instance.GetAlertDescriptionForProductId(_lastTappedProductId);
				    alertWindow.ShowAlertYesNo(header, description, BuyItem, CancelBuy);    
			    }
		    }
		    else {
		        // When the player lacks the currency, the prompt text depends on the product's
		        // currency, and Yes scrolls the list to the top.
		        string header = string.Empty;
		        string description = string.Empty;
		        if (product.Currency == SPConstants.Currency.Gem) {
		            header = LocalizationManager.instance.GetLocalizedValue("kNotEnoughGem");
		            description = LocalizationManager.instance.GetLocalizedValue("kBuyGemsDescription");
		        }
		        else if (product.Currency == SPConstants.Currency.Coin){
		            header = LocalizationManager.instance.GetLocalizedValue("kNotEnoughCoin");
		            description = LocalizationManager.instance.GetLocalizedValue("kBuyCoinsDescription");
		        }
		        
		        alertWindow.ShowAlertYesNo(header, description, MoveToTop, CancelMoveToTop);
		    }
		}
		else if (obj is VIPProduct)
		{
		    VIPProduct product = (VIPProduct) obj;

		    if (hasEnoughMoney)
		    {
			    if (ShopManager.instance.IsProductIAP(productId))
			    {
				    // Recorded because both purchase handlers look up the VIP product by this id
				    // to fetch its icon.
				    _lastTappedProductId = productId;
				    activityIndicator.SetActive(true);
				    ShopManager.instance.BuyItemWithId(productId);
			    }
			    else
			    {
				    _lastTappedProductId = productId;
				    string header = ShopManager.instance.GetAlertHeaderForProductId(_lastTappedProductId);
				    string description = ShopManager.instance.GetAlertDescriptionForProductId(_lastTappedProductId);
				    alertWindow.ShowAlertYesNo(header, description, BuyItem, CancelBuy);    
			    }
		    }
		    else
		    {
		        string header = string.Empty;
		        string description = string.Empty;
		        if (product.Currency == SPConstants.Currency.Gem) {
		            header = LocalizationManager.instance.GetLocalizedValue("kNotEnoughGem");
		            description = LocalizationManager.instance.GetLocalizedValue("kBuyGemsDescription");
		        }
		        else if (product.Currency == SPConstants.Currency.Coin){
		            header = LocalizationManager.instance.GetLocalizedValue("kNotEnoughCoin");
		            description = LocalizationManager.instance.GetLocalizedValue("kBuyCoinsDescription");
		        }
		        // For VIP products, Yes also switches to the products tab before scrolling.
		        alertWindow.ShowAlertYesNo(header, description, MoveToTopAfterChangeTab, CancelMoveToTop);
		    }
		}		
		else if (obj is ItemProduct) {
		    ItemProduct product = (ItemProduct) obj;
		    if (hasEnoughMoney) {
		        // Item checks run in order: the level limit, then VIP-only against a non-VIP
		        // profile (Yes opens the VIP tab), then the normal confirm dialog. Both alerts
		        // here use fixed text built in code.
		        if (product.LevelLimit > ProfileViewModel.instance.myProfile.Level) {
		            alertWindow.ShowAlertOk("YETERSİZ SEVİYE", "Bu ürünü alabilmek için "+product.LevelLimit+" seviye olman gerekiyor.", null);
		        }

		        else if (product.IsVip && !ProfileViewModel.instance.myProfile.isVip) {
                alertWindow.ShowAlertYesNo("SADECE VIP", "Bu ürünü sadece VIP üyeler satın alabilir, sende VIP üye olup tüm ayrıcalıklardan yararlanmak ister misin?", MoveToVIPTop, CancelMoveToTop);
            }

            else {
                _lastTappedProductId = productId;
                string header = ShopManager.instance.GetAlertHeaderForProductId(_lastTappedProductId);
                string description = ShopManager.instance.GetAlertDescriptionForProductId(_lastTappedProductId);
                alertWindow.ShowAlertYesNo(header, description, BuyItem, CancelBuy);
            }

        }
        else {
            // An item the player cannot afford gets the not-enough-gem text; Yes switches to the
            // products tab.
            alertWindow.ShowAlertYesNo(LocalizationManager.instance.GetLocalizedValue("kNotEnoughGem"), LocalizationManager.instance.GetLocalizedValue("kBuyGemsDescription"), MoveToTopAfterChangeTab, CancelMoveToTop);
        }
		}
		else if (obj is Campaign)
		{
			
		}
	}

	/// <summary>
	/// Yes answer of the confirm dialog: buys the remembered product with the spinner on.
	/// </summary>
	void BuyItem()
    {
        activityIndicator.SetActive(true);
        ShopManager.instance.BuyItemWithId(_lastTappedProductId);
    }

    void CancelBuy()
    {
        _lastTappedProductId = null;
    }

	/// <summary>
	/// Repeats the VIP-banner logic from Start and refreshes both balance labels, so the header
	/// follows any profile change.
	/// </summary>
	void ProfileChanged(Notification notification)
	{
		if (ProfileViewModel.instance.myProfile.isVip)
		{
			girlImage.gameObject.SetActive(false);
			girlVIPImage.gameObject.SetActive(true);
			VIPTimerPanel.gameObject.SetActive(true);
			var milliseconds = ProfileViewModel.instance.profileExtra.VIPEndsAt + SettingsManager.instance.timestampDelta;
			DateTime time = new DateTime(1970, 1, 1).AddSeconds(milliseconds); 
			VIPEndsAt.text = time.ToString("dd MMMM yyyy", CultureInfo.CurrentCulture);
		}
		else
		{
			girlImage.gameObject.SetActive(true);
			girlVIPImage.gameObject.SetActive(false);
			VIPTimerPanel.gameObject.SetActive(false);
		}
		coinText.text = ProfileViewModel.instance.myProfile.Coin.FormatTR();
		gemText.text = ProfileViewModel.instance.myProfile.Gem.FormatTR();
	}

	void MoveToTop()
	{
		// A normalized position of 1 is the top of a vertical ScrollRect.
		scrollRect.verticalNormalizedPosition = 1;
	}

	void MoveToTopAfterChangeTab()
	{
		productsToggle.isOn = true;
		MoveToTop();
	}
	
	void MoveToVIPTop()
	{
		vipToggle.isOn = true;
		MoveToTop();
	}

	void CancelMoveToTop()
	{
		
	}

	/// <summary>
	/// Handles a completed virtual-currency purchase. For VIP, the icon URL is the prefix plus the
	/// id plus ".png". The id is captured in a local, so the download callback still has it after
	/// _lastTappedProductId is cleared below.
	/// </summary>
	void StorePurchaseComplete(Notification not)
	{
        CloseIndicator(null);
		var data = (MPurchaseData) not.Data;
		if (data.Type == SPConstants.SectionType.Pot)
		{
			
		}
		else if (data.Type == SPConstants.SectionType.Vip)
		{
			VIPProduct product = ShopManager.instance.findProductWithId(_lastTappedProductId) as VIPProduct;
			string url = ShopManager.instance.GetURLPrefixForVIPIcons();
			url = url + product.Id + ".png";
			var tappedProduct = (string) _lastTappedProductId.Clone();
			HTTPAPI.instance.LoadImage(url, s =>
			{
				ShowVIPEnabledAnimation(s, tappedProduct);
			}, s =>
			{
				LogManager.Msg("Download VIP Icon Error: " + s);
			});
		}
		else if (data.Type == SPConstants.SectionType.Item)
		{
			
		}

		_lastTappedProductId = null;
	}
	
	/// <summary>
	/// Same VIP icon flow for in-app purchases. Here the id is cleared only for non-VIP types; for
	/// VIP, ShowVIPEnabledAnimation clears it after the download.
	/// </summary>
	void HandleIAPurchase(Notification n)
	{
		CloseIndicator(null);
		MPurchaseData data = (MPurchaseData) n.Data;
		if (data.Type == SPConstants.SectionType.Vip)
		{
			VIPProduct product = ShopManager.instance.findProductWithId(_lastTappedProductId) as VIPProduct;
			string url = ShopManager.instance.GetURLPrefixForVIPIcons();
			url = url + product.Id + ".png";
			var tappedProduct = (string) _lastTappedProductId.Clone();
			HTTPAPI.instance.LoadImage(url, s =>
			{
				ShowVIPEnabledAnimation(s, tappedProduct);
			}, s =>
			{
				LogManager.Msg("Download VIP Icon Error: " + s);
			});
		}
		else
		{
			_lastTappedProductId = null;
		}
	}

	/// <summary>
	/// The early return covers the shop being destroyed while the image loaded. The panel shows the
	/// first coin bonus, or 0 if there is none; for example, bonuses [Gem 5, Coin 1000, Coin 200]
	/// show 1000.
	/// </summary>
	void ShowVIPEnabledAnimation(Sprite sprite, string productId)
	{
		if (this == null || gameObject == null) {
			return;
		}
		var product = ShopManager.instance.findProductWithId(productId) as VIPProduct;
		long amount = 0;
		for (int i = 0; i < product.Bonuses.Count; i++)
		{
			VIPBonus bonus = product.Bonuses[i];
			if (bonus.BonusRewardType == SPConstants.PotRewardType.Coin)
			{
				amount = bonus.Amount;
				break;
			}
		}
		var vipEnabledPanel = Instantiate(Resources.Load<VIPEnabledPanel>("VIPEnabledPanel"), transform, false);
		vipEnabledPanel.SetData(amount, product.Title, sprite);
		_lastTappedProductId = null;
	}

	/// <summary>
	/// Adds a black overlay, moves the popup to the front of its siblings, and tweens it to the
	/// screen centre in 0.5 s.
	/// </summary>
	public void ShowVIPFeatures()
	{
		ShowBlackOverlay(null);
		vipFeaturesPopup.SetActive(true);
		vipFeaturesPopup.transform.SetAsLastSibling();
		LeanTween.move(vipFeaturesPopup, new Vector3(Screen.width / 2, Screen.height / 2), 0.5f).setEaseOutBack();
	}
    
	/// <summary>
	/// Removes every overlay and moves the popup to the bottom-centre in 0.3 s before hiding it.
	/// The guard covers destruction during the tween.
	/// </summary>
	public void HideVIPFeatures()
	{
		RemoveBlackOverlay(null);
		LeanTween.move(vipFeaturesPopup, new Vector3(Screen.width / 2, Screen.height), 0.3f).setEaseInBack().setOnComplete(() => {
			if (this == null || gameObject == null || vipFeaturesPopup == null) {
				return;
			}
			vipFeaturesPopup.SetActive(false);
		});
	}

	#endregion

	#endregion
}
