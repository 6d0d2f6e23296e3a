/*
 * Drives a player profile popup that slides in from the right, shows placeholders until one
 * profile arrives from the HTTP API, then fills in stats, coins, level, flag, avatar and action
 * buttons. Start subscribes to notifications for table joins, friend changes and reports, and
 * registers the view with the scene manager; Hide unregisters it and destroys the object after the
 * slide-out. The profile shown is held in _data, which stays null until the first SetData call.
 * Button handlers send websocket requests, and the results come back through the subscribed
 * notification handlers rather than as return values.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using APIs;
using BaseClasses;
using CoreManagers;
using Managers;
using Newtonsoft.Json;

namespace Popups
{
	public class Profile : BaseMonoBehaviour
	{

		public AvatarLoader avatar;

		public Text name;

		public Image countryFlag;

		public Text coin;

		public List<Image> lastGamesIndicatorList;

		public Tabbar tabbar;
		public GameObject staticticsContent;
		public Text levelText;

		public Text lastOnlineText;

		public GameObject activityIndicator;
		public GameObject GoToTableButton;
		public GameObject AddFriendButton;
		public GameObject SendMessageButton;
		public GameObject EditButton;
		public GameObject reportButton;
		public Image AddFriendImage;
		public Text AddFriendText;

		public GameObject gemPanel;
		public Text gemText;

		public Image cardThemeImage;

		public Image statusIcon;

		public PrivateChatPanel chatPanel;

		public Image vipRibbon;
		public Image profileBg;
		public Image vipBadge;
		public GameObject reportMenu;
		public Dropdown reasonOptions;
		public GameObject reportPopup;

		public Image gotoTableButtonBg;
		public Text gotoTableText;

        public Text GTotalGamesText;
        public Text GTotalWonText;
        public Text GBidSuccessRateText;
        public Text GWinRateText;
        public Text GNilSuccessRateText;
        public Text GBlindNilSuccessRateText;
        public Text GCizRateText;

        public Text STTotalGamesText;
        public Text STTotalWonText;
        public Text STBidSuccessRateText;
        public Text STWinRateText;
        public Text STNilSuccessRateText;
        public Text STBlindNilSuccessRateText;

        public Text ATotalGamesText;
        public Text ATotalWonText;
        public Text ABidSuccessRateText;
        public Text AWinRateText;
        public Text ACizRateText;
        public Text ACizCountText;

		public Sprite winSprite;
		public Sprite loseSprite;
		
		public Sprite addFriendSprite;
		public Sprite removeFriendSprite;

		public Sprite offlineSprite;
		public Sprite onlineSprite;

		public Sprite defaultWinLoseSprite;

		public Sprite disabledButtonBg;
		
		/// <summary>
		/// Null until SetData accepts the first profile; every handler that reads Id or GameState
		/// relies on it being set by then.
		/// </summary>
		private MProfile _data;
		/// <summary>
		/// Cached in Start from reportMenu and read each frame by Update for the outside-click
		/// test.
		/// </summary>
		private RectTransform _rtMenu;

		/// <summary>
		/// Cleared on the first add/remove friend tap so repeated taps send at most one request;
		/// nothing shown here sets it back to true.
		/// </summary>
		private bool _canSendAddRemoveFriendButton = true;

		private void Update()
		{
			base.Update ();


			// A mouse release anywhere outside the report menu's rectangle closes the menu, so it
			// behaves like a dropdown that dismisses on outside clicks.
			if(Input.GetMouseButtonUp(0)) {
				if (!RectTransformUtility.RectangleContainsScreenPoint(_rtMenu, Input.mousePosition)) {
					reportMenu.SetActive(false);
				}
			}
			
			// Escape closes the popup only when it is the topmost open view, so a child panel such
			// as the avatar editor can take the key first.
			if(Input.GetKeyDown(KeyCode.Escape) && this.AmIOnTop())
                Hide ();
		}

		private void Start()
		{
			base.Start ();
			
			// The order of these options is part of the report protocol: ReportUser sends the
			// selected index plus one, so chat is reason 1 and cheat is reason 5.
			List<Dropdown.OptionData> reasonlist = new List<Dropdown.OptionData>();
			reasonlist.Add(new Dropdown.OptionData(Singleton<LocalizationManager>.instance.GetLocalizedValue("kReportReasonChat")));
			reasonlist.Add(new Dropdown.OptionData(Singleton<LocalizationManager>.instance.GetLocalizedValue("kReportReasonAvatar")));
			reasonlist.Add(new Dropdown.OptionData(Singleton<LocalizationManager>.instance.GetLocalizedValue("kReportReasonNick")));
			reasonlist.Add(new Dropdown.OptionData(Singleton<LocalizationManager>.instance.GetLocalizedValue("kReportReasonOther")));
			reasonlist.Add(new Dropdown.OptionData(Singleton<LocalizationManager>.instance.GetLocalizedValue("kReportReasonCheat")));
			
			reasonOptions.options = reasonlist;
			
			_rtMenu = reportMenu.GetComponent<RectTransform>();
			
			activityIndicator.SetActive(true);
			// Parks the popup two screen widths to the right before sliding it to x = 0 over 0.5
			// seconds.
			transform.localPosition = new Vector3(Screen.width * 2, 0);
			ResetUI ();
			avatar.SetAsCannotOpenProfile ();

            tabbar.OnValueChangedHandler = OnValueChangedHandler;
			tabbar.SelectIndex (0);

			LeanTween.moveLocalX(gameObject, 0, 0.5f).setEaseOutBack().setOnComplete(() => {
				
			});
			SubscribeToNotificationWithSelector (SPConstants.NotificationType.GoToTable, GoToTableReceived);
			SubscribeToNotificationWithSelector (SPConstants.NotificationType.GoToTableError, GoToTableErrorReceived);
			SubscribeToNotificationWithSelector (SPConstants.NotificationType.FriendRequestSent, FriendRequestSent);
			SubscribeToNotificationWithSelector (SPConstants.NotificationType.FriendRemoved, FriendRemoved);
			SubscribeToNotificationWithSelector (SPConstants.NotificationType.UserReported, UserReported);
			SubscribeToNotificationWithSelector (SPConstants.NotificationType.UserReportErr, UserReportError);

            // Registers the view under its GameObject name; Hide removes the same name, so the
            // name must not change while the popup is open.
            Singleton<SceneManager>.instance.AddToOpenViews(gameObject.name);
		}

		public void Hide()
		{
            Singleton<SceneManager>.instance.RemoveFromOpenViews(gameObject.name);
            // The slide-out mirrors the slide-in and goes back to two screen widths; the null
            // checks cover the object already being destroyed before the tween completes.
            LeanTween.moveLocalX(gameObject, Screen.width * 2, 0.5f).setEaseInBack().setOnComplete(() =>{
                if (this == null || gameObject == null) return;
				Destroy(gameObject);
			});
		}

		/// <summary>
		/// Both friend notifications leave the button greyed with the disabled background and do
		/// not flip it to the opposite action.
		/// </summary>
		private void FriendRemoved(Notification n)
		{
            AddFriendImage.overrideSprite = disabledButtonBg;
            AddFriendText.color = new Color(255, 255, 255, 0.5f);
		}

		private void FriendRequestSent(Notification n)
		{
			AddFriendImage.overrideSprite = disabledButtonBg;
			AddFriendText.color = new Color(255, 255, 255, 0.5f);
		}

		public void GoToTable()
		{
			// With no game state there is no room or table to join, so no request is sent; success
			// arrives later as a GoToTable notification.
			if(_data.GameState == null) return;
			
			Singleton<WSAPI>.instance.GoToTable(_data.GameState.RoomId, _data.GameState.TableId);
		}

		public void AddRemoveFriend()
		{
			if(!_canSendAddRemoveFriendButton) return;
		
			_canSendAddRemoveFriendButton = false;
			// Sends the opposite of the current state: a non-friend gets an add request and a
			// friend gets a remove request.
			Singleton<WSAPI>.instance.AddRemoveFriend(_data.Id, !_data.IsFriend);
		}

		public void ShowChatPanel() {
			chatPanel.Show();
			chatPanel.SetParticipant(_data);
		}

		private void OnValueChangedHandler(int index)
		{
			staticticsContent.SetActive (false);
            // The statistics content is shown only for the first tab; every other index hides it.
            staticticsContent.SetActive(index == 0);
        }

        public void GetData(string id)
		{
			// SetData runs on success; on failure only the spinner is hidden, and only if the
			// popup still exists, so the placeholders from ResetUI stay visible.
			Singleton<HTTPAPI>.instance.GetProfile(id, SetData, s => { if (this == null || gameObject == null) return; activityIndicator.SetActive(false); });
		}

		private void ProfileChanged(Notification n)
		{
			// Subscribed only when the popup shows the local player, so it reloads from the view
			// model's own profile instead of fetching again.
			_data = Singleton<ProfileViewModel>.instance.myProfile;
			UpdateUI();
		}

		private void UpdateUI()
		{
			profileBg.overrideSprite = Resources.Load<Sprite>(_data.isVip ?  "vip_profile_bg_big" : "profile_bg_big");
			vipRibbon.enabled = _data.isVip;
			vipBadge.enabled = _data.isVip;
			
	    	GTotalGamesText.text = _data.GeneralStats.totalGames.ToString();
			GTotalWonText.text = _data.GeneralStats.totalWon.ToString();
			GBidSuccessRateText.text = _data.GeneralStats.bidSuccessRate.ToString();
			GWinRateText.text = _data.GeneralStats.winRate.ToString();
			GNilSuccessRateText.text = _data.GeneralStats.nilSuccessRate.ToString();
			GBlindNilSuccessRateText.text = _data.GeneralStats.blindNilSuccessRate.ToString();
            GCizRateText.text = _data.GeneralStats.inAllRate.ToString();

            STTotalGamesText.text = _data.SpadesTeamStats.totalGames.ToString();
            STTotalWonText.text = _data.SpadesTeamStats.totalWon.ToString();
            STBidSuccessRateText.text = _data.SpadesTeamStats.bidSuccessRate.ToString();
            STWinRateText.text = _data.SpadesTeamStats.winRate.ToString();
            STNilSuccessRateText.text = _data.SpadesTeamStats.nilSuccessRate.ToString();
            STBlindNilSuccessRateText.text = _data.SpadesTeamStats.blindNilSuccessRate.ToString();

            ATotalGamesText.text = _data.AuctionStats.totalGames.ToString();
            ATotalWonText.text = _data.AuctionStats.totalWon.ToString();
            ABidSuccessRateText.text = _data.AuctionStats.bidSuccessRate.ToString();
            AWinRateText.text = _data.AuctionStats.winRate.ToString();
            ACizRateText.text = _data.AuctionStats.inAllRate.ToString();
            ACizCountText.text = _data.AuctionStats.inAllCount.ToString();
            
			
            coin.text = _data.Coin.FormatTR();
			levelText.text = _data.Level.ToString();
			lastOnlineText.text = _data.LastSeenAt.ElapsedTime();
            // The last-seen text appears only while the player is offline.
            lastOnlineText.gameObject.SetActive(!_data.isOnline);
            name.text = _data.Name.ToUpperTR();
			name.color = _data.isVip ? Color.black : Color.white;

            // ResetUI already hid the flag, so an empty country code leaves it hidden.
            if (!string.IsNullOrEmpty(_data.Country))
            {
	            countryFlag.overrideSprite = Singleton<AssetBundleManager>.instance.GetSprite(_data.Country);
                countryFlag.SetNativeSize();
                countryFlag.gameObject.SetActive(true);
                countryFlag.transform.localScale = new Vector3(0.6f, 0.6f, 1);
            }
                
			avatar.SetProfile(_data, true);
			
			// Your own profile never gets a go-to-table button.
			if(_data.Id == Singleton<ProfileViewModel>.instance.myProfile.Id) {
				GoToTableButton.SetActive(false);
			}
			else {
				GoToTableButton.SetActive(true);
				
				// The button stays active but gets the disabled look when the player is not in a
				// game or shares a table with the local player; GoToTable itself returns early
				// only when GameState is null.
				if(_data.GameState == null || (_data.GameState != null && _data.GameState.IsInSameTableByGameState(Singleton<ProfileViewModel>.instance.myProfile.GameState))) {
					gotoTableButtonBg.overrideSprite = disabledButtonBg;
					gotoTableText.color = new Color(255, 255, 255, 0.5f);
				}
			}
			
			// Friend, message and report buttons appear only for other players, while edit and the
			// gem panel appear only for your own profile.
			AddFriendButton.SetActive(_data.Id != Singleton<ProfileViewModel>.instance.myProfile.Id);
			SendMessageButton.SetActive(_data.Id != Singleton<ProfileViewModel>.instance.myProfile.Id);
			EditButton.SetActive(_data.Id == Singleton<ProfileViewModel>.instance.myProfile.Id);
			
			AddFriendImage.overrideSprite = _data.IsFriend ? removeFriendSprite : addFriendSprite;

			AddFriendText.text = Singleton<LocalizationManager>.instance.GetLocalizedValue(_data.IsFriend ? "kcRemoveFriend" : "kcAddFriend");

			gemPanel.SetActive(_data.Id == Singleton<ProfileViewModel>.instance.myProfile.Id);
			gemText.text = _data.Gem.FormatTR();
			
			reportButton.SetActive(_data.Id != Singleton<ProfileViewModel>.instance.myProfile.Id);
			
            cardThemeImage.gameObject.SetActive(false);
            // The card theme loads asynchronously and stays hidden until SetCardSprite receives
            // the sprite; load failures are ignored.
            Singleton<HTTPAPI>.instance.LoadImage(_data.Card.imgUrl, SetCardSprite, (s) => { });

            statusIcon.overrideSprite = _data.isOnline ? onlineSprite : offlineSprite;
			
			// Resetting all indicators first means a short history leaves the remaining slots on
			// the default sprite.
			foreach (Image image in lastGamesIndicatorList) {
				image.overrideSprite = defaultWinLoseSprite;
			}
			
			// Results fill from the end of the list: with five indicators, lastGames[0] goes to
			// index 4 and lastGames[1] to index 3. A value of 0 is a loss and any other value is a
			// win. lastGames must not hold more entries than there are indicators.
			for (int i = 0; i < _data.GeneralStats.lastGames.Count; i++) {
				lastGamesIndicatorList[lastGamesIndicatorList.Count - 1 - i].overrideSprite = (int)_data.GeneralStats.lastGames[i] == 0 ? loseSprite : winSprite;
			}
		}

		private void SetCardSprite(Sprite sprite) {
        	// The image load can finish after the popup has been destroyed, so the callback checks
        	// that the component and image still exist.
        	if (this == null || gameObject == null || cardThemeImage == null) return;
			
			// The card theme is shown only for other players.
			cardThemeImage.gameObject.SetActive(_data.Id != Singleton<ProfileViewModel>.instance.myProfile.Id);
            cardThemeImage.overrideSprite = sprite;
            cardThemeImage.SetNativeSize();
        }
		
		private void SetData(MProfile profile)
		{
			// Only the first profile is applied; later calls are ignored, so a popup never
			// switches to a different player.
			if(_data == null) {
				//if is local player
				if(profile.Id == Singleton<ProfileViewModel>.instance.myProfile.Id) {
					SubscribeToNotificationWithSelector (SPConstants.NotificationType.ProfileChanged, ProfileChanged);
				}
				
				_data = profile;
				UpdateUI();
				activityIndicator.SetActive(false);
			}
		}
		public void ShowReportMenu()
		{
			// Toggles on each press, based on whether the menu is currently active in the
			// hierarchy.
			reportMenu.SetActive(!reportMenu.activeInHierarchy);
		}
		public void ShowReportPopup()
		{
			reportMenu.SetActive(false);
			reportPopup.SetActive (true);
			// Tweens the popup to the screen centre; HideReportPopup moves it to x at half width
			// and y equal to Screen.height, then deactivates it.
			LeanTween.move(reportPopup, new Vector3(Screen.width / 2, Screen.height / 2), 0.5f).setEaseOutBack ();
		}
		public void HideReportPopup()
		{
			LeanTween.move(reportPopup, new Vector3(Screen.width / 2, Screen.height), 0.5f).setEaseInBack ().setOnComplete (() => {
                if (this == null || gameObject == null) return;
				reportPopup.SetActive (false);
			});
		}
		public void ReportUser()
		{
			HideReportPopup();
			// Uses the dropdown index plus one, matching the option order built in Start.
			Singleton<WSAPI>.instance.ReportUser(_data.Id, reasonOptions.value + 1);
		}
		
		private void UserReportError(Notification obj)
		{
			// An already-reported user gets the same positive message as a fresh report. Report
			// limit errors show a negative message, and any other error string shows nothing.
			if(obj.Data.ToString() == "already_reported") {
				Singleton<InfoMessageManager>.instance.DisplayPositiveMessage(Singleton<LocalizationManager>.instance.GetLocalizedValue("kReportReceived"), SPConstants.InfoMessageType.AvatarUploadSuccess);
			}
			else if(obj.Data.ToString() == "report_limit_exceeded") {
				Singleton<InfoMessageManager>.instance.DisplayNegativeMessage(Singleton<LocalizationManager>.instance.GetLocalizedValue("kReportError"), SPConstants.InfoMessageType.ConnectionError);
			}
		}
		
		private void UserReported(Notification obj)
		{
			Singleton<InfoMessageManager>.instance.DisplayPositiveMessage(Singleton<LocalizationManager>.instance.GetLocalizedValue("kReportReceived"), SPConstants.InfoMessageType.AvatarUploadSuccess);
		}
		
		private void ResetUI()
		{
			// Puts the popup into its loading state before data arrives: dashes for stats, empty
			// labels, and no action buttons or flag.
			foreach (Image image in lastGamesIndicatorList) {
				image.overrideSprite = defaultWinLoseSprite;
			}

			reportMenu.SetActive(false);
			
			vipRibbon.enabled = false;
			vipBadge.enabled = false;
			profileBg.overrideSprite = Resources.Load<Sprite>("profile_bg_big");

	    	GTotalGamesText.text = "-";
			GTotalWonText.text = "-";
			GBidSuccessRateText.text = "-";
			GWinRateText.text = "-";

            STTotalGamesText.text = "-";
            STTotalWonText.text = "-";
            STBidSuccessRateText.text = "-";
            STWinRateText.text = "-";
            STNilSuccessRateText.text = "-";
            STBlindNilSuccessRateText.text = "-";

			ATotalGamesText.text = "-";
			ATotalWonText.text = "-";
            ABidSuccessRateText.text = "-";
            AWinRateText.text = "-";
            ACizRateText.text = "-";
			ACizCountText.text = "-";

			coin.text = string.Empty;
			levelText.text = string.Empty;
			lastOnlineText.text = string.Empty;
			name.text = string.Empty;
			countryFlag.gameObject.SetActive(false);

			avatar.ClearUI ();
			
			GoToTableButton.SetActive(false);
			AddFriendButton.SetActive(false);
			SendMessageButton.SetActive(false);
			EditButton.SetActive(false);

			gemPanel.SetActive(false);
			
			cardThemeImage.gameObject.SetActive(false);
		}

		public void GoToTableReceived(Notification notification)
		{
			// Starts the slide-out, then hands the game scene the joined table, a false goLastSeat
			// flag and an empty card list before switching scenes.
			Hide ();
			MTable tableData = (MTable)notification.Data;
			Singleton<SceneManager>.instance.SetParam(typeof(GameSceneController), "tableData", tableData);
			Singleton<SceneManager>.instance.SetParam(typeof(GameSceneController), "goLastSeat", false);
			Singleton<SceneManager>.instance.SetParam(typeof(GameSceneController), "availableCards", new List<MCard>());
			Singleton<SceneManager>.instance.GotoGameScene();
		}

		public void GoToTableErrorReceived(Notification notification)
		{
		}

		public void EditProfile() {
			// Loads the avatar editor prefab from Resources and creates it as a child of this
			// popup.
			AvatarPanel avatarPanelPrefab = Resources.Load<AvatarPanel>("AvatarPanel");
			Instantiate<AvatarPanel>(avatarPanelPrefab, transform);
		}
	}
}
