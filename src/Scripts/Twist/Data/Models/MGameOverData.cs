/*
 * MGameOverData unpacks the end-of-game message: the last play (seat, command type, card), trick
 * and overall winners, vault, table state, turn, game type and the full table. Unlike most models
 * here it does not derive from BaseModel. String fields become enums through SharedTransformers,
 * and card and table go through TransformUndefinedToBaseModel.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

public class MGameOverData
{
    public int           Seat { get; set; }
    public SPConstants.PlayCommandType CommandType { get; set; }
    public MCard         Card { get; set; }
    public int           TrickWinnerSide { get; set; }
    public int           Vault { get; set; }
    public SPConstants.TableState TableState { get; set; }
    public int           Turn { get; set; }

    public string        WinnerTeam { get; set; }
    public int           WinnerSide { get; set; }
    public MTable        Table { get; set; }
    /// <summary>
    /// GameType is a public field, unlike the other members, which are properties.
    /// </summary>
    public SPConstants.GameType GameType;
    public MGameOverData(JToken mGameOverData)
    {
        Seat             = mGameOverData.Value<int>("seat");
        CommandType      = SharedTransformers.TransformCommandType(mGameOverData.Value<string>("type"));
        Card             = SharedTransformers.TransformUndefinedToBaseModel<MCard>(mGameOverData.Value<JToken>("card"));
        TrickWinnerSide  = mGameOverData.Value<int>("trick_winner_side");
        Vault            = mGameOverData.Value<int>("vault");
        // TransformStatus's result is cast to TableState, so that enum's underlying values have to
        // match what TransformStatus returns.
        TableState       = (SPConstants.TableState)SharedTransformers.TransformStatus(mGameOverData.Value<string>("status"));
        Turn             = mGameOverData.Value<int>("turn");
        WinnerSide       = mGameOverData.Value<int>("winner_side");
        WinnerTeam       = SharedTransformers.TransformString(mGameOverData.Value<string>("winner_team"));
        GameType         = SharedTransformers.TransformGameType(mGameOverData.Value<string>("game_type"));
        Table            = SharedTransformers.TransformUndefinedToBaseModel<MTable>(mGameOverData.Value<JToken>("table"));
    }
}
