/*
 * Reads whether a chat may start: can_chat kept as a raw string, plus a reason string.
 */
using Newtonsoft.Json.Linq;


public class MChatSessionInfo
{
	#region Public Variables

	public MChatSessionInfo(JToken data)
    {
        this.canChat = data.Value<string>("can_chat");
        this.reason = data.Value<string>("reason");
	}

    public MChatSessionInfo()
    {
    }

    public string canChat { get; set; }

    public string reason { get; set; }

    #endregion
}
