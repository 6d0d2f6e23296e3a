/*
 * Holds a bidding update: seat, bid, turn, maximum bid and update time.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

public class MNextBiddingData : BaseModel
{
    public MNextBiddingData(JToken mNextBiddingData)
    {
        Seat = mNextBiddingData.Value<int>("seat");
        Bid = mNextBiddingData.Value<int>("bid");
        Turn = mNextBiddingData.Value<int>("turn");
        // updated_at is passed as a JValue to TransformLong instead of being read with
        // Value<long>.
        UpdatedAt = SharedTransformers.TransformLong(mNextBiddingData.Value<JValue>("updated_at"));
        MaxBid = mNextBiddingData.Value<int>("max_bid");
    }

    public int     Seat { get; set; }
    public int     Bid { get; set; }
    public int     Turn { get; set; }
    public long    UpdatedAt { get; set; }
    public int     MaxBid { get; set; }
}
