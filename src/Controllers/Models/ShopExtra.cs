/*
 * Holds the shop's shared strings: the image and icon base URLs and the best-value and
 * most-popular labels. A C# null or JSON null token leaves all four null.
 */
using Newtonsoft.Json.Linq;

public class ShopExtra
{
    public ShopExtra(JToken data)
    {
        // JTokenType.Null covers an explicit "extra": null, which is a token and not a C# null.
        if (data == null || data.Type == JTokenType.Null)
        {
            return;
        }
        ImgBaseURL = SharedTransformers.TransformString(data.Value<string>("img_base_url"));
        IconBaseURL = SharedTransformers.TransformString(data.Value<string>("icon_base_url"));
        BestValue = SharedTransformers.TransformString(data.Value<string>("best_value"));
        MostPopular = SharedTransformers.TransformString(data.Value<string>("most_popular"));
    }

    public string ImgBaseURL { get; set; }
    public string IconBaseURL { get; set; }
    public string BestValue { get; set; }
    public string MostPopular { get; set; }
}
