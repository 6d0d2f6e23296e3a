/*
 * Builds leaderboard cells from a JSON array into leagueData, then copies up to the first three of
 * them into a fixed top3 array of three slots.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class MTop100 : BaseModel
{
    public MTop100(JToken data)
    {
        JArray jarray = data.Value<JArray>();
        leagueData = new MLeaderboardCell[jarray.Count];
        for (int i = 0; i < jarray.Count; i++)
        {
            leagueData[i] = new MLeaderboardCell(jarray[i]);
        }

        top3 = new MLeaderboardCell[3];
        // The loop stops after index 2. With fewer than three cells, the remaining top3 slots stay
        // null.
        for (int i = 0; i < leagueData.Length; i++)
        {
            top3[i] = leagueData[i];
            if (i == 2)
            {
                break;
            }
        }
    }

    public MLeaderboardCell[] leagueData { get; set; }
    public MLeaderboardCell[] top3 { get; set; }
}
