/*
 * Runs the main menu scene. Start subscribes to notifications, wires the popup callbacks and sends
 * quick-play or room choices to WSAPI; when a table arrives, QuickPlayRecieved moves to the game
 * scene. Each frame, Update shows a quit prompt on Escape and refreshes a campaign countdown
 * button from ShopManager, removing a campaign once its time runs out. Black overlays are added as
 * faded-in children and cleared all together when a RemoveBlackBackground notification arrives.
 * The Facebook register, login and logout flows are reached through settings panel callbacks, a
 * friend center notification and an alert confirmation.
 */
using System;
using System.Collections.Generic;
using BaseClasses;
using Managers;
using UnityEngine;
using UnityEngine.EventSystems;
using APIs;
using CoreManagers;
using UnityEngine.UI;

public class MenuSceneController : BaseSceneController
{
    public GameTypePopUp gameTypePopUp;
    public RoomSelectionPopUp roomSelectionPopUp;
    public PrivateChatPanel chatPanel;
    public GameObject chatIndicator;
    public AlertWindow alertWindow;
    public Button campaignButton;
    public Text campaignSaleText;
    public Text campaignRemeaningTime;

    /// <summary>
    /// Unix epoch, used to turn DateTime.Now into whole seconds so it can be compared with a
    /// campaign's EndsAt.
    /// </summary>
    private DateTime EPOCH_DATE = new DateTime(1970, 1, 1);
    /// <summary>
    /// Cached campaign list. While it is null, Update fetches it again each frame, and Update
    /// resets it to null when the list is empty.
    /// </summary>
    private List<Campaign> Campaigns;
    public SpecialOfferPanel offerPanel;
    /// <summary>
    /// Reassigned every frame in Update from ShopManager.GetHighestCampaign, so it always reflects
    /// the shop's current choice.
    /// </summary>
    private Campaign highestCampaign;
    private int callId;

    /// <summary>
    /// The indicator's raycasts are turned off so it does not take clicks meant for the controls
    /// under it. The campaign button starts visible only if the shop already has a campaign list;
    /// otherwise HandleShopData can turn it on later.
    /// </summary>
    void Awake()
    {
        base.Awake();

        chatIndicator.SetActive(false);
        chatIndicator.GetComponent<Image>().raycastTarget = false;
        campaignButton.gameObject.SetActive(ShopManager.instance.GetCampaigns() != null);
    }

    void Update()
    {
        base.Update();
        // alertWindow is assigned in Start, and AmIOnTop keeps Escape from opening the quit prompt
        // while another view covers this scene.
        if (Input.GetKeyDown(KeyCode.Escape) && AmIOnTop() && alertWindow != null)
        {
            string mHeader = LocalizationManager.instance.GetLocalizedValue("kQuitGameHeader");
            string mDesc = LocalizationManager.instance.GetLocalizedValue("kQuitGameDesc");
            alertWindow.ShowAlertYesNo(mHeader, mDesc, () => Application.Quit(), null);
        }

        // The countdown is only worked out while the button is active, so once it is hidden
        // nothing here runs until HandleShopData turns it on again.
        if (campaignButton.gameObject.activeInHierarchy)
        {
            if (Campaigns == null)
            {
                Campaigns = ShopManager.instance.GetCampaigns();
            }

            if (Campaigns != null && Campaigns.Count > 0)
            {
                highestCampaign = ShopManager.instance.GetHighestCampaign();
                // With no highest campaign, the labels keep their last text for this frame.
                if (highestCampaign == null) return;

                campaignSaleText.text = "%" + highestCampaign.Discount;

                long endAt = highestCampaign.EndsAt;
                // Seconds left equal EndsAt minus the current whole seconds since the epoch, plus
                // the settings timestampDelta. For example, EndsAt 1000, now 900 and delta 0 give
                // 100 seconds.
                double remeaningTime = endAt - Math.Floor((System.DateTime.Now - EPOCH_DATE).TotalSeconds) + BaseClasses.Singleton<SettingsManager>.instance.timestampDelta;

                if (remeaningTime > 0)
                {
                    // The largest whole unit wins. 90061 seconds gives 1 day ("1 GÜN"), 7200 gives
                    // 2 hours ("2 SAAT"), and 125 gives "02:05" as minutes and seconds.
                    int days = (int)(remeaningTime / (double)86400);

                    if (days > 0)
                    {
                        campaignRemeaningTime.text = days + " GÜN";
                    }
                    else
                    {
                        int hour = (int)(remeaningTime / (double)3600);
                        if (hour > 0)
                        {
                            campaignRemeaningTime.text = hour + " SAAT";
                        }
                        else
                        {
                            double minutes = Math.Floor((remeaningTime % 3600f) / 60f);
                            double seconds = Math.Floor(remeaningTime % 3600 % 60);

                            campaignRemeaningTime.text = minutes.ToString("00") + ":" + seconds.ToString("00");
                        }
                    }
                }
                else
                {
                    // Once time has run out (zero or less), the campaign is removed from the shop
                    // and an open offer panel is redrawn, so the next frame can pick another
                    // campaign or hide the button.
                    ShopManager.instance.RemoveCampaign(highestCampaign.CampaignId);
                    if (offerPanel != null)
                    {
                        offerPanel.RedrawCampaigns();
                    }
                }
            }
            else
            {
                // An empty or missing list hides the button and clears the cache.
                campaignButton.gameObject.SetActive(false);
                Campaigns = null;
            }
        }
    }

    void Start()
    {
        base.Start();
        SubscribeToNotificationWithSelector(SPConstants.NotificationType.QuickPlayRecieved, QuickPlayRecieved);
        SubscribeToNotificationWithSelector(SPConstants.NotificationType.ShowNewMessageIndicator, ShowNewMessageIndicator);
        SubscribeToNotificationWithSelector(SPConstants.NotificationType.HideNewMessageIndicator, HideNewMessageIndicator);
        SubscribeToNotificationWithSelector(SPConstants.NotificationType.IAPurchase, HandleIAPForCampaign);
        SubscribeToNotificationWithSelector(SPConstants.NotificationType.StorePurchase, HandleIAPForCampaign);
        SubscribeToNotificationWithSelector(SPConstants.NotificationType.SevenDaysBonusRecieved, SevenDaysBonusRecieved);
        SubscribeToNotificationWithSelector(SPConstants.NotificationType.FriendCenterClosed, CheckFBRedirect);

        // ShopDataReady is only needed when shop data has not loaded yet; otherwise Awake has
        // already decided whether the button shows.
        if (!ShopManager.instance.isDataLoaded)
        {
            SubscribeToNotificationWithSelector(SPConstants.NotificationType.ShopDataReady, HandleShopData);
        }

        // The two popups report the player's choice back through these handlers instead of calling
        // WSAPI themselves.
        gameTypePopUp.SelectinHandler = SelectionHandler;
        roomSelectionPopUp.RoomSelectionHandler = RoomSelectionHander;

        FriendManager.instance.WakeUp();

        // The level-up panel is shown once, and the flag is cleared so coming back to the menu
        // does not show it again.
        if (ProfileViewModel.instance.showLevelUp)
        {
            GameObject.Instantiate(Resources.Load<LevelUpPanel>("LevelUpPanel"), this.transform);
            ProfileViewModel.instance.showLevelUp = false;
        }

        InfoMessageManager.instance.DisplayWelcomeMessage();

        alertWindow = AlertWindow.Instance();
        WSAPI.instance.Get7DayState();

        SubscribeToNotificationWithSelector(SPConstants.NotificationType.ShowBlackBackground, ShowBlackOverlay);
        SubscribeToNotificationWithSelector(SPConstants.NotificationType.RemoveBlackBackground, RemoveBlackOverlay);
        SubscribeToNotificationWithSelector(SPConstants.NotificationType.QuickPlayRecievedError, QuickPlayRecievedError);

        SceneManager.instance.AddToOpenViews(this.gameObject.name);
        // The delayed call can fire after the scene has been left. The check inside relies on
        // Unity's overloaded null to detect a destroyed controller before ShowSpecialOffer touches
        // it.
        LeanTween.delayedCall(4f, () =>
            {
                if (ShopManager.instance.ShouldShowCampaign())
                {
                    // Fix bug for the scene exit gracefully.
                    if (this == null || gameObject == null) return;
                    ShowSpecialOffer();
                }
            
            });
    }

    /// <summary>
    /// The preference key is written and saved before the popup appears, so the rules are offered
    /// only on the first time through even if the popup is never finished. The ShowBlackBackground
    /// post reaches this controller's ShowBlackOverlay, and the popup follows 0.35 seconds later
    /// under the object tagged "Scene".
    /// </summary>
    private void TryToShowCommunityRulesPopup()
    {
        if (!PlayerPrefs.HasKey(CommunityRulesPopup.PREF_KEY))
        {
            PlayerPrefs.SetInt(CommunityRulesPopup.PREF_KEY, 1);
            PlayerPrefs.Save();
            NotificationCenter.instance.PostNotification(this, SPConstants.NotificationType.ShowBlackBackground);

            LeanTween.delayedCall(0.35f, () =>
            {
                if (this == null || gameObject == null) return;
                Instantiate(Resources.Load<CommunityRulesPopup>("CommunityRulesPopup"), GameObject.FindGameObjectWithTag("Scene").transform, false);
            });
        }
    }

    /// <summary>
    /// The notification argument is unused, which is why other methods call this directly with
    /// null. Each call stacks a new overlay child that fades from transparent to opaque in 0.25
    /// seconds.
    /// </summary>
    private void ShowBlackOverlay(Managers.Notification n)
    {
        GameObject blackbgPrefab = Resources.Load<GameObject>("PFBlackBackground");
        GameObject bgGO = Instantiate<GameObject>(blackbgPrefab, this.transform);
        bgGO.GetComponent<PFBlackBackground>().CG.alpha = 0f;
        LeanTween.alphaCanvas(bgGO.GetComponent<PFBlackBackground>().CG, 1f, 0.25f);
    }

    /// <summary>
    /// Every overlay child fades out and is destroyed, so a single notification clears all stacked
    /// overlays. The foreach variable is fresh on each pass, so each closure destroys its own
    /// child.
    /// </summary>
    private void RemoveBlackOverlay(Managers.Notification n)
    {
        foreach (Transform child in transform)
        {
            if (child.gameObject.GetComponent<PFBlackBackground>() != null)
            {
                LeanTween.alphaCanvas(child.gameObject.GetComponent<PFBlackBackground>().CG, 0f, 0.25f).setOnComplete(() =>
                {
                    Destroy(child.gameObject);
                });
            }
        }
    }

    void SevenDaysBonusRecieved(Managers.Notification notification)
    {
        SevenDayData data = (SevenDayData)notification.Data;
        // Each reward gets its position in the list as IndexNo before the data is stored on the
        // profile.
        for (int i = 0; i < data.states_data.state_rewards.Count; i++)
        {
            data.states_data.state_rewards[i].IndexNo = i;
        }
        ProfileViewModel.instance.myProfile.SevenDayData = data;

        // When a reward can be claimed, the popup is shown over an overlay and given the rules
        // callback, so the rules popup can follow it. Otherwise the rules popup is tried straight
        // away.
        if (data.can_claim)
        {
            ShowBlackOverlay(null);
            SevenDayManager.instance.Popup = Instantiate(Resources.Load<SevenDayPopup>("SevenDayPopup"), this.transform);
            SevenDayManager.instance.Popup.Show(data);
            SevenDayManager.instance.Popup.TryToShowCommunityRulesPopup = TryToShowCommunityRulesPopup;
        }
        else
        {
            TryToShowCommunityRulesPopup();
        }

        // The leaderboard reward panel is shown whenever the profile holds a reward, whichever
        // seven-day branch ran.
        if (ProfileViewModel.instance.myProfile.LeaderboardReward != null)
            GameObject.Instantiate(Resources.Load<LeaderboardRewardPrefab>("LeaderboardRewardPrefab"), this.transform);
    }

    void ShowNewMessageIndicator(Managers.Notification n)
    {
        SoundManager.instance.PlayNewMessageSound();
        chatIndicator.SetActive(true);
    }

    void HideNewMessageIndicator(Managers.Notification n)
    {
        chatIndicator.SetActive(false);
    }

    /// <summary>
    /// For quick play, a request goes out at once with the game type turned back into its id. For
    /// room selection, the room list is opened for that game type instead.
    /// </summary>
    private void SelectionHandler(SPConstants.GameType gameType, GameTypePopUp.GameTypeCalledFor calledFor)
    {
        if (calledFor == GameTypePopUp.GameTypeCalledFor.QuickPlay)
        {
            this.showOverlay();
            string gameTypeId = SharedTransformers.ReverseTransformGameType(gameType);
            WSAPI.instance.QuickPlay(gameTypeId);
        }
        else
        {
            ShowRoomSelection(gameType);
        }
    }

    private void RoomSelectionHander(SPConstants.GameType gameType, int roomId)
    {
        this.showOverlay();
        string gameTypeId = SharedTransformers.ReverseTransformGameType(gameType);
        WSAPI.instance.QuickPlay(gameTypeId, roomId);
    }

    private void QuickPlayRecievedError(Managers.Notification notification)
    {
        // Clears every black overlay, then also hides the overlay that SelectionHandler or
        // RoomSelectionHander turned on.
        NotificationCenter.instance.PostNotification(this, SPConstants.NotificationType.RemoveBlackBackground);
        this.hideOverylay();
    }

    /// <summary>
    /// QuickPlay and SelectRoom open the same popup. The calledFor value they pass decides which
    /// branch SelectionHandler takes.
    /// </summary>
    public void QuickPlay()
    {
        ShowBlackOverlay(null);
        gameTypePopUp.Show(GameTypePopUp.GameTypeCalledFor.QuickPlay);
    }

    public void ShowRoomSelection(SPConstants.GameType gameType)
    {
        ShowBlackOverlay(null);
        roomSelectionPopUp.Show(gameType);
    }

    public void SelectRoom()
    {
        ShowBlackOverlay(null);
        this.gameTypePopUp.Show(GameTypePopUp.GameTypeCalledFor.RoomSelection);
    }

    public void ShowShop()
    {
        Shop prefab = Resources.Load<Shop>("Shop");
        GameObject.Instantiate(prefab, this.transform);
    }

    public void ShowCommunity()
    {
        Community prefab = Resources.Load<Community>("Community");
        GameObject.Instantiate(prefab, this.transform);
    }

    public void ShowLeaderboard()
    {
        Leaderboard prefab = Resources.Load<Leaderboard>("Leaderboard");
        GameObject.Instantiate(prefab, this.transform);
    }

    public void ShowFriendsCenter()
    {
        Friends prefab = Resources.Load<Friends>("Friends");
        GameObject.Instantiate(prefab, this.transform);
    }

    public void ShowChat()
    {
        chatPanel.Show();
        chatPanel.SetupForMainScene();
    }

    public void ShowSettings()
    {
        SettingsPanel prefab = Resources.Load<SettingsPanel>("SettingsPanel");
        SettingsPanel settingsPanel = GameObject.Instantiate(prefab, this.transform);
        settingsPanel.FBClicked = GuestRegisterWithFacebook;
        settingsPanel.LogoutClicked = Logout;
    }

    /// <summary>
    /// Only one offer panel exists at a time. The field also lets Update redraw it, and because
    /// Unity treats a destroyed panel as null, it can be opened again after closing.
    /// </summary>
    public void ShowSpecialOffer()
    {
        if (offerPanel == null)
        {
            ShowBlackOverlay(null);
            offerPanel = Instantiate(Resources.Load<SpecialOfferPanel>("SpecialOfferPanel"), transform, false);
        }
    }

    /// <summary>
    /// The table data is handed to the game scene through parameters keyed by GameSceneController's
    /// type, with goLastSeat false and an empty card list, before the scene changes.
    /// </summary>
    void QuickPlayRecieved(Managers.Notification notification)
    {
        this.hideOverylay();

        MTable tableData = (MTable)notification.Data;
        SceneManager.instance.SetParam(typeof(GameSceneController), "tableData", tableData);
        SceneManager.instance.SetParam(typeof(GameSceneController), "goLastSeat", false);
        SceneManager.instance.SetParam(typeof(GameSceneController), "availableCards", new List<MCard>());
        SceneManager.instance.GotoGameScene();
    }

    private void HandleIAPForCampaign(Managers.Notification n)
    {
        MPurchaseData data = (MPurchaseData)n.Data;

        // Only campaign purchases are handled, and a campaign with no contents shows nothing.
        if (data.Type == SPConstants.SectionType.Campaign)
        {
            Campaign campaign = data.Campaign;

            if (campaign.Contents != null && campaign.Contents.Count > 0)
            {
                CampaignProduct product;
                bool VIPExist = false;

                // At the first VIP reward, the VIP panel is shown and the purchase reward waits
                // until that panel closes; the break keeps it to one panel. Without any VIP
                // reward, the purchase reward shows at once.
                for (int i=0; i < campaign.Contents.Count; i++)
                {
                    product = campaign.Contents[i];

                    if (product.CampaignRewardType == SPConstants.PotRewardType.VIP)
                    {
                        VIPExist = true;

                        VIPEnabledPanel prefab = Resources.Load<VIPEnabledPanel>("VIPEnabledPanel");
                        // The panel is parented to the first Canvas found rather than to this
                        // controller.
                        VIPEnabledPanel prefabObj = GameObject.Instantiate(prefab, GameObject.FindObjectOfType<Canvas>().transform, false);
                        prefabObj.SetData(0, LocalizationManager.instance.GetLocalizedValue("kCongratsToBeVIP"), AssetBundleManager.instance.GetSprite("1mon"));
                        prefabObj.SetCloseAction(() => ShowPurchaseReward(data));
                        break;
                    }
                }

                if (!VIPExist)
                {
                   ShowPurchaseReward(data);
                }
            }
        }
    }

    private void HandleShopData(Managers.Notification n)
    {
        if (ShopManager.instance.GetCampaigns() != null)
        {
            campaignButton.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// The notification data is a bool. True starts the guest-to-Facebook flow.
    /// </summary>
    void CheckFBRedirect(Managers.Notification n)
    {
        bool state = (bool)n.Data;

        if (state)
        {
            GuestRegisterWithFacebook();
        }
    }

    /// <summary>
    /// The overlay stays up until a callback runs. UserAlreadyExit handles the credential case, and
    /// the second callback only hides the overlay.
    /// </summary>
    void GuestRegisterWithFacebook()
    {
        showOverlay();
        RegisterLoginManager.instance.CanGuestTransformToFacebook(UserAlreadyExit, () =>
        {
            hideOverylay();
        });
    }

    /// <summary>
    /// The credentials are stored before the disconnect so the login process that follows uses
    /// them. The manual flag is set first, before the socket is dropped.
    /// </summary>
    void LoginWithFacebook(string cr1, string cr2)
    {
        UserManager.instance.Credentials = new Credentials
        {
            LoginType = SPConstants.LoginType.Facebook,
            Credential1 = cr1,
            Credential2 = cr2
        };

        WSAPI.instance.isDisconnectManual = true;
        WSAPI.instance.DisconnectFromSocket();
        RegisterLoginManager.instance.StartLoginProcess();
    }

    /// <summary>
    /// PlayerPrefs.DeleteAll also removes the community rules key, so the rules popup shows again
    /// after the next login. The LoggedOut post comes after the scene change has been requested.
    /// </summary>
    void Logout()
    {
        FacebookManager.instance.LogoutFacebook();
        PlayerPrefs.DeleteAll();
        WSAPI.instance.DisconnectFromSocket();
        UserManager.instance.Credentials = null;
        SceneManager.instance.GotoRegisterScene();
        NotificationCenter.instance.PostNotification(this, SPConstants.NotificationType.LoggedOut);
    }

    /// <summary>
    /// Only when both credentials are present does the player get a confirmation. Either button
    /// hides the overlay, and OK logs in with those credentials; otherwise the overlay is just
    /// hidden.
    /// </summary>
    private void UserAlreadyExit(string cr1, string cr2)
    {
        if (cr1 != null && cr2 != null)
        {
            // Bu hesap aktif! Alert
            alertWindow.ShowAlertOkCancel(LocalizationManager.instance.GetLocalizedValue("kLoginWithFacebookHeader"),
                LocalizationManager.instance.GetLocalizedValue("kLoginWithFacebookDescription"), () =>
                {
                    hideOverylay();
                    LoginWithFacebook(cr1, cr2);

                }, () =>
                {
                    hideOverylay();
                });
        }
        else
        {
            hideOverylay();
        }
    }
}
