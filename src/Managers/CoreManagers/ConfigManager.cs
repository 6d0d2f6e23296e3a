/*
 * Keeps the server-supplied game settings in a singleton. GetConfig asks HTTPAPI for the config.
 * On success, ConfigSuccess copies it into the instance fields and then wakes AssetBundleManager.
 * On failure, ConfigError posts a ConfigError notification and leaves every field at its previous
 * value. Fields with initializers keep those values only until a successful fetch overwrites them.
 */
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Managers;
using APIs;
using BaseClasses;

namespace CoreManagers {
	public class ConfigManager : Singleton<ConfigManager> {
		public int bidTime;
		public int playTime;
		public int setTrumpTime;
		public int penaltyRatio;
		public int assetBundleVersion = 1;
		public int bannerTimeout = 60;
		public int dailyActiveSessionLimit;
		public int minLevelForPrivateChat;
		public int minLevelForTableChat;
		public bool GroupGifts;
		public string PolicyURL;
		public string TermsURL;
		public string ContactMail;
		public int NickNameUpdatePeriod;
		public int AvatarUploadPeriod;
		public int maxLevelToSeeCardsWithoutBeingVIP = 5;
		public string gameRulesUrl;
		public int commission;
		private ConfigManager() {
		}

		void Start() {
			base.Start();
		}

		public void GetConfig() {
			HTTPAPI.instance.GetConfig(
				ConfigSuccess,
				ConfigError
			);
		}

		public void ConfigSuccess(MConfig config) {

      ConfigManager.instance.assetBundleVersion = config.AssetBundleVersion;
			// The three turn timers arrive in milliseconds and are stored as whole seconds by
			// integer division, e.g. 15500 becomes 15 and 999 becomes 0.
			ConfigManager.instance.bidTime = config.BidTime/1000;
			ConfigManager.instance.playTime = config.PlayTime/1000;
			ConfigManager.instance.setTrumpTime = config.SetTrumpTime/1000;
			ConfigManager.instance.penaltyRatio = config.PenaltyRatio;
			ConfigManager.instance.bannerTimeout = config.BannerTimeout;
			ConfigManager.instance.GroupGifts = config.GroupGifts;
			ConfigManager.instance.NickNameUpdatePeriod = config.NickNameUpdatePeriod;
			ConfigManager.instance.AvatarUploadPeriod = config.AvatarUploadPeriod;
			ConfigManager.instance.dailyActiveSessionLimit = config.DailyActiveSessionLimit;
			ConfigManager.instance.minLevelForPrivateChat = config.MinLevelForPrivateChat;
			ConfigManager.instance.minLevelForTableChat = config.MinLevelForTableChat;
			// Only null falls back to a default; an empty string is kept as it is.
			ConfigManager.instance.PolicyURL = config.PolicyURL == null ? "https://www.google.com" : config.PolicyURL;
			ConfigManager.instance.TermsURL =  config.TermsURL == null ? "https://www.google.com" : config.TermsURL;
			ConfigManager.instance.ContactMail =  config.ContactMail == null ? "support@gamestudio.example" : config.ContactMail;
			// There is no fallback here: the initial 5 is replaced by whatever the config holds,
			// and gameRulesUrl may end up null.
			ConfigManager.instance.maxLevelToSeeCardsWithoutBeingVIP = config.maxLevelToSeeCardsWithoutBeingVIP;
			ConfigManager.instance.gameRulesUrl = config.gameRulesUrl;
			ConfigManager.instance.commission = config.Commission;

      // This runs after every field is set, so anything WakeUp reads from this instance, such as
      // assetBundleVersion, already holds the new values.
      AssetBundleManager.instance.WakeUp();
    }

    public void ConfigError(string error) {
      NotificationCenter.instance.PostNotification(this, SPConstants.NotificationType.ConfigError, error);
    }
  }
}
