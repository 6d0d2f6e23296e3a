/*
 * Extra profile data holding only the VIP end time; a null or JSON-null token leaves VIPEndsAt at
 * 0.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

public class MProfileExtra : BaseModel
{
    public MProfileExtra(JToken extraData)
    {
        if (extraData == null || extraData.Type == JTokenType.Null)
        {
            return;
        }
        VIPEndsAt = SharedTransformers.TransformLong(extraData.Value<JValue>("vip_ends_at"));
    }

    public long VIPEndsAt { get; set; }
}
