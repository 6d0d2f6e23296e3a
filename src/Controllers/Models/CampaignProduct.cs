/*
 * One reward inside a campaign: its "type" is read through TransformPotRewardType and its "amount"
 * as an int.
 */
using static SPConstants;
using Newtonsoft.Json.Linq;

public class CampaignProduct
{
    public CampaignProduct(JToken data)
    {
        CampaignRewardType = SharedTransformers.TransformPotRewardType(data.Value<string>("type"));
        Amount = SharedTransformers.TransformUndefined<int>(data.Value<JToken>("amount"));
    }

    public PotRewardType CampaignRewardType { get; set; }
    public int Amount { get; set; }
}
