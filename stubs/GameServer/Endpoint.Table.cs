// The game server stand-in (not the real server): the WebSocket commands of table play (Table.cs plays the table):
// sit_table, stand_table, leave_table, bid, set_trump, play, and send_gift (a gift from the catalogue of Http.Items.cs
// to a player at my table).
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class Endpoint
    {
        Table MyTable()
        {
            Table table = ServerState.TableOf(Me);
            if (table == null)
                throw new Refusal("not_at_table");
            _note += " table " + table.Id;
            return table;
        }

        int MySeat(Table table)
        {
            int seat = table.SeatOf(Me);
            if (seat < 0)
                throw new Refusal("not_seated");
            _note += " seat " + seat;
            return seat;
        }

        void Answer(string name, JToken data)
        {
            Reply(data, name);
        }

        // {seat} -> MPlayer (me in that seat); the others get player_sit. Errors: not_at_table, invalid_seat,
        // already_seated, seat_taken, insufficient_coin
        void sit_table(JObject d)
        {
            Table table = MyTable();
            int seat = d.Value<int?>("seat") ?? -1;
            _note += " seat " + seat;
            if (seat < 0 || seat > 3)
                throw new Refusal("invalid_seat");
            if (table.SeatOf(Me) >= 0)
                throw new Refusal("already_seated");
            if (table.Seats[seat] != null)
                throw new Refusal("seat_taken");
            if (Me.Coin < table.Room.Bet)
                throw new Refusal("insufficient_coin");
            table.Sit(Me, seat, Answer);
        }

        // -> ok; I watch the table from now on (a game in progress: the penalty is paid, a bot takes the seat).
        // The others get player_stand. Errors: not_at_table, not_seated
        void stand_table(JObject d)
        {
            Table table = MyTable();
            MySeat(table);
            int penalty = table.Stand(Me, () => Reply(null));
            if (penalty > 0)
                _result = " penalty " + penalty;
        }

        // -> ok; I leave the table (standing up first, as stand_table). Error: not_at_table
        void leave_table(JObject d)
        {
            Table table = MyTable();
            int penalty = table.Stand(Me, () => { });
            ServerState.LeaveTable(Me);
            _result = penalty > 0 ? " penalty " + penalty : "";
            Reply(null);
        }

        // {bid} -> next_bidding | next_state (the reply carries the event; the others get it as an event).
        // Errors: not_at_table, not_seated, not_bidding, not_your_turn, invalid_bid
        void bid(JObject d)
        {
            Table table = MyTable();
            int seat = MySeat(table);
            int value = d.Value<int?>("bid") ?? -100;
            _note += " bid " + value;
            string refusal = table.BidRefusal(seat, value);
            if (refusal != null)
                throw new Refusal(refusal);
            table.Bid(seat, value, Answer);
        }

        // {trump: 1..4} -> next_state (Auction: the highest bidder sets the trump); the others get next_state and
        // trump_set. Errors: not_at_table, not_seated, not_setting_trump, not_your_turn, invalid_trump
        void set_trump(JObject d)
        {
            Table table = MyTable();
            int seat = MySeat(table);
            int trump = d.Value<int?>("trump") ?? 0;
            _note += " trump " + trump;
            string refusal = table.TrumpRefusal(seat, trump);
            if (refusal != null)
                throw new Refusal(refusal);
            table.SetTrump(seat, trump, Answer);
        }

        // {cmd: {name: "throw_card", data: {card: {type, value}}}} -> next_turn | next_trick | next_round | game_over.
        // Errors: not_at_table, not_seated, unknown_play, not_playing, not_your_turn, card_not_in_hand, must_follow_suit
        void play(JObject d)
        {
            Table table = MyTable();
            int seat = MySeat(table);
            JObject cmd = d["cmd"] as JObject;
            JObject card = cmd?["data"]?["card"] as JObject;
            if (cmd == null || cmd.Value<string>("name") != "throw_card" || card == null)
                throw new Refusal("unknown_play");
            var thrown = new PlayingCard(card.Value<int>("type"), card.Value<int>("value"));
            _note += " card " + thrown;
            string refusal = table.PlayRefusal(seat, thrown);
            if (refusal != null)
                throw new Refusal(refusal);
            table.Play(seat, thrown, Answer);
        }

        // {to_id, item_id} -> MItem; everyone at the table gets received_gift {sender, to_id, item} and item_changed
        // {user_id, item}. Errors: not_at_table, item_not_found, user_not_found (no other player at my table; bots take
        // no gifts), not_vip (a VIP item), insufficient_coin / insufficient_gem (no data: the client offers the shop)
        void send_gift(JObject d)
        {
            Table table = MyTable();
            JObject item = ServerState.GiftItem(d.Value<int?>("item_id") ?? 0);
            string toId = d.Value<string>("to_id");
            _note += " item " + d["item_id"] + " to " + toId;
            if (item == null)
                throw new Refusal("item_not_found");
            Player to = ServerState.ById(toId);
            if (to == null || to == Me || !table.Users.Contains(to))
                throw new Refusal("user_not_found");
            if (item.Value<bool>("is_vip") && !ServerState.IsVip(Me))
                throw new Refusal("not_vip");
            int cost = item.Value<int>("cost");
            bool gem = item.Value<string>("cost_type") == "gem";
            if ((gem ? Me.Gem : Me.Coin) < cost)
                throw new Refusal(gem ? "insufficient_gem" : "insufficient_coin");
            if (gem) Me.Gem -= cost; else Me.Coin -= cost;
            if (item.Value<string>("category_type") == "card")
                to.Card = item;
            else
                to.SelectedItem = item;
            Reply(item);
            var received = new JObject { ["sender"] = Me.Profile(), ["to_id"] = to.Id, ["item"] = item };
            var changed = new JObject { ["user_id"] = to.Id, ["item"] = item };
            foreach (Player p in table.Users)
            {
                SendEvent(p.Id, "received_gift", received);
                SendEvent(p.Id, "item_changed", changed);
            }
        }
    }
}
