/*
 * Maps one VIP bonus: the type string becomes a PotRewardType, and amount is read through
 * TransformUndefined<int>.
 */
using static SPConstants;
using Newtonsoft.Json.Linq;

public class VIPBonus
{
    public VIPBonus(JToken data)
    {
        BonusRewardType = SharedTransformers.TransformPotRewardType(data.Value<string>("type"));
        Amount = SharedTransformers.TransformUndefined<int>(data.Value<JToken>("amount"));
    }

    public PotRewardType BonusRewardType { get; set; }
    public int Amount { get; set; }
}
