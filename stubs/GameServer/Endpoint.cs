// The game server stand-in (not the real server): the WebSocket endpoint /endpoint of WSAPI.
// The client sends {"name":cmd,"data":{..}}; a reply is {"reply":cmd,"data":..} or {"reply":cmd,"error":"..","data":..};
// an event is {"name":evt,"data":..}. To serve a command: write a method (JObject data) that calls Reply or throws
// Refusal, and add it to Commands, or name it after the command (e.g. quick_play) in a partial file of Endpoint.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace GameServer
{
    public partial class Endpoint : WebSocketBehavior
    {
        static readonly Dictionary<string, Action<Endpoint, JObject>> Commands = new Dictionary<string, Action<Endpoint, JObject>>
        {
            { "login", (s, d) => s.Login(d) },
            { "my_profile", (s, d) => s.MyProfile(d) },
            { "go_last_seat", (s, d) => s.GoLastSeat(d) },
            { "get_dlb_state", (s, d) => s.GetDlbState(d) },
            { "claim_dlb", (s, d) => s.ClaimDlb(d) },
        };

        /// Commands served before login; every other one needs a logged-in player (Me).
        static readonly HashSet<string> OpenCommands = new HashSet<string> { "login" };

        /// The logged-in players' sessions, by user id (the latest session of a player wins).
        static readonly Dictionary<string, Endpoint> Online = new Dictionary<string, Endpoint>();
        static readonly Random Random = new Random();

        Player Me;
        string _command;     // the command being served
        string _note;        // what the log line says about the request
        string _result;      // and about its outcome
        bool _replied;

        public static bool IsOnline(string userId)
        {
            return userId != null && Online.ContainsKey(userId);
        }

        /// Sends an event to a logged-in player, if online.
        public static void SendEvent(string userId, string name, JToken data)
        {
            Endpoint session;
            if (userId != null && Online.TryGetValue(userId, out session))
                session.Push(new JObject { ["name"] = name, ["data"] = data });
        }

        protected override void OnMessage(MessageEventArgs e)
        {
            lock (ServerState.Sync)
            {
                Serve(e.Data);
            }
        }

        protected override void OnClose(CloseEventArgs e)
        {
            lock (ServerState.Sync)
            {
                if (Me != null)
                {
                    Me.LastSeenAt = ServerState.Now();
                    Endpoint session;
                    if (Online.TryGetValue(Me.Id, out session) && session == this)
                        Online.Remove(Me.Id);
                    Program.Log("ws closed, user " + Me.Id);
                }
            }
        }

        void Serve(string message)
        {
            JObject data;
            try
            {
                JObject msg = JObject.Parse(message);
                _command = msg.Value<string>("name");
                data = msg["data"] as JObject ?? new JObject();
            }
            catch (JsonException)
            {
                Program.Log("ws unreadable message: " + message);
                return;
            }
            _note = Me != null ? " user " + Me.Id : "";
            _result = "";
            _replied = false;

            Action<Endpoint, JObject> handler;
            try
            {
                if (!Commands.TryGetValue(_command ?? "", out handler) && (handler = Named(_command)) == null)
                    throw new Refusal("unknown_command");
                if (Me == null && !OpenCommands.Contains(_command))
                    throw new Refusal("not_logged_in");
                handler(this, data);
                if (!_replied)
                    Program.Log("ws " + _command + _note);
            }
            catch (Refusal r)
            {
                var reply = new JObject { ["reply"] = _command, ["error"] = r.Error };
                if (r.Data != null)
                    reply["data"] = r.Data;
                Push(reply);
                Program.Log("ws " + _command + _note + " error " + r.Error);
            }
        }

        /// A command served by a method named after it, (JObject data), in a partial file of Endpoint.
        static Action<Endpoint, JObject> Named(string command)
        {
            var m = command == null ? null : typeof(Endpoint).GetMethod(command, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public, null, new[] { typeof(JObject) }, null);
            if (m == null)
                return null;
            return (s, d) =>
            {
                try { m.Invoke(s, new object[] { d }); }
                catch (System.Reflection.TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            };
        }

        /// Replies to the command being served: {"reply":cmd,"data":data} (with "name", for a reply that carries an event).
        void Reply(JToken data, string name = null)
        {
            var reply = new JObject { ["reply"] = _command };
            if (name != null)
                reply["name"] = name;
            reply["data"] = data;
            Push(reply);
            if (!_replied)
                Program.Log("ws " + _command + _note + " ok" + _result);
            _replied = true;
        }

        void Push(JObject message)
        {
            if (State == WebSocketState.Open)
                Send(message.ToString(Formatting.None));
        }

        // ---- commands ----

        // {method:"fb"|"guest", credential1, credential2, platform, device_id, ad_id, version} -> MLoginInfo
        void Login(JObject d)
        {
            string method = d.Value<string>("method");
            _note = " " + method;
            Player p = ServerState.ByCredentials(method, d.Value<string>("credential1"), d.Value<string>("credential2"));
            if (p == null)
                throw new Refusal("not_found");
            _note += " (" + p.Name + ")";
            if (ServerState.IsBanned(p))
                throw new Refusal("banned", new JObject { ["ends_at"] = ServerState.Now() + ServerState.BanSeconds, ["timestamp"] = ServerState.Now() });
            if (method == "fb")
                p.Credential2 = d.Value<string>("credential2");
            if (Me != null && Me != p && Online.ContainsKey(Me.Id) && Online[Me.Id] == this)
                Online.Remove(Me.Id);
            Me = p;
            Online[p.Id] = this;
            p.LastSeenAt = ServerState.Now();
            _result = " user " + p.Id;
            Reply(new JObject { ["user_id"] = p.Id, ["sk"] = ServerState.NewToken(), ["timestamp"] = ServerState.Now() });
            LoggedIn(p);
        }

        /// What follows a login (Endpoint.Menu.cs: friends online hear of it).
        partial void LoggedIn(Player p);

        // -> {profile: MProfile, settings: MProfileSettings, extra: MProfileExtra, blocked: [user ids]}
        void MyProfile(JObject d)
        {
            Reply(new JObject
            {
                ["profile"] = Me.Profile(),
                ["settings"] = Me.Settings(),
                ["extra"] = Me.Extra(),
                ["blocked"] = new JArray(Me.Blocked),
            });
        }

        // -> {table: MTable, available_cards: [MCard]}; no last seat: error "not_found" (the client goes to the menu)
        void GoLastSeat(JObject d)
        {
            Reply(ServerState.LastSeatReply(Me) ?? throw new Refusal("not_found"));
        }

        // -> SevenDayData {can_claim, claimed_at, dlb_state, states_data{max_day, state_rewards[SevenDayReward]}}
        void GetDlbState(JObject d)
        {
            Reply(ServerState.DlbStateData(Me));
        }

        // -> SevenDayRewardResult {dlb_state, reward: SevenDayReward}; error "already_claimed" when it cannot be claimed today
        void ClaimDlb(JObject d)
        {
            if (!ServerState.DlbStateData(Me).Value<bool>("can_claim"))
                throw new Refusal("already_claimed");
            int day = Me.DlbState;
            JObject reward = ServerState.DayReward(day, day == 6 ? ServerState.PickMystic(Random) : -1);
            if (reward.Value<string>("type") == "coin") Me.Coin += reward.Value<int>("amount");
            if (reward.Value<string>("type") == "gem") Me.Gem += reward.Value<int>("amount");
            Me.DlbState = (day + 1) % 7;
            Me.DlbClaimedAt = ServerState.Now();
            _result = " day " + (day + 1) + ": " + reward.Value<int>("amount") + " " + reward.Value<string>("type");
            Reply(new JObject { ["dlb_state"] = Me.DlbState, ["reward"] = reward });
        }
    }
}
