/*
 * Holds game settings read from a server config object: timers, asset bundle version, links,
 * contact address, level gates, upload periods, banner timeout and commission. The constructor
 * reads each key directly with Newtonsoft's Value<T>. Only game_rules_url passes through
 * SharedTransformers.TransformString.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

public class MConfig
{
	#region Public Variables
	
	public MConfig(JToken config)
    {
        this.SetTrumpTime = config.Value<int>("set_trump_time");
        this.AssetBundleVersion = config.Value<int>("asset_bundle_version");
        this.BidTime = config.Value<int>("bid_time");
		this.PlayTime = config.Value<int>("play_time");
		this.PenaltyRatio = config.Value<int>("penalty_ratio");
		// The privacy_url key fills PolicyURL.
		this.PolicyURL = config.Value<string>("privacy_url");
        this.TermsURL = config.Value<string>("terms_url");
        this.gameRulesUrl = SharedTransformers.TransformString(config.Value<string>("game_rules_url"));
        this.ContactMail = config.Value<string>("contact_mail");
		this.GroupGifts = config.Value<bool>("group_gifts");
		this.NickNameUpdatePeriod = config.Value<int>("nickname_update_period");
		this.AvatarUploadPeriod = config.Value<int>("avatar_upload_period");
		this.DailyActiveSessionLimit = config.Value<int>("daily_active_session_limit");
		this.MinLevelForPrivateChat = config.Value<int>("min_level_for_private_chat");
		this.MinLevelForTableChat = config.Value<int>("min_level_for_table_chat");
        this.BannerTimeout = config.Value<int>("banner_video_timeout");
        this.Commission = config.Value<int>("commission");
        this.maxLevelToSeeCardsWithoutBeingVIP = config.Value<int>("max_level_to_see_cards_without_being_vip");
	}

    public int PlayTime { get; set; }

    public int SetTrumpTime { get; set; }

	/// <summary>
	/// EndXP, PotXP, WinXP, FBInviteReward and MinBet are not read by the constructor, so they stay
	/// 0 unless assigned elsewhere.
	/// </summary>
	public int EndXP { get; set; }

	public int PotXP { get; set; }

	public int WinXP { get; set; }

    public int AssetBundleVersion { get; set; }

	public string PolicyURL { get; set; }

	public string TermsURL { get; set; }

	public string ContactMail { get; set; }

	public int FBInviteReward { get; set; }

	public bool GroupGifts { get; set; }

	public int NickNameUpdatePeriod { get; set; }

	public int AvatarUploadPeriod { get; set; }

	public int MinBet { get; set; }

	public int DailyActiveSessionLimit { get; set; }

	public int MinLevelForPrivateChat { get; set; }

	public int MinLevelForTableChat { get; set; }

	public int BidTime { get; set; }

    public int PenaltyRatio { get; set; }

    public int Commission { get; set; }

    public int BannerTimeout { get; set; }

    public string gameRulesUrl { get; set; }
    #endregion
    /// <summary>
    /// A public field rather than a property, filled from max_level_to_see_cards_without_being_vip.
    /// </summary>
    public int maxLevelToSeeCardsWithoutBeingVIP;
}
