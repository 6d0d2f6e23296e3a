/*
 * Keeps the signed-in player's profile, extra data, block list and session key in a singleton, and
 * keeps them in step with server and game events. WakeUp registers each handler. The login handler
 * stores the session key and requests the profile, and the profile's arrival replaces myProfile.
 * Most other handlers patch coins, gems, items or VIP state in place, then post ProfileChanged
 * with the same object so views can refresh. The handlers dereference myProfile, profileExtra and
 * blockedUsers, so they expect the matching data notifications to have arrived first.
 */
using System;
using System.Collections.Generic;
using BaseClasses;
using APIs;
using Managers;
using Newtonsoft.Json.Linq;

public class ProfileViewModel : Singleton<ProfileViewModel>
{
	private ProfileViewModel() {}

	/// <summary>
	/// Taken from the login info in GetProfile, and null until LoggedIn is handled.
	/// </summary>
	public string sessionKey;
	public bool hasWonLastGame;
	/// <summary>
	/// Set only by GameEnded, and only to true, when a solo-mode win raises the level.
	/// </summary>
	public bool showLevelUp;

	public int roomId = -1; //** the room the user is currently in
	public int tableId = -1;//** the table the user is currently in

	public MProfile myProfile{get; set;}
	public MProfileExtra profileExtra { get; set; }
	/// <summary>
	/// Null until ProfileBlockedReceived runs. UserBlocked and UserUnblocked mutate it directly.
	/// </summary>
	public List<string> blockedUsers { get; set; }

	/// <summary>
	/// Must run before the events arrive, or login never triggers the profile request. IAPurchase
	/// and StorePurchase share the Purchased handler.
	/// </summary>
	public void WakeUp() {
		SubscribeToNotificationWithSelector(SPConstants.NotificationType.LoggedIn, GetProfile);
		SubscribeToNotificationWithSelector(SPConstants.NotificationType.ProfileReceived, UpdateProfile);
		SubscribeToNotificationWithSelector (SPConstants.NotificationType.ProfileExtraReceived, ProfileExtraReceived);
		SubscribeToNotificationWithSelector (SPConstants.NotificationType.StartGame, GameStarted);
		SubscribeToNotificationWithSelector (SPConstants.NotificationType.GameOver, GameEnded);
		SubscribeToNotificationWithSelector (SPConstants.NotificationType.ItemSelected, ItemSelected);
		SubscribeToNotificationWithSelector (SPConstants.NotificationType.ReceivedGift, ReceivedGift);
		SubscribeToNotificationWithSelector (SPConstants.NotificationType.SendGiftResult, SendGiftResult);
		SubscribeToNotificationWithSelector (SPConstants.NotificationType.ConvertGemDataReceived, ConvertGemDataReceived);
		SubscribeToNotificationWithSelector (SPConstants.NotificationType.IAPurchase, Purchased);
		SubscribeToNotificationWithSelector (SPConstants.NotificationType.StorePurchase, Purchased);
		SubscribeToNotificationWithSelector (SPConstants.NotificationType.AvatarChanged, AvatarChangeResult);
		SubscribeToNotificationWithSelector(SPConstants.NotificationType.InviteFriendsResultReceived, HandleInviteFriendsResult);
		SubscribeToNotificationWithSelector (SPConstants.NotificationType.SevenDaysBonusClaimResult, ClaimResultRecieved);
		SubscribeToNotificationWithSelector(SPConstants.NotificationType.ProfileBlockedReceived, ProfileBlockedReceived);
		SubscribeToNotificationWithSelector(SPConstants.NotificationType.UserBlocked, UserBlocked);
		SubscribeToNotificationWithSelector(SPConstants.NotificationType.UserUnblocked, UserUnblocked);
		SubscribeToNotificationWithSelector (SPConstants.NotificationType.BannerRewardClaimed, BannerClaimed);
	}

	/// <summary>
	/// Adds the reward to the matching balance, so 500 coins plus a 100-coin reward gives 600. An
	/// item reward counts only when it is a pot. Every reward still posts ProfileChanged and plays
	/// the claim sound.
	/// </summary>
	void ClaimResultRecieved(Notification notification){
		var result = (SevenDayRewardResult)notification.Data;

		if (result.reward.type == "coin")
			myProfile.Coin += result.reward.amount;

		if (result.reward.type == "gem")
			myProfile.Gem += result.reward.amount;

		if (result.reward.type == "item" && result.reward.item.category == SPConstants.ItemCategory.Pot)
			myProfile.PotItems += 1;
		
		NotificationCenter.instance.PostNotification(this, SPConstants.NotificationType.ProfileChanged, myProfile);
		SoundManager.instance.PlayClaimSound();
	}

	/// <summary>
	/// On error the profile is left unchanged and no ProfileChanged is posted.
	/// </summary>
	void AvatarChangeResult(Notification notification){
		SetAvatarResult result = (SetAvatarResult)notification.Data;

		if (!result.error)
		{
			myProfile.AvatarURL = result.url;
			NotificationCenter.instance.PostNotification (this, SPConstants.NotificationType.ProfileChanged, myProfile);
		}
	}

	/// <summary>
	/// Overwrites both balances with the totals from the conversion reply instead of applying a
	/// difference.
	/// </summary>
	void ConvertGemDataReceived(Notification n){
		MGemConversionData data = (MGemConversionData) n.Data;
		this.myProfile.Coin = data.Coin;
		this.myProfile.Gem = data.Gem;

		NotificationCenter.instance.PostNotification(this, SPConstants.NotificationType.ProfileChanged, this.myProfile);
		SoundManager.instance.PlayPurchaseSuccessSound();
	}

	/// <summary>
	/// Deducts the gift cost locally, so 50 gems minus a 10-gem item leaves 40. A cost in any other
	/// currency changes nothing and posts nothing.
	/// </summary>
	void SendGiftResult(Notification n){
		MItem item = (MItem)n.Data;
		if (item.costType == SPConstants.Currency.Coin) {
			myProfile.Coin -= item.cost;
			NotificationCenter.instance.PostNotification(this, SPConstants.NotificationType.ProfileChanged, myProfile);
		}
		else if (item.costType == SPConstants.Currency.Gem) {
			myProfile.Gem -= item.cost;
			NotificationCenter.instance.PostNotification(this, SPConstants.NotificationType.ProfileChanged, myProfile);
		}
	}

	/// <summary>
	/// Gifts addressed to another player are ignored. A card-category gift fills the Card slot, and
	/// any other category replaces SelectedItem.
	/// </summary>
	void ReceivedGift(Notification not){
		MReceivedGiftData giftData = (MReceivedGiftData)not.Data;
		MProfile sender = giftData.Sender;
		string rID = giftData.ToId;
		MItem item = giftData.Item;

		if (rID == myProfile.Id) {
			if(item.category == SPConstants.ItemCategory.Card)
				myProfile.Card = item;
			else
				myProfile.SelectedItem = item;

			NotificationCenter.instance.PostNotification (this, SPConstants.NotificationType.ProfileChanged, myProfile);
		}
	}

	/// <summary>
	/// Uses the same Card versus SelectedItem split as ReceivedGift, with no recipient check.
	/// </summary>
	void ItemSelected(Notification not){		
		var item = (MItem)not.Data;

		if (item.category == SPConstants.ItemCategory.Card)
			myProfile.Card = item;
		else
			myProfile.SelectedItem = item;

		NotificationCenter.instance.PostNotification(this, SPConstants.NotificationType.ProfileChanged, myProfile);
	}

	void UserUnblocked(Notification not){
		// List.Remove drops the first matching id and does nothing if the id is absent. The info
		// message is shown either way.
		var userId   = not.Data.ToString ();
		blockedUsers.Remove (userId);
		InfoMessageManager.instance.DisplayInfoMessage (LocalizationManager.instance.GetLocalizedValue ("kUserUnBlockedInfo"), SPConstants.InfoMessageType.InGameWarning, null);
	}

	void UserBlocked(Notification not){
		var userId   = not.Data.ToString ();
		blockedUsers.Add (userId);
		InfoMessageManager.instance.DisplayInfoMessage (LocalizationManager.instance.GetLocalizedValue ("kUserBlockedInfo"), SPConstants.InfoMessageType.InGameWarning, null);
	}

	/// <summary>
	/// Replaces the whole block list with the array's entries, each read as a string.
	/// </summary>
	void ProfileBlockedReceived(Notification notification){
		var list = (JArray)notification.Data;
		this.blockedUsers = new List<string> ();
		for (var i = 0; i < list.Count; i++) {
			this.blockedUsers.Add (list[i].Value<string>());
		}
	}

	public void GetProfile(Notification notification)
	{
		MLoginInfo loginInfo = (MLoginInfo)notification.Data;
		this.sessionKey = loginInfo.SessionKey;

		// The reply arrives as ProfileReceived and is handled by UpdateProfile.
		WSAPI.instance.Profile();
	}

	void UpdateProfile(Notification notification)
	{
		MProfile profile = (MProfile)notification.Data;
		// The whole object is replaced, so local edits made to the previous profile are discarded.
		this.myProfile = profile;

		NotificationCenter.instance.PostNotification (this, SPConstants.NotificationType.ProfileChanged, this.myProfile);
	}

	/// <summary>
	/// Stores the extra data without posting ProfileChanged. Purchased later writes VIPEndsAt into
	/// it.
	/// </summary>
	public void ProfileExtraReceived(Notification notification)
	{
		MProfileExtra profileExtra = (MProfileExtra)notification.Data;
		this.profileExtra = profileExtra;
	}

	/// <summary>
	/// Seats are checked in order 0 to 3. Only the first seat that is the local player copies its
	/// profile's Coin. If no seat matches, nothing is posted.
	/// </summary>
	public void GameStarted(Notification not){
		var table = (MTable)not.Data;
		if (table.TableSeats.Seat0 != null && table.TableSeats.Seat0.IsMe()) {
			myProfile.Coin = table.TableSeats.Seat0.profile.Coin;
			NotificationCenter.instance.PostNotification (this, SPConstants.NotificationType.ProfileChanged, myProfile);
		} else if (table.TableSeats.Seat1 != null && table.TableSeats.Seat1.IsMe()) {			
			myProfile.Coin = table.TableSeats.Seat1.profile.Coin;
			NotificationCenter.instance.PostNotification (this, SPConstants.NotificationType.ProfileChanged, myProfile);
		} else if (table.TableSeats.Seat2 != null && table.TableSeats.Seat2.IsMe()) {			
			myProfile.Coin = table.TableSeats.Seat2.profile.Coin;
			NotificationCenter.instance.PostNotification (this, SPConstants.NotificationType.ProfileChanged, myProfile);
		} else if (table.TableSeats.Seat3 != null && table.TableSeats.Seat3.IsMe()) {			
			myProfile.Coin = table.TableSeats.Seat3.profile.Coin;
			NotificationCenter.instance.PostNotification (this, SPConstants.NotificationType.ProfileChanged, myProfile);
		} 
	}

	/// <summary>
	/// Only a win by the local player updates the profile here. A loss changes nothing.
	/// </summary>
	public void GameEnded(Notification not){
		var go = (MGameOverData)not.Data;
		// In solo modes WinnerSide is a seat index from 0 to 3 that picks the winning seat.
		if (go.Table.GameType == SPConstants.GameType.Auction || go.Table.GameType == SPConstants.GameType.Spades) {
			MPlayer winner = null;
			switch (go.WinnerSide) {
			case 0:
				winner = go.Table.TableSeats.Seat0;
				break;
			case 1:
				winner = go.Table.TableSeats.Seat1;
				break;
			case 2:
				winner = go.Table.TableSeats.Seat2;
				break;
			case 3:
				winner = go.Table.TableSeats.Seat3;
				break;
			}
			if (winner.IsMe()) {
				// A rise such as stored level 4 against winner level 5 flags the level-up display.
				if (winner.profile.Level > myProfile.Level)
					showLevelUp = true;
				
				// Coin comes from the seat's own coin field, while the other stats come from the
				// seat's profile.
				myProfile.Coin = winner.coin;							
				myProfile.Gem = winner.profile.Gem;
				myProfile.XP = winner.profile.XP;
				myProfile.Level = winner.profile.Level;
				myProfile.TotalWon = winner.profile.TotalWon;
				myProfile.TotalLost = winner.profile.TotalLost;
				NotificationCenter.instance.PostNotification (this, SPConstants.NotificationType.ProfileChanged, myProfile);
			}
		} else if(go.Table.GameType == SPConstants.GameType.AuctionTeam || go.Table.GameType == SPConstants.GameType.SpadesTeam){
			// Team modes compare the local seat's team with WinnerTeam. Having no local seat means
			// no update.
			var me = go.Table.TableSeats.GetMySeat();
			if(me != null && go.WinnerTeam == me.team){
				
				myProfile.Coin = me.coin;							
				myProfile.Gem = me.profile.Gem;
				myProfile.XP = me.profile.XP;
				myProfile.Level = me.profile.Level;
				myProfile.TotalWon = me.profile.TotalWon;
				myProfile.TotalLost = me.profile.TotalLost;
				NotificationCenter.instance.PostNotification (this, SPConstants.NotificationType.ProfileChanged, myProfile);
			}
		}
	}

	void BannerClaimed(Notification not) {
		// Stores whole seconds since the epoch, from DateTime.Now, minus SettingsManager's
		// timestampDelta. For example, 1000.7 seconds floors to 1000, and a delta of 30 stores
		// 970.
		myProfile.LastBannerSeenAt = (long)Math.Floor((DateTime.Now - new DateTime (1970, 1,1)).TotalSeconds) - SettingsManager.instance.timestampDelta;

		var d = (MBannerClaimData)not.Data;

		// A zero Coin or Gem means that balance is left unchanged. Nonzero values are totals that
		// replace it.
		if (d.Coin != 0)
			myProfile.Coin = d.Coin;

		if (d.Gem != 0)
			myProfile.Gem = d.Gem;

		NotificationCenter.instance.PostNotification (this, SPConstants.NotificationType.ProfileChanged, myProfile);
		SoundManager.instance.PlayClaimSound ();
	}

	/// <summary>
	/// Writes server totals into the profile according to the section type. Every type, including
	/// unlisted ones, then posts ProfileChanged and plays the purchase sound.
	/// </summary>
	public void Purchased(Notification not){
		var pd = (MPurchaseData)not.Data;

		if (pd.Type == SPConstants.SectionType.Coin) {
			var diffG = this.myProfile.Gem - pd.Gem;
			var diffC = pd.Coin - this.myProfile.Coin;

			this.myProfile.Coin = pd.Coin;
			this.myProfile.Gem = pd.Gem;
		} else if (pd.Type == SPConstants.SectionType.Gem) {
			var diffG = this.myProfile.Gem - pd.Gem;

			this.myProfile.Gem = pd.Gem;
		} else if (pd.Type == SPConstants.SectionType.Pot) {
			var diffG = this.myProfile.Gem - pd.Gem;
			// A pot purchase adds exactly one pot item and replaces the gem total.
			this.myProfile.PotItems++;
			this.myProfile.Gem = pd.Gem;
		} else if (pd.Type == SPConstants.SectionType.Vip) {
			// A zero Coin or Gem means that balance is not part of this purchase. profileExtra
			// must already be set before VIPEndsAt is written.
			if (pd.Coin != 0) {
				int diffC = pd.Coin - this.myProfile.Coin;
				this.myProfile.Coin = pd.Coin;
			}

			if (pd.Gem != 0) {
				var diffG = this.myProfile.Gem - pd.Gem;
				this.myProfile.Gem = pd.Gem;
			}

			this.profileExtra.VIPEndsAt = pd.VIPEndsAt;
			this.myProfile.isVip = true;
		} else if (pd.Type == SPConstants.SectionType.Item) {
			// A balance is replaced only when its matching delta is positive.
			if (pd.DeltaGem > 0) {				
				this.myProfile.Gem = pd.Gem;
			}
			if (pd.DeltaCoin > 0) {				
				this.myProfile.Coin = pd.Coin;
			}
		} else if (pd.Type == SPConstants.SectionType.Campaign) {
			// Totals are overwritten only when they differ, which ends the same as copying them.
			var diffG = this.myProfile.Gem - pd.Gem;
			if (diffG != 0)
				this.myProfile.Gem = pd.Gem;
			
			var diffC = pd.Coin - this.myProfile.Coin;
			if (diffC != 0)
				this.myProfile.Coin = pd.Coin;

			var campaign = pd.Campaign;
			// Each VIP reward adds its Amount in seconds to VIPEndsAt if VIP is active, so 1000
			// plus 86400 gives 87400. Otherwise the end time starts from the current time. The
			// first VIP reward sets isVip, so a second one in the same campaign stacks on top.
			// pd.Campaign must not be null here.
			if (campaign.Contents != null && campaign.Contents.Count > 0) {
				foreach (var content in campaign.Contents) {
					if (content.CampaignRewardType == SPConstants.PotRewardType.VIP) {
						if (myProfile.isVip) {
							this.profileExtra.VIPEndsAt += content.Amount;
						} else {
						
							this.profileExtra.VIPEndsAt = (long)(System.DateTime.Now - new System.DateTime (1970, 1, 1)).TotalSeconds + content.Amount;
							this.myProfile.isVip = true;
						}
					}
				}
			}
		}

		NotificationCenter.instance.PostNotification (this, SPConstants.NotificationType.ProfileChanged, this.myProfile);
		SoundManager.instance.PlayPurchaseSuccessSound();
	}

	/// <summary>
	/// Overwrites Coin with the total carried in the invite result.
	/// </summary>
	void HandleInviteFriendsResult(Notification notification)
	{
		var mInviteFriendsResult = (MInviteFriendsResult)notification.Data;
		this.myProfile.Coin = mInviteFriendsResult.Coin;
		NotificationCenter.instance.PostNotification (this, SPConstants.NotificationType.ProfileChanged, this.myProfile);
	}
}
