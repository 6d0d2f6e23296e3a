/*
 * Builds a shop campaign from a server JSON token. The id is read as is, the other fields pass
 * through SharedTransformers, and each entry of the optional contents array becomes a
 * CampaignProduct.
 */
using static SPConstants;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class Campaign
{
    public Campaign(JToken data)
    {
        CampaignId = data.Value<string>("campaign_id");
        ProductId = SharedTransformers.TransformString(data.Value<string>("product_id"));
        Cost = SharedTransformers.TransformUndefined<int>(data.Value<JToken>("cost"));
        Currency = SharedTransformers.TransformCurrency(data.Value<string>("cost_type"));
        // The fallbacks differ: a missing discount reads 0, while a missing extra_pot reads -1.
        Discount = SharedTransformers.TransformInt(data.Value<JValue>("discount"), 0);
        EndsAt = SharedTransformers.TransformLong(data.Value<JValue>("ends_at"));
        ImageURL = SharedTransformers.TransformString(data.Value<string>("img_url"));
        ExtraPot = SharedTransformers.TransformInt(data.Value<JValue>("extra_pot"), -1);
        // Contents is always a list, left empty when the token has no contents array.
        Contents = new List<CampaignProduct>();
        JArray array = data.Value<JArray>("contents");
        if (array != null)
        {
            for (int i = 0; i < array.Count; i++)
            {
                Contents.Add(new CampaignProduct(array[i]));
            }
        }
    }

    public string CampaignId { get; set; }
    public string ProductId { get; set; }
    public int Cost { get; set; }
    public Currency Currency { get; set; }
    public int Discount { get; set; }
    public long EndsAt { get; set; }
    public string ImageURL { get; set; }
    public int ExtraPot { get; set; }
    /// <summary>
    /// LocalizedTitle and LocalizedPrize are not filled from the token; they stay null unless
    /// assigned after construction.
    /// </summary>
    public string LocalizedTitle { get; set; }
    public string LocalizedPrize { get; set; }
    public List<CampaignProduct> Contents { get; set; }
}
