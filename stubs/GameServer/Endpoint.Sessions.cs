// The game server stand-in (not the real server): dropping a player's WebSocket session, as a server that loses
// or ends the connection would (the client reconnects and logs in again). Used by Http.Sessions.cs.
// And the device's push token (register_gcm, register_apns), kept on the player.
using Newtonsoft.Json.Linq;
using WebSocketSharp;

namespace GameServer
{
    public partial class Endpoint
    {
        /// Closes the session of a logged-in player (by user id or nickname); false when none is open.
        public static bool Drop(string who)
        {
            Player p = ServerState.ById(who) ?? ServerState.Players.Find(x => x.Name == who);
            Endpoint session;
            if (p == null || !Online.TryGetValue(p.Id, out session))
                return false;
            Online.Remove(p.Id);
            session.Context.WebSocket.CloseAsync(CloseStatusCode.Away, "dropped");
            return true;
        }

        // {reg_id} (FCM) -> no reply (the game reads none)
        void register_gcm(JObject d)
        {
            Me.PushToken = d.Value<string>("reg_id");
            _note += " ok " + Me.PushToken;
        }

        // {device_token} (APNS) -> no reply
        void register_apns(JObject d)
        {
            Me.PushToken = d.Value<string>("device_token");
            _note += " ok " + Me.PushToken;
        }
    }
}
