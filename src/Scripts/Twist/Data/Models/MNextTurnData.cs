/*
 * MNextTurnData unpacks a next-turn message: seat, turn, the last card and command type, update
 * time and playable cards. The card goes through TransformUndefinedToBaseModel, and the command
 * type string becomes an enum.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

public class MNextTurnData : BaseModel
{
    public int              Seat { get; set; }
    public SPConstants.PlayCommandType   CommandType { get; set; }
    public MCard            Card { get; set; }
    public int              Turn { get; set; }
    public long             UpdatedAt { get; set; }
    public List<MCard>      AvailableCards { get; set; }

    public MNextTurnData(JToken mNextTurnData)
    {
        Seat        = mNextTurnData.Value<int>("seat");
        UpdatedAt   = mNextTurnData.Value<int>("updated_at");
        Turn        = mNextTurnData.Value<int>("turn");
        Card        = SharedTransformers.TransformUndefinedToBaseModel<MCard>(mNextTurnData.Value<JToken>("card"));
        CommandType = SharedTransformers.TransformCommandType(mNextTurnData.Value<string>("type"));
        // This second assignment replaces the Value<int> read made above, so UpdatedAt ends up
        // holding TransformLong's result.
        UpdatedAt   = SharedTransformers.TransformLong(mNextTurnData.Value<JValue>("updated_at"));

        JArray availableCards = mNextTurnData.Value<JArray>("available_cards");
        // AvailableCards stays null when Value<JArray> yields null; an empty array gives an empty
        // list instead.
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
