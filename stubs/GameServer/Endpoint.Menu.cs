// The game server stand-in (not the real server): the WebSocket commands of the menu and lobby — rooms, quick play,
// going to a table, table invitations, friends and friend requests, Facebook friend invites, the leaderboards, and
// linking a guest to Facebook.
// Events another player causes (friend_request_received, friend_logged_in, invite_table_received) go to that
// player's session when it is online.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class Endpoint
    {
        Player Other(JObject d, string key)
        {
            Player other = ServerState.ById(d.Value<string>(key));
            if (other == null || other == Me)
                throw new Refusal("user_not_found");
            return other;
        }

        static IEnumerable<string> Strings(JToken array)
        {
            return array is JArray a ? a.Select(t => (string)t) : Enumerable.Empty<string>();
        }

        /// After a login: one who was only watching a table is no longer there (a login starts at the menu, or back in
        /// the last seat); friends online hear of it; a league reward is shown at one login only.
        partial void LoggedIn(Player p)
        {
            Table watched = ServerState.TableOf(p);
            if (watched != null && watched.SeatOf(p) < 0)
                ServerState.LeaveTable(p);
            if (p.LeaderboardRewardDelivered)
                p.LeaderboardReward = null;
            p.LeaderboardRewardDelivered = p.LeaderboardReward != null;
            foreach (Player friend in ServerState.FriendsOf(p, null).Where(f => IsOnline(f.Id)))
            {
                SendEvent(friend.Id, "friend_logged_in", p.ProfileFor(friend));
                Program.Log("ws friend_logged_in user " + p.Id + " -> user " + friend.Id);
            }
        }

        // -> [MRoomData]; lobby-delay N on the console: the reply comes N s late (the state's lock is let go meanwhile)
        void lobby(JObject d)
        {
            System.Threading.Monitor.Wait(ServerState.Sync, ServerState.LobbyDelayMs);
            Reply(ServerState.Lobby());
        }

        // {game_type[, room_id]} -> MTable; errors invalid_game_type, room_not_found, insufficient_coin
        void quick_play(JObject d)
        {
            _note += " " + d.Value<string>("game_type") + (d["room_id"] != null ? " room " + d.Value<int>("room_id") : "");
            JObject table = ServerState.SeatAtTable(Me, d.Value<string>("game_type"), d.Value<int?>("room_id") ?? 0);
            _result = " table " + table["id"] + " seat " + ServerState.TableOf(Me).SeatOf(Me);
            Reply(table);
        }

        // {room_id, table_id} -> MTable (to watch it); errors table_not_found, insufficient_coin
        void go_to_table(JObject d)
        {
            _note += " room " + d.Value<int>("room_id") + " table " + d.Value<int>("table_id");
            Reply(ServerState.WatchTable(Me, d.Value<int>("room_id"), d.Value<int>("table_id")));
        }

        // {installed_friends} -> {friends: [MProfile] online friends not at my table, invitable_users: [MProfile] other online players}
        void get_table_invite_list(JObject d)
        {
            Table table = ServerState.TableOf(Me);
            var online = ServerState.Players.Where(p => p != Me && IsOnline(p.Id) && (table == null || !table.Users.Contains(p))).ToList();
            var friends = ServerState.FriendsOf(Me, Strings(d["installed_friends"])).Where(online.Contains).ToList();
            Reply(new JObject
            {
                ["friends"] = new JArray(friends.Select(p => p.ProfileFor(Me))),
                ["invitable_users"] = new JArray(online.Except(friends).Select(p => p.ProfileFor(Me))),
            });
        }

        // {user_ids} -> ok; each online one gets invite_table_received {bet, game_type, sender: MProfile with game_state}
        void invite_table(JObject d)
        {
            Table table = ServerState.TableOf(Me);
            if (table == null)
                throw new Refusal("not_in_table");
            var invitation = new JObject { ["bet"] = table.Room.Bet, ["game_type"] = table.GameType, ["sender"] = Me.Profile() };
            foreach (string id in Strings(d["user_ids"]).Where(id => id != Me.Id && IsOnline(id)))
            {
                SendEvent(id, "invite_table_received", invitation);
                _result += " -> user " + id;
            }
            Reply(null);
        }

        // {installed_friends: [fb ids]} -> {friends: [MProfile]}
        void get_friends_data(JObject d)
        {
            Reply(new JObject { ["friends"] = new JArray(ServerState.FriendsOf(Me, Strings(d["installed_friends"])).Select(p => p.ProfileFor(Me))) });
        }

        // -> {invited_friends: [fb ids]}
        void get_invited_friends(JObject d)
        {
            Reply(new JObject { ["invited_friends"] = new JArray(Me.InvitedFriends) });
        }

        // {friends: [{id, token}]} -> MInviteFriendsResult {coin, reward, invited_friends: all my invited fb ids}; each newly
        // invited one is kept (get_invited_friends) and pays ServerState.InviteReward
        void invite_friends(JObject d)
        {
            var ids = (d["friends"] as JArray ?? new JArray()).Select(f => f.Value<string>("id")).Where(id => !string.IsNullOrEmpty(id) && !Me.InvitedFriends.Contains(id)).Distinct().ToList();
            Me.InvitedFriends.AddRange(ids);
            int reward = ids.Count * ServerState.InviteReward;
            Me.Coin += reward;
            _result = " " + ids.Count + " new: " + reward + " coin";
            Reply(new JObject { ["coin"] = Me.Coin, ["reward"] = reward, ["invited_friends"] = new JArray(Me.InvitedFriends) });
        }

        // -> [MProfile] of the players whose requests wait for me
        void get_friend_requests(JObject d)
        {
            Reply(new JArray(Me.FriendRequestsFrom.Select(ServerState.ById).Where(p => p != null).Select(p => p.ProfileFor(Me))));
        }

        // {friend_id} -> MFriendRequest {friend, status: request_sent | added_friend (they had asked me) | already_friend}
        void add_friend(JObject d)
        {
            Player other = Other(d, "friend_id");
            string status = Me.IsFriendOf(other) ? "already_friend" : Me.FriendRequestsFrom.Contains(other.Id) ? "added_friend" : "request_sent";
            if (status == "added_friend")
                ServerState.MakeFriends(Me, other);
            else if (status == "request_sent" && !other.FriendRequestsFrom.Contains(Me.Id))
            {
                other.FriendRequestsFrom.Add(Me.Id);
                SendEvent(other.Id, "friend_request_received", Me.ProfileFor(other));
            }
            _result = " " + status + " user " + other.Id;
            Reply(new JObject { ["friend"] = other.ProfileFor(Me), ["status"] = status });
        }

        // {friend_id} -> the removed friend (MProfile; the client drops it from its friend list); error not_friend
        void remove_friend(JObject d)
        {
            Player other = Other(d, "friend_id");
            if (!Me.IsFriendOf(other))
                throw new Refusal("not_friend");
            ServerState.Unfriend(Me, other);
            Reply(other.ProfileFor(Me));
        }

        // {friend_id} -> ok; error request_not_found
        void accept_friend_request(JObject d)
        {
            Player other = Other(d, "friend_id");
            if (!Me.FriendRequestsFrom.Contains(other.Id))
                throw new Refusal("request_not_found");
            ServerState.MakeFriends(Me, other);
            Reply(null);
        }

        // {friend_id} -> ok; error request_not_found
        void reject_friend_request(JObject d)
        {
            Player other = Other(d, "friend_id");
            if (!Me.FriendRequestsFrom.Remove(other.Id))
                throw new Refusal("request_not_found");
            Reply(null);
        }

        // -> MLeaderboard {ends_at, league, league_data: [{rank, user_info}], top_three: [{rank, user_info}]}
        void get_leaderboard(JObject d)
        {
            var cells = ServerState.LeagueRanking().Select((p, i) => new JObject { ["rank"] = i + 1, ["user_info"] = p.ProfileFor(Me) }).ToList();
            Reply(new JObject
            {
                ["ends_at"] = ServerState.LeagueEndsAt(), ["league"] = 1,
                ["league_data"] = new JArray(cells), ["top_three"] = new JArray(cells.Take(3)),
            });
        }

        // {installed_friends} -> {friends_leaderboard: [MProfile]} (me and my friends, by XP then coin)
        void get_friends_leaderboard(JObject d)
        {
            var players = ServerState.FriendsOf(Me, Strings(d["installed_friends"])).Concat(new[] { Me });
            Reply(new JObject { ["friends_leaderboard"] = new JArray(players.OrderByDescending(p => p.XP).ThenByDescending(p => p.Coin).Select(p => p.ProfileFor(Me))) });
        }

        // -> [{rank, user_info}] the 100 richest players
        void get_top_100(JObject d)
        {
            Reply(new JArray(ServerState.Players.OrderByDescending(p => p.Coin).Take(100).Select((p, i) => new JObject { ["rank"] = i + 1, ["user_info"] = p.ProfileFor(Me) })));
        }

        /// Refuses linking this player to the Facebook id: not_guest, invalid_credential, account_exist (a player has it).
        void CheckCanTransform(string fbId, string type)
        {
            _note += " " + fbId;
            if (Me.Method != "guest")
                throw new Refusal("not_guest");
            if (string.IsNullOrEmpty(fbId) || type != "fb")
                throw new Refusal("invalid_credential");
            if (ServerState.Players.Any(p => p.FbId == fbId || (p.Method == "fb" && p.Credential1 == fbId)))
                throw new Refusal("account_exist");
        }

        // {credential: fb id, type: "fb"} -> ok; errors as CheckCanTransform
        void guest_can_transform(JObject d)
        {
            CheckCanTransform(d.Value<string>("credential"), d.Value<string>("type"));
            Reply(null);
        }

        // {fb_id, access_token, profile} -> ok: the guest becomes a Facebook player; errors as CheckCanTransform
        void transform_guest_fb(JObject d)
        {
            CheckCanTransform(d.Value<string>("fb_id"), "fb");
            Me.Method = "fb";
            Me.Credential1 = Me.FbId = d.Value<string>("fb_id");
            Me.Credential2 = d.Value<string>("access_token");
            _result = " user " + Me.Id + " is now fb " + Me.FbId;
            Reply(null);
        }
    }
}
