/*
 * A player's profile read from a server JSON token, either through the constructor or through
 * SetData; both run Map. Map leaves everything unchanged on a null or JSON-null token. Otherwise
 * it fills plain values through SharedTransformers, nested models through
 * TransformUndefinedToBaseModel, and the four stats blocks through TransformStat, which never
 * returns null. IsFriendRequest, IsFacebookFriend and SevenDayData are not read from the token, so
 * they keep their defaults unless assigned after construction.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

[System.Serializable]
public class MProfile : BaseModel
{
    /// <summary>
    /// Leaves every member at its default; SetData can fill it afterwards.
    /// </summary>
    public MProfile()
    {
    }

    public MProfile(JToken profileToken)
    {
        Map(profileToken);
    }

    public string Id { get; set; }
    public string Name { get; set; }
    public string AvatarURL { get; set; }
    public string FBId { get; set; }
    public string Country { get; set; }
    public int Coin { get; set; }
    public int Gem { get; set; }
    public int Level { get; set; }
    public int XP { get; set; }
    public int TotalWon { get; set; }
    public int TotalLost { get; set; }
    public int PotItems { get; set; }
    public bool isVip { get; set; }
    public bool isOnline { get; set; }
    public bool IsBot { get; set; }
    public bool IsFriend { get; set; }
    public bool IsFriendRequest { get; set; }
    public bool IsFacebookFriend { get; set; }
    public long LastSeenAt { get; set; }
    public long LastBannerSeenAt { get; set; }
    public MLastSeat LastSeat { get; set; }
    public MGameState GameState { get; set; }
    public MStat GeneralStats { get; set; }
    public MStat SpadesStats { get; set; }
    public MStat SpadesTeamStats { get; set; }
    public MStat AuctionStats { get; set; }
    public MItem Card { get; set; }
    public MItem SelectedItem { get; set; }
    public MLeaderboardReward LeaderboardReward { get; set; }
    public SevenDayData SevenDayData { get; set; }

    /// <summary>
    /// Refills this instance in place: on a null token nothing changes, and members Map does not
    /// touch keep their current values.
    /// </summary>
    public override void SetData(JToken profileToken)
    {
        Map(profileToken);
    }

    private void Map(JToken profileToken)
    {
        if (profileToken == null || profileToken.Type == JTokenType.Null)
        {
            return;
        }
        // Id and Name are read as is, without a transformer, so a missing key leaves them null.
        JObject profileData = profileToken.Value<JObject>();
        Id                  = profileData.Value<string>("id");
        Name                = profileData.Value<string>("name");
        AvatarURL           = SharedTransformers.TransformString(profileData.Value<string>("avatar_url"));
        FBId                = SharedTransformers.TransformString(profileData.Value<string>("fb_id"));
        Country             = SharedTransformers.TransformString(profileData.Value<string>("country"));
        Coin                = SharedTransformers.TransformInt(profileData.Value<JValue>("coin"), 0);
        Gem                 = SharedTransformers.TransformInt(profileData.Value<JValue>("gem"), 0);
        Level               = SharedTransformers.TransformInt(profileData.Value<JValue>("level"), 0);
        XP                  = SharedTransformers.TransformInt(profileData.Value<JValue>("xp"), 0);
        // total_won and total_lost, like the other counts, pass 0 as the TransformInt fallback.
        TotalWon            = SharedTransformers.TransformInt(profileData.Value<JValue>("total_won"), 0);
        TotalLost           = SharedTransformers.TransformInt(profileData.Value<JValue>("total_lost"), 0);
        PotItems            = SharedTransformers.TransformInt(profileData.Value<JValue>("pot_items"), 0);
        isVip               = SharedTransformers.TransformUndefined<bool>(profileData.Value<JToken>("is_vip"));
        isOnline            = SharedTransformers.TransformUndefined<bool>(profileData.Value<JToken>("is_online"));
        IsBot               = SharedTransformers.TransformUndefined<bool>(profileData.Value<JToken>("is_bot"));
        IsFriend            = SharedTransformers.TransformUndefined<bool>(profileData.Value<JToken>("is_friend"));
        LastSeenAt          = SharedTransformers.TransformLong(profileData.Value<JValue>("last_seen_at"));
        LastBannerSeenAt    = SharedTransformers.TransformLong(profileData.Value<JValue>("last_banner_seen_at"));
        LastSeat            = SharedTransformers.TransformUndefinedToBaseModel<MLastSeat>(profileData.Value<JToken>("last_seat"));
        GameState           = SharedTransformers.TransformUndefinedToBaseModel<MGameState>(profileData.Value<JToken>("game_state"));
        // The stats go through TransformStat rather than the shared transformer, so each one is
        // non-null and carries a lastGames array.
        GeneralStats        = TransformStat(profileData.Value<JToken>("general_stats"));
        SpadesStats         = TransformStat(profileData.Value<JToken>("spades_stats"));
        SpadesTeamStats     = TransformStat(profileData.Value<JToken>("spades_team_stats"));
        AuctionStats        = TransformStat(profileData.Value<JToken>("auction_stats"));
        Card                = SharedTransformers.TransformUndefinedToBaseModel<MItem>(profileData.Value<JToken>("card"));
        SelectedItem        = SharedTransformers.TransformUndefinedToBaseModel<MItem>(profileData.Value<JToken>("selected_item"));
        LeaderboardReward   = SharedTransformers.TransformUndefinedToBaseModel<MLeaderboardReward>(profileData.Value<JToken>("leaderboard_reward"));
    }

    // a missing stats block reads as empty stats, so the screens show zeros
    private static MStat TransformStat(JToken statToken)
    {
        MStat stat = null;
        // Only a JSON object is deserialized; null, an array or any other token falls through to a
        // fresh MStat.
        if (statToken != null && statToken.Type == JTokenType.Object)
        {
            stat = statToken.ToObject<MStat>();
        }
        if (stat == null)
        {
            stat = new MStat();
        }
        // A block deserialized without lastGames also gets an empty JArray, so callers can iterate
        // it without a null check.
        if (stat.lastGames == null)
        {
            stat.lastGames = new JArray();
        }
        return stat;
    }
}
