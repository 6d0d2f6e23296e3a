// The game server stand-in (not the real server): a control path, not one the game calls. GET drop?user=<user id
// or nickname> closes that player's WebSocket session, as a lost connection would, e.g. curl http://127.0.0.1:7979/drop?user=Alice
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public static partial class Http
    {
        // GET drop?user= -> {dropped:true}; error not_online when the player has no open session
        static JToken drop(Request r)
        {
            if (!Endpoint.Drop(r["user"] ?? ""))
                throw new Refusal("not_online");
            r.Note = " " + r["user"];
            return new JObject { ["dropped"] = true };
        }
    }
}
