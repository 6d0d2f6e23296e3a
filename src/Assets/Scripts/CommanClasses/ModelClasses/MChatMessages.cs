/*
 * Parses a JSON array of chat messages into MChatMsg objects, then reverses the list so the last
 * array element comes first.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class MChatMessages 
{
	#region Public Variables
	public List<MChatMsg> messages { get; set; }
	#endregion

	#region Constructor
	public MChatMessages (JToken data)
	{

		JArray _mChatMsgsJT = data.Value<JArray> ();

		this.messages = new List<MChatMsg> ();

        for (int i = 0; i < _mChatMsgsJT.Count; i++) 
        {
            this.messages.Add (new MChatMsg(_mChatMsgsJT[i]));
        }

        this.messages.Reverse();
	}
    #endregion

    public MChatMessages()
    {
    }
}
