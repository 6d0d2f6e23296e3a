/*
 * One leaderboard row pairing a rank with a profile, built either from a token holding rank and
 * user_info or directly from a profile and a rank.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

public class MLeaderboardCell : BaseModel
{
    public MLeaderboardCell()
    {

    }

    public MLeaderboardCell(JToken data)
    {
        rank = data.Value<int>("rank");
        profile = new MProfile(data.Value<JToken>("user_info"));
    }

    public MLeaderboardCell(MProfile profile, int rank){
        this.profile = profile;
        this.rank = rank;
    }

    public int rank { get; set; }

    public MProfile profile { get; set; }

    /// <summary>
    /// Makes a shallow copy: the new cell shares the same MProfile instance.
    /// </summary>
    public MLeaderboardCell Clone()
    {
        return new MLeaderboardCell(this.profile,this.rank);
    }
}
