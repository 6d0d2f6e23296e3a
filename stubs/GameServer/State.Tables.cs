// The game server stand-in (not the real server): the lobby's rooms and the tables players are seated at or watch,
// in the keys of MRoomData and MTable / MPlayer. Table play (dealing, bots, bids, cards) builds on this elsewhere.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public class Room
    {
        public int Id;
        public string Name;     // a localization key (MRoomData.roomName)
        public int Bet;
        public int[] SpadesTeamEnding;
        public int[] AuctionEnding;
    }

    public partial class Table
    {
        public int Id;
        public Room Room;
        public string GameType;                         // spades | spades_team | auction | auction_team
        public string Status = "not_started";
        public string Owner;
        public readonly Player[] Seats = new Player[4];   // null: an empty seat
        public readonly List<Player> Users = new List<Player>(); // everyone at the table, seated or watching
        public long UpdatedAt = ServerState.Now();

        public bool IsTeam { get { return GameType == "spades_team" || GameType == "auction_team"; } }

        public int SeatOf(Player p)
        {
            return Array.IndexOf(Seats, p);
        }

        /// MPlayer's keys for a seated player.
        public JObject SeatJson(int seat, Player viewer)
        {
            Player p = Seats[seat];
            return new JObject
            {
                ["id"] = p.Id, ["coin"] = p.Coin, ["seat"] = seat, ["bid"] = null, ["bag"] = 0, ["made"] = 0,
                ["round_score"] = 0, ["total_score"] = 0, ["total_bag"] = 0, ["team"] = IsTeam ? (seat % 2 == 0 ? "a" : "b") : null,
                ["hand"] = new JArray(), ["profile_info"] = p.Profile(), ["is_bot"] = false,
            };
        }

        /// MTable's keys, as the viewer sees the table.
        public JObject Json(Player viewer)
        {
            bool auction = GameType.StartsWith("auction");
            int[] ending = auction ? Room.AuctionEnding : Room.SpadesTeamEnding;
            var seats = new JObject();
            for (int i = 0; i < 4; i++)
                seats[i.ToString()] = Seats[i] != null ? SeatJson(i, viewer) : null;
            var json = new JObject
            {
                ["id"] = Id, ["xp_factor"] = 1, ["room_id"] = Room.Id, ["bet"] = Room.Bet, ["max_bid"] = 0,
                ["pot"] = new JObject(), ["last_pot"] = null, ["status"] = Status, ["owner"] = Owner, ["dealer"] = 0,
                ["sign"] = null, ["turn"] = 0, ["round"] = 0, ["trump"] = 0, ["vault"] = 0, ["deck_card_count"] = 0,
                ["updated_at"] = UpdatedAt, ["is_vip"] = false, ["spades_broken"] = false, ["trick"] = 0,
                ["game_type"] = GameType, ["min_ending"] = ending[0], ["max_ending"] = ending[1],
                ["round_scores"] = new JArray(), ["trick_cards"] = new JArray(), ["used_cards"] = new JArray(),
                ["seats"] = seats, ["deck"] = new JArray(), ["users"] = new JArray(Users.Select(u => u.Profile())),
            };
            Extend(json, viewer);
            return json;
        }

        /// Table play may add or change keys of the table's JSON.
        partial void Extend(JObject json, Player viewer);
    }

    public static partial class ServerState
    {
        public static readonly List<Room> Rooms = new List<Room>
        {
            new Room { Id = 1, Name = "kRoomNovice", Bet = 100, SpadesTeamEnding = new[] { 150, 250 }, AuctionEnding = new[] { 21, 31 } },
            new Room { Id = 2, Name = "kRoomAmateur", Bet = 500, SpadesTeamEnding = new[] { 200, 300 }, AuctionEnding = new[] { 31, 41 } },
            new Room { Id = 3, Name = "kRoomPro", Bet = 2500, SpadesTeamEnding = new[] { 250, 400 }, AuctionEnding = new[] { 41, 51 } },
            new Room { Id = 4, Name = "kRoomMaster", Bet = 50000, SpadesTeamEnding = new[] { 300, 500 }, AuctionEnding = new[] { 51, 61 } },
        };
        /// Off: the lobby lists no room and quick play finds none (console: rooms off).
        public static bool RoomsOpen = true;
        /// The lobby's reply comes this many ms late, as over a slow network (console: lobby-delay <seconds>).
        public static int LobbyDelayMs;
        public static readonly List<Table> Tables = new List<Table>();
        public static readonly string[] GameTypes = { "spades", "spades_team", "auction", "auction_team" };
        static int _lastTableId;

        /// MRoomData's keys, one per room.
        public static JArray Lobby()
        {
            return new JArray(Rooms.Where(r => RoomsOpen).Select(r => new JObject
            {
                ["id"] = r.Id, ["name"] = r.Name, ["max_bet"] = r.Bet,
                ["user_count"] = Tables.Where(t => t.Room == r).Sum(t => t.Users.Count),
                ["spades_team_min_max_ending"] = new JArray(r.SpadesTeamEnding), ["auction_min_max_ending"] = new JArray(r.AuctionEnding),
            }));
        }

        public static Table TableById(int roomId, int tableId)
        {
            return Tables.FirstOrDefault(t => t.Id == tableId && t.Room.Id == roomId);
        }

        public static Table TableOf(Player p)
        {
            return Tables.FirstOrDefault(t => t.Users.Contains(p));
        }

        /// Seats the player at a table of that game type in the room (roomId 0: the richest room the player's coins
        /// fit ten times over, else the first): a table with an empty seat that has not started, or a new one.
        /// Refusals: invalid_game_type, room_not_found, insufficient_coin. Returns the table's JSON (MTable).
        public static JObject SeatAtTable(Player p, string gameType, int roomId)
        {
            if (!GameTypes.Contains(gameType))
                throw new Refusal("invalid_game_type");
            Room room = roomId != 0 ? Rooms.FirstOrDefault(r => r.Id == roomId)
                : Rooms.LastOrDefault(r => r.Bet * 10 <= p.Coin) ?? Rooms[0];
            if (room == null || !RoomsOpen)
                throw new Refusal("room_not_found");
            if (p.Coin < room.Bet)
                throw new Refusal("insufficient_coin", RequiredGem(p, room.Bet)); // data: the gems that cover it (State.Shop.cs), or null

            LeaveTable(p);
            Table table = Tables.FirstOrDefault(t => t.Room == room && t.GameType == gameType && t.Status == "not_started" && t.Seats.Contains(null));
            if (table == null)
            {
                table = new Table { Id = ++_lastTableId, Room = room, GameType = gameType, Owner = p.Id };
                Tables.Add(table);
            }
            int seat = Array.IndexOf(table.Seats, null);
            table.Seats[seat] = p;
            table.Users.Add(p);
            table.UpdatedAt = Now();
            p.GameState = new JObject { ["room_id"] = room.Id, ["table_id"] = table.Id, ["bet"] = room.Bet, ["is_playing"] = true };
            foreach (Player other in table.Users.Where(u => u != p))
                Endpoint.SendEvent(other.Id, "user_joined_table", new JObject { ["user_info"] = p.Profile() });
            return table.Json(p);
        }

        /// The player joins a table to watch it (go_to_table). Refusals: table_not_found, insufficient_coin.
        public static JObject WatchTable(Player p, int roomId, int tableId)
        {
            Table table = TableById(roomId, tableId);
            if (table == null)
                throw new Refusal("table_not_found");
            if (!table.Users.Contains(p))
            {
                if (p.Coin < table.Room.Bet)
                    throw new Refusal("insufficient_coin");
                LeaveTable(p);
                table.Users.Add(p);
                p.GameState = new JObject { ["room_id"] = roomId, ["table_id"] = tableId, ["bet"] = table.Room.Bet, ["is_playing"] = false };
                foreach (Player other in table.Users.Where(u => u != p))
                    Endpoint.SendEvent(other.Id, "user_joined_table", new JObject { ["user_info"] = p.Profile() });
            }
            return table.Json(p);
        }

        /// Takes the player off any table (seat and watchers); an emptied table is removed.
        public static void LeaveTable(Player p)
        {
            Table table = TableOf(p);
            if (table == null)
                return;
            int seat = table.SeatOf(p);
            if (seat >= 0)
                table.Seats[seat] = null;
            table.Users.Remove(p);
            p.GameState = null;
            if (table.Users.Count == 0)
                Tables.Remove(table);
            else
                foreach (Player other in table.Users)
                    Endpoint.SendEvent(other.Id, "user_left_table", new JObject { ["user_id"] = p.Id });
        }
    }
}
