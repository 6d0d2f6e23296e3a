// The game server stand-in (not the real server): what the menu's screens read about players — friends and friend
// requests, the weekly league and its reward (MLeaderboard, MLeaderboardReward), the community list.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class Player
    {
        public readonly HashSet<string> FriendIds = new HashSet<string>();
        public readonly List<string> FriendRequestsFrom = new List<string>();   // pending requests sent to this player
        public readonly List<string> InvitedFriends = new List<string>();       // Facebook ids invited to the game
        public string Gender;                                                   // "female" | "male" | null (unknown)
        public JObject LeaderboardReward;                                       // MLeaderboardReward, until shown once
        public bool LeaderboardRewardDelivered;                                 // my_profile has carried it at a login

        public bool IsFriendOf(Player other)
        {
            return FriendIds.Contains(other.Id);
        }

        /// MProfile's keys as the viewer sees this player (is_friend).
        public JObject ProfileFor(Player viewer)
        {
            JObject profile = Profile();
            profile["is_friend"] = viewer != null && viewer.IsFriendOf(this);
            return profile;
        }

        public double WinRate
        {
            get { return TotalWon + TotalLost == 0 ? 0 : (double)TotalWon / (TotalWon + TotalLost); }
        }
    }

    public static partial class ServerState
    {
        public const int CommunityPageSize = 48;
        /// Rewards of the weekly league's first three places (coin).
        public static readonly int[] LeagueRewards = { 50000, 25000, 10000 };
        /// Coin for each Facebook friend newly invited to the game (invite_friends).
        public const int InviteReward = 1000;

        public static void MakeFriends(Player a, Player b)
        {
            a.FriendIds.Add(b.Id);
            b.FriendIds.Add(a.Id);
            a.FriendRequestsFrom.Remove(b.Id);
            b.FriendRequestsFrom.Remove(a.Id);
        }

        public static void Unfriend(Player a, Player b)
        {
            a.FriendIds.Remove(b.Id);
            b.FriendIds.Remove(a.Id);
        }

        /// The player's friends, and players whose Facebook ids are among the installed friends.
        public static List<Player> FriendsOf(Player p, IEnumerable<string> installedFbIds)
        {
            var fbIds = new HashSet<string>(installedFbIds ?? Enumerable.Empty<string>());
            return Players.Where(o => o != p && (p.IsFriendOf(o) || (o.FbId != null && fbIds.Contains(o.FbId)))).ToList();
        }

        /// The weekly league: everyone, by XP then coin. (One league: number 1.)
        public static List<Player> LeagueRanking()
        {
            return Players.OrderByDescending(p => p.XP).ThenByDescending(p => p.Coin).ThenBy(p => int.Parse(p.Id)).ToList();
        }

        /// The league week ends on the next Monday 00:00 UTC.
        public static long LeagueEndsAt()
        {
            DateTime today = DateTime.UtcNow.Date;
            int days = ((int)DayOfWeek.Monday - (int)today.DayOfWeek + 7) % 7;
            return new DateTimeOffset(today.AddDays(days == 0 ? 7 : days), TimeSpan.Zero).ToUnixTimeSeconds();
        }

        /// Ends the league week now: the first three get their coin reward, shown at their next menu visit.
        static void EndLeagueWeek()
        {
            List<Player> ranking = LeagueRanking();
            for (int i = 0; i < Math.Min(LeagueRewards.Length, ranking.Count); i++)
            {
                ranking[i].Coin += LeagueRewards[i];
                ranking[i].LeaderboardReward = new JObject { ["league"] = 1, ["rank"] = i + 1, ["reward"] = LeagueRewards[i], ["reward_type"] = "coin" };
                Program.Log("league reward: " + (i + 1) + ". user " + ranking[i].Id + " (" + ranking[i].Name + ") " + LeagueRewards[i] + " coin");
            }
        }

        /// The menu's console commands (Program): league-end, dlb-day X N, rooms on|off, lobby-delay <seconds>.
        public static void MenuCommand(string command, string arg)
        {
            if (command == "league-end")
                EndLeagueWeek();
            else if (command == "dlb-day")
                SetDlbDay(arg);
            else if (command == "rooms")
            {
                RoomsOpen = arg != "off";
                Program.Log("rooms " + (RoomsOpen ? "open" : "closed"));
            }
            else if (command == "lobby-delay")
            {
                int seconds;
                LobbyDelayMs = int.TryParse(arg, out seconds) ? seconds * 1000 : 0;
                Program.Log("lobby replies " + LobbyDelayMs / 1000 + " s late");
            }
        }

        /// "X N": player X (nickname or user id) is on day N (1-7) of the 7-day bonus, and may claim it now.
        static void SetDlbDay(string arg)
        {
            string[] w = arg.Split(' ');
            int day;
            Player p = w.Length == 2 ? Players.FirstOrDefault(x => x.Id == w[0] || x.Name == w[0]) : null;
            if (p == null || !int.TryParse(w[1], out day) || day < 1 || day > 7)
            {
                Program.Log("dlb-day: no player " + arg + " (dlb-day <nickname or user id> <1-7>)");
                return;
            }
            p.DlbState = day - 1;
            p.DlbClaimedAt = 0;
            Program.Log("dlb-day: user " + p.Id + " (" + p.Name + ") on day " + day);
        }

        /// The community list (HTTP community): filters online ("true"/"false"), vip, gender; sort login|coin|xp|win.
        public static IEnumerable<Player> Community(string online, string vip, string gender, string sort)
        {
            IEnumerable<Player> list = Players;
            if (online == "true") list = list.Where(p => Endpoint.IsOnline(p.Id));
            if (vip == "true") list = list.Where(p => p.VipEndsAt > Now());
            if (gender != null) list = list.Where(p => p.Gender == gender);
            switch (sort)
            {
                case "coin": return list.OrderByDescending(p => p.Coin);
                case "xp": return list.OrderByDescending(p => p.XP);
                case "win": return list.OrderByDescending(p => p.WinRate);
                default: return list.OrderByDescending(p => Endpoint.IsOnline(p.Id)).ThenByDescending(p => p.LastSeenAt);
            }
        }

        public static JArray Page(IEnumerable<Player> list, int page)
        {
            return new JArray(list.Skip(page * CommunityPageSize).Take(CommunityPageSize).Select(p => p.Profile()));
        }
    }
}
