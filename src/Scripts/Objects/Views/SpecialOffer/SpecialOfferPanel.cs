/*
 * Slides an offer panel into view and fills it with up to three shop campaigns, ordered by
 * descending discount. If the shop manager is not ready, it checks once a second for loaded data,
 * and the pending delayed call is cancelled on destroy. Tapping an item either starts a purchase,
 * with a spinner shown until a purchase notification or failure callback, or offers to open the
 * shop. A campaign purchase notification closes the panel and removes that campaign from the shop
 * manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BaseClasses;
using Managers;
using UnityEngine;
using UnityEngine.UI;

public class SpecialOfferPanel : BaseMonoBehaviour
{
    public Text OfferHeaderText;
    public CanvasGroup BgCG;

    public GameObject Content;
    [SerializeField]
    List<Campaign> _campaigns;
	public GameObject activityIndicator;

    public GameObject campaignItemPrefab;
    public GameObject campaignsContent;
	AlertWindow alertWindow;
    int id;

    DateTime EPOCH_DATE = new System.DateTime(1970, 1, 1);

    private void Awake()
    {
        base.Awake();
        // Starts the content centred horizontally and two screen heights up, out of view, so Start
        // can slide it down; for example, a width of 1080 shifted right by one gives 540.
        Content.transform.position = new Vector3(Screen.width >> 1, Screen.height * 2, 0f);
    }

    private void Start()
    {
        base.Start();
        SubscribeToNotificationWithSelector(SPConstants.NotificationType.IAPurchase, Purchased);
        SubscribeToNotificationWithSelector(SPConstants.NotificationType.StorePurchase, Purchased);

        if (ShopManager.instance.isReady)
            SetupLayout();
        else
            TrySetupLayout();

		LeanTween.moveY(Content, (Screen.height >> 1), 0.5f).setEaseOutBack();

		alertWindow = AlertWindow.Instance();
	}

    void TrySetupLayout()
    {
        if (!ShopManager.instance.isDataLoaded)
        {
            // Each retry schedules the next one, so only the latest tween id is kept for OnDestroy
            // to cancel.
            id = LeanTween.delayedCall(1f, TrySetupLayout).id;
        }
        else
        {
            SetupLayout();
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        LeanTween.cancel(id);
    }

    public void SetupLayout()
    {
        _campaigns = ShopManager.instance.GetCampaigns();
        // The null-conditional keeps the list null when the manager returns none; discounts 10, 50
        // and 30 become 50, 30 and 10.
        _campaigns = _campaigns?.OrderByDescending(c => c.Discount).ToList();


        if (_campaigns != null)
        {
            // Caps the shown items at three: five campaigns show three, two show two.
            var count = _campaigns.Count > 3 ? 3 : _campaigns.Count;
            for (int i = 0; i < count; i++)
            {
                GameObject item = Instantiate(campaignItemPrefab, campaignsContent.transform, false);
                item.GetComponent<CampaignItem>().SetData(_campaigns[i], DidTapToBuy);
            }

        }
    }


    public void RedrawCampaigns()
    {
        foreach (Transform child in campaignsContent.transform)
        {
            // Destroy is deferred to the end of the frame, so removing children while iterating
            // the transform does not skip any.
            Destroy(child.gameObject);
        }
        // This list is used in the manager's order, without the discount sort that SetupLayout
        // applies.
        _campaigns = ShopManager.instance.GetCampaigns();
        if (_campaigns != null && _campaigns.Count > 0)
        {
            var count = _campaigns.Count > 3 ? 3 : _campaigns.Count;
            for (int i = 0; i < count; i++)
            {
                GameObject item = Instantiate(campaignItemPrefab, campaignsContent.transform, false);
                item.GetComponent<CampaignItem>().SetData(_campaigns[i], DidTapToBuy);
            }
        }
        else
        {
            Close();
        }
    }

    public void DidTapToBuy(Campaign campaign, bool canBuy)
    {
        if (canBuy)
        {
            // The failure callback is set on the shared manager before buying, so a failed or
            // cancelled purchase hides this panel's spinner.
            ShopManager.instance.Failed = PurchaseFailedOrCancelled;
            ShopManager.instance.BuyCampaign(campaign.ProductId);
            activityIndicator.SetActive(true);
        }
        else
        {
			string header = String.Empty;
			string content = String.Empty;

			// For a currency other than gem or coin, the alert shows empty header and content.
			if (campaign.Currency == SPConstants.Currency.Gem)
            {
                header = LocalizationManager.instance.GetLocalizedValue("kNotEnoughGem");
                content = LocalizationManager.instance.GetLocalizedValue("kBuyGemsDescription");
			}else if (campaign.Currency == SPConstants.Currency.Coin)
            {
                header = LocalizationManager.instance.GetLocalizedValue("kNotEnoughCoin");
                content = LocalizationManager.instance.GetLocalizedValue("kBuyCoinsDescription");
            }

            alertWindow.ShowAlertYesNo(header, content, GotoShop);
        }
    }

    public void PurchaseFailedOrCancelled()
    {
        activityIndicator.SetActive(false);
    }

    public void GotoShop()
    {
        Instantiate(Resources.Load<Shop>("Shop"), GameObject.Find("Canvas").transform, false);
    }

    public void Close()
    {
        activityIndicator.SetActive(false);
		// The content slides off above the screen; the completion check guards against the panel
		// already having been destroyed during the tween.
		NotificationCenter.instance.PostNotification(this, SPConstants.NotificationType.RemoveBlackBackground);
		LeanTween.moveY(Content, Screen.height * 2f, 0.3f).setEaseInBack().setOnComplete(() => { if (this == null || gameObject == null) return; Destroy(gameObject); });
    }

    public void Purchased(Notification not)
    {
        activityIndicator.SetActive(false);
        // Both the in-app and store purchase notifications arrive here, and every purchase hides
        // the spinner.
        MPurchaseData data = (MPurchaseData)not.Data;

        // Only campaign purchases close the panel and drop that campaign from the manager.
        if (data.Type == SPConstants.SectionType.Campaign)
        {
            Close();
            Campaign campaign = data.Campaign;
            ShopManager.instance.RemoveCampaign(campaign.CampaignId);
        }
    }
}
