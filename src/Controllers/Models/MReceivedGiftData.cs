/*
 * A received gift: the sender becomes an MProfile, which stays empty when "sender" is missing,
 * plus the recipient id and the item.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

public class MReceivedGiftData : BaseModel
{
    public MReceivedGiftData(JToken giftData)
    {
        Sender = new MProfile(giftData.Value<JToken>("sender"));
        ToId = giftData.Value<string>("to_id");
        Item = SharedTransformers.TransformUndefinedToBaseModel<MItem>(giftData.Value<JToken>("item"));
    }

    public MProfile Sender { get; set; }
    public string ToId { get; set; }
    public MItem Item { get; set; }
}
