/*
 * Builds a purchase result from a JSON token. It always reads the type, delta and product id, and
 * then reads only the fields that belong to that purchase type. Fields that belong to other types
 * keep their zero or null defaults, so readers should check Type before using any other field.
 */
using static SPConstants;
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class MPurchaseData
{
    public MPurchaseData(JToken data)
    {
        Type = SharedTransformers.TransformSectionType(data.Value<string>("type"));
        DeltaAmount = SharedTransformers.TransformInt(data.Value<JValue>("delta"), 0);
        ProductId = data.Value<string>("product_id");
        // Any type that is not listed here leaves only Type, DeltaAmount and ProductId set.
        switch (Type)
        {
            case SectionType.Gem:
                Gem = data.Value<int>("gem");
                CorrelationId = data.Value<string>("corr_id");
                break;
            case SectionType.Coin:
                Gem = data.Value<int>("gem");
                Coin = data.Value<int>("coin");
                break;
            case SectionType.Pot:
                Gem = data.Value<int>("gem");
                // The raw integer is cast straight to the enum, so a number with no named PotType
                // member is still stored.
                PotType = (PotType)data.Value<int>("pot_type");
                break;
            case SectionType.Vip:
                // Vip, Item and Campaign read coin and gem through TransformInt with 0 as the
                // second argument, while Gem, Coin and Pot read them with Value<int> directly.
                Coin = SharedTransformers.TransformInt(data.Value<JValue>("coin"), 0);
                Gem = SharedTransformers.TransformInt(data.Value<JValue>("gem"), 0);
                CorrelationId = SharedTransformers.TransformString(data.Value<string>("corr_id"));
                VIPEndsAt = data.Value<long>("vip_ends_at");
                break;
            case SectionType.Item:
                Gem = SharedTransformers.TransformInt(data.Value<JValue>("gem"), 0);
                Coin = SharedTransformers.TransformInt(data.Value<JValue>("coin"), 0);
                DeltaGem = SharedTransformers.TransformInt(data.Value<JValue>("delta_gem"), 0);
                DeltaCoin = SharedTransformers.TransformInt(data.Value<JValue>("delta_coin"), 0);
                // Each element of the content array is converted with Convert.ToInt32 in array
                // order into a list built fresh on each parse.
                JArray array = data.Value<JArray>("content");
                Contents = new List<int>();
                for (int i = 0; i < array.Count; i++)
                {
                    Contents.Add(Convert.ToInt32(array[i]));
                }
                break;
            case SectionType.Campaign:
                Coin = SharedTransformers.TransformInt(data.Value<JValue>("coin"), 0);
                Gem = SharedTransformers.TransformInt(data.Value<JValue>("gem"), 0);
                Campaign = new Campaign(data.Value<JToken>("campaign"));
                break;
        }
    }

    public SectionType Type { get; set; }
    public int DeltaAmount { get; set; }
    public string CorrelationId { get; set; }
    public int Coin { get; set; }
    public int Gem { get; set; }
    public int DeltaCoin { get; set; }
    public int DeltaGem { get; set; }
    public PotType PotType { get; set; }
    public long VIPEndsAt { get; set; }
    public Campaign Campaign { get; set; }
    public string ProductId { get; set; }
    public List<int> Contents { get; set; }
}
