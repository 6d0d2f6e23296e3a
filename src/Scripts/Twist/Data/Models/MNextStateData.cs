/*
 * MNextStateData unpacks a table state change: seat, bid, turn, trump, maximum bid, table state,
 * update time and playable cards. status becomes a TableState by casting the result of
 * TransformStatus, and updated_at goes through TransformLong.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class MNextStateData : BaseModel
{
    public int              Seat { get; set; }
    public int              Bid { get; set; }
    public int              Turn { get; set; }
    public int              Trump { get; set; }
    public int              MaxBid { get; set; }
    public SPConstants.TableState   TableState { get; set; }
    public long             UpdatedAt { get; set; }
    public List<MCard>      AvailableCards { get; set; }

    public MNextStateData(JToken mNextStateData)
    {
        Seat          = mNextStateData.Value<int>("seat");
        Bid           = mNextStateData.Value<int>("bid");
        Turn          = mNextStateData.Value<int>("turn");
        Trump         = mNextStateData.Value<int>("trump");
        MaxBid        = mNextStateData.Value<int>("max_bid");
        TableState    = (SPConstants.TableState)SharedTransformers.TransformStatus(mNextStateData.Value<string>("status"));
        UpdatedAt     = SharedTransformers.TransformLong(mNextStateData.Value<JValue>("updated_at"));


        JArray availableCards = mNextStateData.Value<JArray>("available_cards");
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
