/*
 * Builds a league leaderboard: end time, league number, the full list of ranked cells and a
 * separate top-three list. Each cell takes its rank and profile from its own token, so ranks and
 * the top three come from the payload rather than from array position.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

public class MLeaderboard : BaseModel
{
    public long endsAt { get; set; }

    public int league { get; set; }

    public MLeaderboardCell [] leagueData { get; set; }

    public MLeaderboardCell [] top3 { get; set; }

    public MLeaderboard(JToken data)
    {
        endsAt = data.Value<long>("ends_at");
        league = data.Value<int>("league");

        JArray mLeagueLeaderboardCellJA = data.Value<JArray>("league_data");
        leagueData = new MLeaderboardCell[mLeagueLeaderboardCellJA.Count];
        for (int i = 0; i < mLeagueLeaderboardCellJA.Count; i++){
            leagueData[i] = new MLeaderboardCell(mLeagueLeaderboardCellJA[i]);
        }

        JArray mLTopThreeCellJA = data.Value<JArray>("top_three");
        // top3 is sized from the top_three array, so its length follows the payload and is not
        // fixed at three.
        top3 = new MLeaderboardCell[mLTopThreeCellJA.Count];
        for (int i = 0; i < mLTopThreeCellJA.Count; i++){
            top3[i] = new MLeaderboardCell(mLTopThreeCellJA[i]);
        }
    }
}
