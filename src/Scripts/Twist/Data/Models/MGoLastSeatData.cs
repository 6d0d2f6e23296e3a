/*
 * Builds a seat model from a JSON token: "table" becomes an MTable via SharedTransformers, and
 * each "available_cards" item becomes an MCard, kept in order.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

public class MGoLastSeatData : BaseModel
{
    public MTable        Table { get; set; }
    public List<MCard>   AvailableCards { get; set; }
    public MGoLastSeatData(JToken mGoLastSeatData)
    {
        Table = SharedTransformers.TransformUndefinedToBaseModel<MTable>(mGoLastSeatData.Value<JToken>("table"));

        JArray availableCards = mGoLastSeatData.Value<JArray>("available_cards");
        // Without an available_cards array, AvailableCards stays null, not an empty list.
        if (availableCards != null)
        {
            AvailableCards = new List<MCard>(availableCards.Count);
            for (int i = 0; i < availableCards.Count; i++)
            {
                AvailableCards.Add(new MCard(availableCards[i]));
            }
        }
    }
}
