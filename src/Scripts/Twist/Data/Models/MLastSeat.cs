/*
 * Records the table, room, seat and bet of a player's last seat, filled from a token by the
 * constructor or by SetData through the same Map.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

[System.Serializable]
public class MLastSeat : BaseModel
{
    public MLastSeat()
    {
        
    }

    public MLastSeat(JToken lastSeatToken)
    {
        Map(lastSeatToken);
    }

    public int TableId { get; set; }
    public int RoomId { get; set; }
    public int Seat { get; set; }
    public long Bet { get; set; }

    public override void SetData(JToken lastSeatToken){
        Map(lastSeatToken);
    }

    private void Map(JToken lastSeatToken)
    {
        JObject lastSeatData = lastSeatToken.Value<JObject>();
        TableId = lastSeatData.Value<int>("table_id");
        RoomId = lastSeatData.Value<int>("room_id");
        Seat = lastSeatData.Value<int>("seat");
        // bet is read with Value<int> and then widened to long.
        Bet = lastSeatData.Value<int>("bet");
    }
}
