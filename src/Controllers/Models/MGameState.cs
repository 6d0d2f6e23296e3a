/*
 * The room, table, bet and playing flag of a profile's game state, filled from a JSON token by
 * SetData.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

[System.Serializable]
public class MGameState : BaseModel
{
    public MGameState()
    {
    }

    public int RoomId { get; set; }
    public int TableId { get; set; }
    public int Bet { get; set; }
    public bool IsPlaying { get; set; }

    public override void SetData(JToken gameStateToken)
    {
        Map(gameStateToken);
    }

    private void Map(JToken gameStateToken)
    {
        JObject gameStateData = gameStateToken.Value<JObject>();
        // room_id and table_id are read directly as ints, without a transformer or fallback.
        RoomId = gameStateData.Value<int>("room_id");
        TableId = gameStateData.Value<int>("table_id");
        Bet = SharedTransformers.TransformInt(gameStateData.Value<JValue>("bet"), 0);
        IsPlaying = SharedTransformers.TransformUndefined<bool>(gameStateData.Value<JToken>("is_playing"));
    }

    public bool IsInSameTableByGameState(MGameState other)
    {
        if (other == null)
        {
            return false;
        }
        // Both ids must match: room 3 table 7 against room 3 table 8 gives false, and a null other
        // gives false.
        return RoomId == other.RoomId && TableId == other.TableId;
    }
}
