// The game server stand-in (not the real server): the players it keeps in memory, and their JSON in the keys of
// the game's model classes (MProfile, MStat, MProfileSettings, MProfileExtra).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class Player
    {
        public string Id;                   // user id (MLoginInfo.user_id, MProfile.id)
        public string Name;
        public string Method;               // "guest" or "fb"
        public string Credential1;          // guest: the pre_guest_register id; fb: the Facebook id
        public string Credential2;          // guest: the access code; fb: the last access token
        public string DeviceId;
        public string PushToken;            // the device's push token (register_gcm / register_apns)
        public string FbId;
        public string Country;
        public int Coin = ServerState.StartCoin;
        public int Gem = ServerState.StartGem;
        public int Level = 1;
        public int XP;
        public int TotalWon;
        public int TotalLost;
        public int PotItems;
        public long LastSeenAt = ServerState.Now();
        public long LastBannerSeenAt;
        public JObject LastSeat;            // MLastSeat {table_id, room_id, seat, bet}, or null
        public JObject GameState;           // MGameState {room_id, table_id, bet, is_playing}, or null
        public JObject Card;                // MItem, or null
        public JObject SelectedItem;        // MItem, or null
        public bool IsPrivate;
        public string ChatConfig = "all";
        public long NicknameUpdatedAt;
        public long AvatarUploadedAt;
        public long VipEndsAt;
        public List<string> Blocked = new List<string>();
        public int DlbState;                // days of the 7-day bonus claimed so far (0..6)
        public long DlbClaimedAt;
        public readonly Dictionary<string, JObject> Stats = new[] { "general_stats", "spades_stats", "spades_team_stats", "auction_stats" }
            .ToDictionary(k => k, k => ServerState.EmptyStats());

        /// MProfile's keys (the "profile" of my_profile, "profile_info" of MPlayer, friends, community...).
        public JObject Profile()
        {
            var profile = new JObject
            {
                ["id"] = Id,
                ["name"] = Name,
                ["avatar_url"] = AvatarUrl ?? "http://127.0.0.1:" + ServerState.Port + "/avatar/4/" + Id + ".png",
                ["fb_id"] = FbId,
                ["country"] = Country,
                ["coin"] = Coin,
                ["gem"] = Gem,
                ["level"] = Level,
                ["xp"] = XP,
                ["total_won"] = TotalWon,
                ["total_lost"] = TotalLost,
                ["pot_items"] = PotItems,
                ["is_vip"] = VipEndsAt > ServerState.Now(),
                ["is_online"] = Endpoint.IsOnline(Id),
                ["is_bot"] = false,
                ["is_friend"] = false,
                ["last_seen_at"] = LastSeenAt,
                ["last_banner_seen_at"] = LastBannerSeenAt,
                ["last_seat"] = LastSeat,
                ["game_state"] = GameState,
                ["card"] = Card ?? ServerState.DefaultCard(),
                ["selected_item"] = SelectedItem,
                ["leaderboard_reward"] = LeaderboardReward,
            };
            foreach (var stat in Stats)
                profile[stat.Key] = stat.Value.DeepClone();
            return profile;
        }

        /// MProfileSettings' keys.
        public JObject Settings()
        {
            return new JObject
            {
                ["chat_config"] = ChatConfig,
                ["is_private"] = IsPrivate,
                ["nickname_updated_at"] = NicknameUpdatedAt,
                ["avatar_uploaded_at"] = AvatarUploadedAt,
            };
        }

        /// MProfileExtra's keys.
        public JObject Extra()
        {
            return new JObject { ["vip_ends_at"] = VipEndsAt };
        }
    }

    public static partial class ServerState
    {
        public const int StartCoin = 10000;
        public const int StartGem = 20;
        public const long BanSeconds = 7 * 24 * 3600;

        /// One lock for all state: HTTP requests and WebSocket messages arrive on different threads.
        public static readonly object Sync = new object();
        public static int Port;
        public static bool Maintenance;
        public static bool UpdateRequired;
        public static readonly HashSet<string> Bans = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public static readonly HashSet<string> FailingPaths = new HashSet<string>();   // HTTP paths answering 503 (fail X)
        public static readonly List<Player> Players = new List<Player>();
        public static readonly HashSet<string> PendingGuestIds = new HashSet<string>();
        static int _lastUserId;

        public static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        public static string NewToken()
        {
            return Guid.NewGuid().ToString("N");
        }

        public static Player NewPlayer(string method, string name)
        {
            var p = new Player { Id = (++_lastUserId).ToString(), Method = method, Name = name };
            Players.Add(p);
            return p;
        }

        public static Player ById(string id)
        {
            return Players.FirstOrDefault(p => p.Id == id);
        }

        public static Player ByCredentials(string method, string credential1, string credential2)
        {
            if (method == "fb") // the stand-in cannot ask Facebook about the token: the Facebook id decides
                return Players.FirstOrDefault(p => p.Method == "fb" && p.Credential1 == credential1);
            return Players.FirstOrDefault(p => p.Method == method && p.Credential1 == credential1 && p.Credential2 == credential2);
        }

        public static Player GuestOfDevice(string deviceId)
        {
            return Players.LastOrDefault(p => p.Method == "guest" && !string.IsNullOrEmpty(deviceId) && p.DeviceId == deviceId);
        }

        public static bool IsBanned(Player p)
        {
            return Bans.Contains(p.Id) || Bans.Contains(p.Name ?? "");
        }

        /// MStat's keys, all zero.
        public static JObject EmptyStats()
        {
            return new JObject
            {
                ["total_games"] = 0, ["total_won"] = 0, ["win_rate"] = 0, ["last_games"] = new JArray(),
                ["bid_success_rate"] = 0, ["nill_success_rate"] = 0, ["blind_nill_success_rate"] = 0,
                ["in_all_count"] = 0, ["in_all_success_rate"] = 0,
            };
        }

        // The 7-day bonus (SevenDayStateData / SevenDayReward): days 1-6 coin or gem, day 7 a mystic box
        // whose prize is one of its item_possibilities.
        static readonly int[] DayCoins = { 500, 1000, 0, 2000, 3000, 0 };
        static readonly int[] DayGems = { 0, 0, 5, 0, 0, 10 };
        static readonly JArray MysticBox = new JArray(
            Possibility("coin", 5000, 40), Possibility("coin", 10000, 25), Possibility("gem", 20, 20), Possibility("gem", 50, 15));

        static JObject Possibility(string type, int amount, int possibility)
        {
            return new JObject { ["amount"] = amount, ["count"] = 1, ["type"] = type, ["possibility"] = possibility };
        }

        public static JObject DayReward(int day, int mysticIndex = -1)
        {
            if (day < 6)
            {
                bool coin = DayCoins[day] > 0;
                return new JObject
                {
                    ["amount"] = coin ? DayCoins[day] : DayGems[day], ["mystic_index"] = -1, ["count"] = 1,
                    ["type"] = coin ? "coin" : "gem", ["item_possibilities"] = new JArray(),
                };
            }
            var won = mysticIndex >= 0 ? (JObject)MysticBox[mysticIndex] : null;
            return new JObject
            {
                ["amount"] = won != null ? won["amount"] : 0, ["mystic_index"] = mysticIndex, ["count"] = 1,
                ["type"] = won != null ? won["type"] : "mystic", ["item_possibilities"] = MysticBox.DeepClone(),
            };
        }

        public static JObject DlbStateData(Player p)
        {
            bool canClaim = p.DlbClaimedAt == 0 || p.DlbClaimedAt / 86400 < Now() / 86400; // once a UTC day
            return new JObject
            {
                ["can_claim"] = canClaim,
                ["claimed_at"] = p.DlbClaimedAt,
                ["dlb_state"] = p.DlbState,
                ["states_data"] = new JObject
                {
                    ["max_day"] = 7,
                    ["state_rewards"] = new JArray(Enumerable.Range(0, 7).Select(d => DayReward(d))),
                },
            };
        }

        public static int PickMystic(Random random)
        {
            int roll = random.Next(100);
            for (int i = 0; i < MysticBox.Count; i++)
            {
                roll -= MysticBox[i].Value<int>("possibility");
                if (roll < 0) return i;
            }
            return 0;
        }
    }
}
