// The game server stand-in (not the real server): the chat commands of WSAPI. Private messages go from one logged-in
// player to the other (chat_msg_received); a table message goes to everyone at the sender's table (received_table_msg).
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class Endpoint
    {
        // ---- table chat ----

        // {page} -> [MChatMsg] of my table, newest first (page 0 the latest); not at a table: error not_at_table
        void get_table_chat_msgs(JObject d)
        {
            Table table = ServerState.TableOf(Me);
            if (table == null)
                throw new Refusal("not_at_table");
            List<JObject> chat;
            if (!ServerState.TableChats.TryGetValue(table, out chat))
                chat = new List<JObject>();
            var page = new JArray(chat.AsEnumerable().Reverse().Skip(d.Value<int>("page") * ServerState.ChatPageSize).Take(ServerState.ChatPageSize).Select(m => m.DeepClone()));
            _result = " table " + table.Id + ": " + page.Count + " msgs";
            Reply(page);
        }

        // {type:"message", body} | {type:"quick_message", msg_id} | {type:"emoji", emoji_id}: no reply; everyone at the table,
        // the sender too, gets received_table_msg. Refused: not_at_table, empty_message, insufficient_xp (text below the
        // table chat level, not VIP)
        void send_table_chat_msg(JObject d)
        {
            Table table = ServerState.TableOf(Me);
            if (table == null)
                throw new Refusal("not_at_table");
            string type = d.Value<string>("type");
            if (type != "quick_message" && type != "emoji")
                type = "message";
            if (type == "message" && string.IsNullOrWhiteSpace(d.Value<string>("body")))
                throw new Refusal("empty_message");
            if (type == "message" && Me.Level < ServerState.MinLevelForTableChat && !ServerState.IsVip(Me))
                throw new Refusal("insufficient_xp");
            JObject msg = ServerState.ChatMsg(Me, null, type, type == "message" ? d.Value<string>("body") : "",
                type == "emoji" ? d.Value<int>("emoji_id") : 0, type == "quick_message" ? d.Value<int>("msg_id") : 0);
            List<JObject> chat;
            if (!ServerState.TableChats.TryGetValue(table, out chat))
                ServerState.TableChats[table] = chat = new List<JObject>();
            chat.Add(msg);
            _note += " table " + table.Id + " " + type + " " + msg.Value<string>("id") + " to " + table.Users.Count;
            foreach (Player p in table.Users)
                SendEvent(p.Id, "received_table_msg", msg);
        }

        // ---- private chat ----

        // -> [{participant_info: MProfile, last_msg: MChatMsg, first_msg_id, last_read_msg_id}], latest first
        void get_chat_sessions(JObject d)
        {
            var sessions = ServerState.ChatSessions.Where(s => (s.From == Me || s.To == Me) && s.Messages.Count > 0)
                .OrderByDescending(s => s.Messages.Last().Value<long>("id"));
            _result = " " + sessions.Count() + " sessions";
            Reply(new JArray(sessions.Select(s =>
            {
                string lastRead;
                s.LastRead.TryGetValue(Me.Id, out lastRead);
                return new JObject
                {
                    ["participant_info"] = s.Other(Me).Profile(),
                    ["last_msg"] = s.Messages.Last().DeepClone(),
                    ["first_msg_id"] = s.Messages[0]["id"],
                    ["last_read_msg_id"] = lastRead,
                };
            })));
        }

        // {participant_id} -> MChatSessionInfo {can_chat:"ok", reason: new_session|accepted_session|reply_to_continue}
        // or {can_chat:"error", reason: participant_not_found|blocked|insufficient_xp|same_table|waiting_opponent_response|
        // daily_active_session_limit_reached|not_vip}
        void get_chat_session_info(JObject d)
        {
            Player p = ServerState.ById(d.Value<string>("participant_id"));
            string reason = CannotChat(p);
            ChatSession s = reason == null ? ServerState.SessionOf(Me, p) : null;
            if (reason == null && s != null && !s.Accepted && s.From == Me)
                reason = "waiting_opponent_response";
            if (reason == null && s == null && !ServerState.IsVip(Me) && p.ChatConfig == "vip")
                reason = "not_vip";
            if (reason == null && s == null && SessionsStartedToday() >= ServerState.DailyActiveSessionLimit)
                reason = "daily_active_session_limit_reached";
            string ok = s == null ? "new_session" : s.Accepted ? "accepted_session" : "reply_to_continue";
            _result = " " + (reason ?? ok);
            Reply(new JObject { ["can_chat"] = reason == null ? "ok" : "error", ["reason"] = reason ?? ok });
        }

        /// Why Me cannot write to p at all, or null.
        string CannotChat(Player p)
        {
            if (p == null || p == Me)
                return "participant_not_found";
            if (Me.Blocked.Contains(p.Id) || p.Blocked.Contains(Me.Id))
                return "blocked";
            if (Me.Level < ServerState.MinLevelForPrivateChat && !ServerState.IsVip(Me))
                return "insufficient_xp";
            if (ServerState.AtSameTable(Me, p))
                return "same_table";
            return null;
        }

        int SessionsStartedToday()
        {
            return ServerState.ChatSessions.Count(s => s.From == Me && s.CreatedAt / 86400 == ServerState.Now() / 86400);
        }

        // {participant_id, before_msg_id?} -> [MChatMsg], newest first, one page
        void get_chat_session_msgs(JObject d)
        {
            Player p = ServerState.ById(d.Value<string>("participant_id"));
            ChatSession s = p == null ? null : ServerState.SessionOf(Me, p);
            JArray page = s == null ? new JArray() : ServerState.Page(s.Messages, d.Value<string>("before_msg_id"));
            _result = " " + page.Count + " msgs" + (d["before_msg_id"] != null ? " before " + d.Value<string>("before_msg_id") : "");
            Reply(page);
        }

        // {participant_id, msg_id} (no reply read)
        void set_last_read_msg_id(JObject d)
        {
            Player p = ServerState.ById(d.Value<string>("participant_id"));
            ChatSession s = p == null ? null : ServerState.SessionOf(Me, p);
            if (s != null)
                s.LastRead[Me.Id] = d.Value<string>("msg_id");
            _note += " " + d.Value<string>("msg_id");
        }

        // {participant_id, type: message|emoji, body, emoji_type, corr_id} -> MChatMsg; the participant gets chat_msg_received.
        // Refused: participant_not_found, blocked, insufficient_xp, same_table, not_vip (an emoji from a player who is not VIP),
        // empty_message, waiting_opponent_response (a second message before the other answers), daily_active_session_limit_reached
        void send_chat_msg(JObject d)
        {
            Player p = ServerState.ById(d.Value<string>("participant_id"));
            string type = d.Value<string>("type") == "emoji" ? "emoji" : "message";
            string reason = CannotChat(p);
            if (reason == null && type == "emoji" && !ServerState.IsVip(Me))
                reason = "not_vip";
            if (reason == null && type == "message" && string.IsNullOrWhiteSpace(d.Value<string>("body")))
                reason = "empty_message";
            ChatSession s = reason == null ? ServerState.SessionOf(Me, p) : null;
            if (reason == null && s == null && SessionsStartedToday() >= ServerState.DailyActiveSessionLimit)
                reason = "daily_active_session_limit_reached";
            if (reason == null && s != null && !s.Accepted && s.From == Me)
                reason = "waiting_opponent_response";
            if (reason != null)
                throw new Refusal(reason);
            if (s == null)
                ServerState.ChatSessions.Add(s = new ChatSession { From = Me, To = p });
            else
                s.Accepted = true; // the other one answers: the conversation goes on
            JObject msg = ServerState.ChatMsg(Me, p, type, type == "emoji" ? "" : d.Value<string>("body"), type == "emoji" ? d.Value<int>("emoji_type") : 0, 0);
            s.Messages.Add(msg);
            s.LastRead[Me.Id] = msg.Value<string>("id");
            _result = " to " + p.Id + " " + type + " " + msg.Value<string>("id");
            Reply(msg);
            SendEvent(p.Id, "chat_msg_received", msg);
        }

        // {participant_id} (no reply read)
        void accept_chat_session(JObject d)
        {
            Player p = ServerState.ById(d.Value<string>("participant_id"));
            ChatSession s = p == null ? null : ServerState.SessionOf(Me, p);
            if (s == null)
                throw new Refusal("not_found");
            if (s.To == Me)
                s.Accepted = true;
            Reply(new JObject { ["participant_id"] = p.Id });
        }

        // {participant_id}: the conversation ends for both
        void delete_chat_session(JObject d)
        {
            Player p = ServerState.ById(d.Value<string>("participant_id"));
            ChatSession s = p == null ? null : ServerState.SessionOf(Me, p);
            if (s == null)
                throw new Refusal("not_found");
            ServerState.ChatSessions.Remove(s);
            Reply(new JObject { ["participant_id"] = p.Id });
        }

        // {user_id} -> {user_id}
        void block(JObject d)
        {
            Player p = ServerState.ById(d.Value<string>("user_id"));
            if (p == null || p == Me)
                throw new Refusal("not_found");
            if (!Me.Blocked.Contains(p.Id))
                Me.Blocked.Add(p.Id);
            _result = " " + p.Id;
            Reply(new JObject { ["user_id"] = p.Id });
        }

        // {user_id} -> {user_id}
        void unblock(JObject d)
        {
            Player p = ServerState.ById(d.Value<string>("user_id"));
            if (p == null)
                throw new Refusal("not_found");
            Me.Blocked.Remove(p.Id);
            _result = " " + p.Id;
            Reply(new JObject { ["user_id"] = p.Id });
        }
    }
}
