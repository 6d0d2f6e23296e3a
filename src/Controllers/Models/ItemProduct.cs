/*
 * A shop item built from a server JSON token. The id and title are taken as is, while cost,
 * cost_type, is_vip and level_limit pass through SharedTransformers into an int, a Currency, a
 * bool and an int.
 */
using static SPConstants;
using Newtonsoft.Json.Linq;

public class ItemProduct
{
    public ItemProduct(JToken data)
    {
        Id = data.Value<string>("id");
        Title = data.Value<string>("title");
        Cost = SharedTransformers.TransformUndefined<int>(data.Value<JToken>("cost"));
        Currency = SharedTransformers.TransformCurrency(data.Value<string>("cost_type"));
        IsVip = SharedTransformers.TransformUndefined<bool>(data.Value<JToken>("is_vip"));
        LevelLimit = SharedTransformers.TransformUndefined<int>(data.Value<JToken>("level_limit"));
    }

    public string Id { get; set; }
    public string Title { get; set; }
    public int Cost { get; set; }
    public Currency Currency { get; set; }
    public bool IsVip { get; set; }
    public int LevelLimit { get; set; }
}
