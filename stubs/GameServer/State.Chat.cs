// The game server stand-in (not the real server): the private conversations between two players and the chat of
// each table, kept in memory; a message in the keys of MChatMsg, a conversation in those of MChatSession.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    /// A private conversation: the one who wrote first (From) waits until the other (To) accepts or replies.
    public class ChatSession
    {
        public Player From;
        public Player To;
        public bool Accepted;
        public long CreatedAt = ServerState.Now();
        public readonly List<JObject> Messages = new List<JObject>();          // oldest first
        public readonly Dictionary<string, string> LastRead = new Dictionary<string, string>();

        public Player Other(Player me) { return me == From ? To : From; }
    }

    public static partial class ServerState
    {
        // the same values as the parameters reply (Http.Parameters)
        public const int MinLevelForPrivateChat = 1;
        public const int MinLevelForTableChat = 1;
        public const int DailyActiveSessionLimit = 20;
        public const int ChatPageSize = 10;

        public static readonly List<ChatSession> ChatSessions = new List<ChatSession>();
        /// the chat of each table, by table id, oldest first
        public static readonly Dictionary<Table, List<JObject>> TableChats = new Dictionary<Table, List<JObject>>();
        static int _lastChatMsgId;

        /// Both at one table (seated or watching).
        public static bool AtSameTable(Player a, Player b)
        {
            Table table = TableOf(a);
            return table != null && table == TableOf(b);
        }

        public static bool IsVip(Player p)
        {
            return p.VipEndsAt > Now();
        }

        public static ChatSession SessionOf(Player a, Player b)
        {
            return ChatSessions.FirstOrDefault(s => (s.From == a && s.To == b) || (s.From == b && s.To == a));
        }

        /// MChatMsg's keys; user_info is the sender's profile.
        public static JObject ChatMsg(Player from, Player to, string type, string body, int emojiId, int msgId)
        {
            return new JObject
            {
                ["id"] = (++_lastChatMsgId).ToString(),
                ["msg_id"] = msgId,
                ["from_id"] = from.Id,
                ["to_id"] = to?.Id,
                ["created_at"] = Now(),
                ["body"] = body ?? "",
                ["emoji_id"] = emojiId,
                ["type"] = type,
                ["user_info"] = from.Profile(),
            };
        }

        /// A page of messages, newest first, older than beforeId (all when null).
        public static JArray Page(List<JObject> messages, string beforeId)
        {
            int end = messages.Count;
            if (!string.IsNullOrEmpty(beforeId))
                end = messages.FindIndex(m => m.Value<string>("id") == beforeId);
            if (end < 0) end = 0;
            return new JArray(messages.Take(end).Reverse().Take(ChatPageSize).Select(m => m.DeepClone()));
        }
    }
}
