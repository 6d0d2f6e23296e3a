/*
 * Builds an invitation from a JSON token by reading the bet, the game type string and a nested
 * sender profile. Both the data constructor and SetData run the same mapping.
 */
using Newtonsoft.Json.Linq;

public class TableInvitation: BaseModel
{
    public TableInvitation()
    {
    }

	public TableInvitation(JToken data)
    {
        Map(data);
    }

    public int Bet { get; set; }
    public string GameType { get; set; }
    public MProfile Sender { get; set; }


	public override void SetData(JToken data)
    {
        Map(data);
	}

	void Map(JToken data)
    {
        Bet = data.Value<int>("bet");
        GameType = data.Value<string>("game_type");
        Sender = new MProfile(data.Value<JToken>("sender"));
	}   
}
