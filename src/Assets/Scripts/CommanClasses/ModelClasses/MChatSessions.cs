/*
 * Parses a JSON array into MChatSession objects in array order; unlike MChatMessages it does not
 * reverse them.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

public class MChatSessions : BaseModel
{
	public MChatSessions(JToken data)
    {
        JArray _chatSessionsJT = data.Value<JArray>();

		this.chatSessions = new List<MChatSession> ();

        for (int i = 0; i < _chatSessionsJT.Count; i++) 
        {
            chatSessions.Add (new MChatSession (_chatSessionsJT[i]));
        }
	}
    public MChatSessions()
    {
    }

    public List<MChatSession> chatSessions { get; set; }
}
