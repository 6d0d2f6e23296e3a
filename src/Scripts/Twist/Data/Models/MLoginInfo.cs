/*
 * Json.NET targets for login responses: MLoginBanInfo carries a ban end time and a server
 * timestamp, and MLoginInfo carries the user id, session key and server timestamp.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Purchasing;
using Newtonsoft.Json.Converters;

public class MLoginBanInfo  {
	public MLoginBanInfo () {}
    [JsonProperty("ends_at")]
    public long EndsAt{get; set;}

    [JsonProperty("timestamp")]
    public long ServerTimestamp{get; set;}
}
public class MLoginInfo  {
	public MLoginInfo () {}

    [JsonProperty("user_id")]
	public string Id{get; set;}

    /// <summary>
    /// The short JSON key sk maps to SessionKey.
    /// </summary>
    [JsonProperty("sk")]
    public string SessionKey{get; set;}

    [JsonProperty("timestamp")]
    public long ServerTimestamp{get; set;}
}
