/*
 * MNextRoundData unpacks a next-round message: the last play (seat, command type, card), trick
 * winner side, the full table, the update time and the cards that can be played. Card and table go
 * through TransformUndefinedToBaseModel, and updated_at goes through TransformLong. The playable
 * cards are built into a list only when the payload carries an array for them.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

public class MNextRoundData : BaseModel
{
    public int              Seat { get; set; }
    public SPConstants.PlayCommandType   CommandType { get; set; }
    public MCard            Card { get; set; }
    public int              TrickWinnerSide { get; set; }
    public MTable           Table { get; set; }
    public long             UpdatedAt { get; set; }
    public List<MCard>      AvailableCards { get; set; }

    public MNextRoundData(JToken mNextRoundData)
    {
        Seat             = mNextRoundData.Value<int>("seat");
        CommandType      = SharedTransformers.TransformCommandType(mNextRoundData.Value<string>("type"));
        Card             = SharedTransformers.TransformUndefinedToBaseModel<MCard>(mNextRoundData.Value<JToken>("card"));
        TrickWinnerSide  = mNextRoundData.Value<int>("trick_winner_side");
        Table            = SharedTransformers.TransformUndefinedToBaseModel<MTable>(mNextRoundData.Value<JToken>("table"));
        UpdatedAt        = SharedTransformers.TransformLong(mNextRoundData.Value<JValue>("updated_at"));

        JArray availableCards = mNextRoundData.Value<JArray>("available_cards");
        // AvailableCards stays null when Value<JArray> yields null, while an empty array gives an
        // empty list, so consumers have to tell the two apart.
        if (availableCards != null)
        {
            // Capacity is preset to the array count, and each entry becomes a new MCard.
            AvailableCards = new List<MCard>(availableCards.Count);
            for (int i = 0; i < availableCards.Count; i++)
            {
                AvailableCards.Add(new MCard(availableCards[i]));
            }
        }
    }
}
