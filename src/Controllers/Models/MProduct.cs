/*
 * Builds a shop product from a JSON token. Cost and currency go through shared transformers, and a
 * display title is composed from the amount and a localized title key. The constructor fills only
 * Id, Cost, Currency, Amount and Title; the other properties keep their defaults until they are
 * set elsewhere.
 */
using static SPConstants;
using BaseClasses;
using Newtonsoft.Json.Linq;

public class MProduct
{
    public MProduct(JToken data)
    {
        Id = data.Value<string>("id");
        Cost = SharedTransformers.TransformUndefined<int>(data.Value<JToken>("cost"));
        Currency = SharedTransformers.TransformCurrency(data.Value<string>("cost_type"));
        Amount = data.Value<int>("amount");
        Title = Amount.FormatTR() + " " + Singleton<LocalizationManager>.instance.GetLocalizedValue(data.Value<string>("title"));
        // This applies to English only: an amount above 1 gets an S appended to the title, so an
        // amount of 1 stays singular.
        if (Amount > 1 && UnityEngine.Application.systemLanguage == UnityEngine.SystemLanguage.English)
        {
            Title += "S";
        }
    }

    public string Id { get; set; }
    public int Cost { get; set; }
    public Currency Currency { get; set; }
    public int Amount { get; set; }
    public string LocalizedTitle { get; set; }
    public string LocalizedPrize { get; set; }
    public string Title { get; set; }
    public SectionType SectionType { get; set; }
    public int ItemId { get; set; }
}
