/*
 * Carries the data for a turn that timed out, read from a JSON token: seat, turn, card and update
 * time. CommandType, TrickWinnerSide and AvailableCards are not filled by the constructor and stay
 * at their defaults until assigned elsewhere.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static SPConstants;

public class MTimeOutTurnData : BaseModel
{
    public MTimeOutTurnData(JToken mTimeOutTurnData)
    {
        Seat = mTimeOutTurnData.Value<int>("seat");
        Card = mTimeOutTurnData.Value<JToken>("card").TransformUndefinedToBaseModel<MCard>();
        Turn = mTimeOutTurnData.Value<int>("turn");
        UpdatedAt = SharedTransformers.TransformLong(mTimeOutTurnData.Value<JValue>("updated_at"));
    }

    public int Seat { get; set; }
    public PlayCommandType CommandType { get; set; }
    public MCard Card { get; set; }
    public int TrickWinnerSide { get; set; }
    public int Turn { get; set; }
    public long UpdatedAt { get; set; }
    public List<MCard> AvailableCards { get; set; }
}
