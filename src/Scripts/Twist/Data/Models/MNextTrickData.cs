/*
 * MNextTrickData unpacks a next-trick message: the last play (seat, command type, card), trick
 * winner side, turn, update time and playable cards. The card goes through
 * TransformUndefinedToBaseModel and updated_at through TransformLong.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

public class MNextTrickData : BaseModel
{
    public int              Seat { get; set; }
    public SPConstants.PlayCommandType   CommandType { get; set; }
    public MCard            Card { get; set; }
    public int              TrickWinnerSide { get; set; }
    public int              Turn { get; set; }
    public long             UpdatedAt { get; set; }
    public List<MCard>      AvailableCards { get; set; }

    public MNextTrickData(JToken mNextTrickData)
    {
        Seat             = mNextTrickData.Value<int>("seat");
        CommandType      = SharedTransformers.TransformCommandType(mNextTrickData.Value<string>("type"));
        Card             = SharedTransformers.TransformUndefinedToBaseModel<MCard>(mNextTrickData.Value<JToken>("card"));
        TrickWinnerSide  = mNextTrickData.Value<int>("trick_winner_side");
        Turn             = mNextTrickData.Value<int>("turn");
        UpdatedAt        = SharedTransformers.TransformLong(mNextTrickData.Value<JValue>("updated_at"));

        JArray availableCards = mNextTrickData.Value<JArray>("available_cards");
        // AvailableCards stays null when Value<JArray> yields null; an empty array gives an empty
        // list instead, and each element becomes a new MCard.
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
