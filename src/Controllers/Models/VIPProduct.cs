/*
 * Maps one VIP product from JSON. Cost, amount, currency and amount type go through
 * SharedTransformers, the title key is looked up in the LocalizationManager singleton, and each
 * bonuses element becomes a VIPBonus.
 */
using static SPConstants;
using System.Collections.Generic;
using BaseClasses;
using Newtonsoft.Json.Linq;

public class VIPProduct
{
    public VIPProduct(JToken data)
    {
        // Id is read raw, not through a transformer, so it is null when the key is missing.
        Id = data.Value<string>("id");
        Cost = SharedTransformers.TransformUndefined<int>(data.Value<JToken>("cost"));
        Currency = SharedTransformers.TransformCurrency(data.Value<string>("cost_type"));
        Amount = SharedTransformers.TransformUndefined<int>(data.Value<JToken>("amount"));
        VIPAmountType = SharedTransformers.TransformVIPAmountType(data.Value<string>("amount_type"));
        string title = data.Value<string>("title");
        // A missing title gives an empty string without asking the LocalizationManager.
        Title = title == null ? string.Empty : Singleton<LocalizationManager>.instance.GetLocalizedValue(title);
        Bonuses = new List<VIPBonus>();
        JArray array = data.Value<JArray>("bonuses");
        if (array != null)
        {
            for (int i = 0; i < array.Count; i++)
            {
                Bonuses.Add(new VIPBonus(array[i]));
            }
        }
    }

    public string Id { get; set; }
    public int Cost { get; set; }
    public Currency Currency { get; set; }
    public int Amount { get; set; }
    public VIPAmountType VIPAmountType { get; set; }
    public string Title { get; set; }
    /// <summary>
    /// The constructor never sets LocalizedTitle or LocalizedPrize, so they start null.
    /// </summary>
    public string LocalizedTitle { get; set; }
    public string LocalizedPrize { get; set; }
    public List<VIPBonus> Bonuses { get; set; }
}
