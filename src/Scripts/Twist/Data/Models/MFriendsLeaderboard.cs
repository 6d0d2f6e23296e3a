/*
 * Builds a friends leaderboard from the friends_leaderboard array, ranking entries by array
 * position so the first entry gets rank 1, and copies the first three into top3.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class MFriendsLeaderboard : BaseModel
{
    public MLeaderboardCell[] leagueData { get; set; }

    public MLeaderboardCell[] top3 { get; set; }

    public MFriendsLeaderboard(JToken data)
    {
        JArray mdLeaderboardCellData = data.Value<JArray>("friends_leaderboard");
        leagueData = new MLeaderboardCell[mdLeaderboardCellData.Count];
        for (int i = 0; i < mdLeaderboardCellData.Count; i++)
        {
            MProfile profile = new MProfile(mdLeaderboardCellData[i]);
            leagueData[i] = new MLeaderboardCell(profile,i+1);
        }

        // top3 always has three slots; with fewer than three friends the later slots stay null,
        // and the break at index 2 stops copying after the third entry.
        top3 = new MLeaderboardCell[3];
        for (int j = 0; j < leagueData.Length; j++)
        {
            this.top3[j] = this.leagueData[j];
            if(j == 2)
            {
                break;
            }
        }
    }
}
