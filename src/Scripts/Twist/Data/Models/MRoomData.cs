/*
 * Turns one room object from a server JSON reply into plain properties; the caller supplies the
 * room's position as index. The two min-max-ending settings go through TransformMinMaxEnding,
 * which keeps a missing or short array away from the MinMaxEnding JToken constructor.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

public class MRoomData : BaseModel
{
    public int roomId { get; set; }
    public string roomName { get; set; }
    public int userCount { get; set; }
    public int maxBet { get; set; }
    public int index { get; set; }
    public MinMaxEnding spadesTeamMinMaxEnding { get; set; }
    public MinMaxEnding auctionMinMaxEnding { get; set; }

    public MRoomData(JToken roomData, int roomIndex)
    {
        roomId = roomData.Value<int>("id");
        roomName = roomData.Value<string>("name");
        userCount = SharedTransformers.TransformInt(roomData.Value<JValue>("user_count"), 0);
        maxBet = SharedTransformers.TransformInt(roomData.Value<JValue>("max_bet"), 0);
        index = roomIndex;
        spadesTeamMinMaxEnding = TransformMinMaxEnding(roomData.Value<JToken>("spades_team_min_max_ending"));
        auctionMinMaxEnding = TransformMinMaxEnding(roomData.Value<JToken>("auction_min_max_ending"));
    }

    /// <summary>
    /// Null, anything other than an array, or an array with fewer than two elements (for example
    /// [100]) gives an empty MinMaxEnding.
    /// </summary>
    private static MinMaxEnding TransformMinMaxEnding(JToken data)
    {
        if (data == null || data.Type != JTokenType.Array || ((JArray)data).Count < 2)
        {
            return new MinMaxEnding();
        }
        return new MinMaxEnding(data);
    }
}
