/*
 * Results of claiming rewards. MBannerClaimData holds a single ClaimReward from reward_data plus
 * gem and coin values. ClaimData holds a list from the rewards array plus the same values.
 * ClaimReward holds state, reward, banner reward and currency.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

public class MBannerClaimData : BaseModel
{
    #region Properties

    public MBannerClaimData(JToken data)
    {

        Reward = new ClaimReward(data.Value<JToken>("reward_data"));
        Gem = data.Value<int>("gem");
        Coin = data.Value<int>("coin");
    }
    #endregion

    #region Properties

    public int Gem { get; set; }
    public int Coin { get; set; }
    public ClaimReward Reward { get; set; }

    #endregion
}
public class ClaimData
{
    #region Properties

    public ClaimData(JToken data)
    {
        Rewards = new List<ClaimReward>();
        // rewards must be an array; if it is absent, reading Count fails before gem and coin are
        // read.
        var arrayJT = data.Value<JArray>("rewards");
        for (int i = 0; i < arrayJT.Count; i++)
        {
            Rewards.Add(new ClaimReward(arrayJT[i]));
        }

        Gem = data.Value<int>("gem");
        Coin = data.Value<int>("coin");

    }
    #endregion

    #region Properties

    public int Gem { get; set; }
    public int Coin { get; set; }
    public List<ClaimReward> Rewards { get; set; }

    #endregion

}

public class ClaimReward
{
    #region Public Variables

    public ClaimReward(JToken data) 
    {
        State = data.Value<int>("state");
        Reward = data.Value<int>("reward");
        BannerReward = data.Value<int>("banner_reward");
        // The currency string is mapped to an SPConstants.Currency value by
        // SharedTransformers.TransformCurrency.
        Currency = SharedTransformers.TransformCurrency(data.Value<string>("currency"));
    }
    public int State { get; set; }
    public int Reward{ get; set; }
    public int BannerReward{ get; set; }
    public SPConstants.Currency Currency{ get; set; }
    #endregion
}
