// The game server stand-in (not the real server): dropping a player's WebSocket session, as a server that loses
// or ends the connection would (job A7: the client reconnects and logs in again). Used by Http.Sessions.cs.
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
    }
}
