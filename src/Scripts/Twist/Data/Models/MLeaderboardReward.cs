/*
 * Describes a leaderboard reward for a league and rank, with its amount and reward type. The token
 * constructor and SetData share Map, so an instance can be refilled.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[System.Serializable]
public class MLeaderboardReward : BaseModel
{
    public MLeaderboardReward()
    {
        
    }

    public MLeaderboardReward(JToken data)
    {
        Map(data);
    }

    public int League {get; set;}
    public int Rank {get; set;}
    public SPConstants.PotRewardType RewardType {get; set;}
    public int Reward {get; set;}

    public override void SetData(JToken data)
    {
        Map(data);
    }
    private void Map(JToken data)
    {
        League      = SharedTransformers.TransformUndefined<int>(data.Value<JToken>("league"));
        Rank        = SharedTransformers.TransformUndefined<int>(data.Value<JToken>("rank"));
        Reward      = SharedTransformers.TransformUndefined<int>(data.Value<JToken>("reward"));
        // reward_type is read as a string and mapped to PotRewardType, while the numeric fields go
        // to TransformUndefined as raw tokens.
        RewardType  = SharedTransformers.TransformPotRewardType(data.Value<string>("reward_type"));
    }
}
