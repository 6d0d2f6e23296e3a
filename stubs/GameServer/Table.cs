// The game server stand-in (not the real server): play at a table (State.Tables.cs seats the players). A seated
// player starts the countdown (start_count_down); at its end bots fill the empty seats, the cards are dealt
// (start_game) and the bids are taken in turn, from the dealer's left: Spades team — each player once (0..13, -1 blind
// nil), spades are trumps; Auction — each player once, over the highest bid (1..13) or pass (-1), the highest bidder
// sets the trump and leads (all pass: the dealer, the last to bid, takes it at 1). Cards: follow the suit led when possible; the
// trump (spades) is led once broken or when the hand holds nothing else; the trick goes to the
// highest trump, else to the highest card of the suit led. After 13 tricks the round's scores (round_scores): Spades
// team — a side that makes its bid scores 10 a bid trick and a bag a trick over (10 bags: -100), else -10 a bid trick,
// nil ±100, blind nil ±200; Auction — the highest bidder scores its tricks if it made the bid, else -bid; the others
// their tricks. A short game: it ends after two rounds, or earlier when a side reaches the max ending (or falls to
// -min ending); the winners share the vault (the bets less the commission). Bots act after a short delay; a player
// whose time runs out is played for (bid 1 / pass, spades, the lowest card that may be played; timeout_turn), and
// after two turns in a row so is taken off the table (kicked_from_table).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public struct PlayingCard
    {
        public int Type;    // 1 clubs, 2 diamonds, 3 hearts, 4 spades (SPConstants.CardType)
        public int Value;   // 2..14 (the ace)

        public PlayingCard(int type, int value) { Type = type; Value = value; }

        public JObject Json() { return new JObject { ["type"] = Type, ["value"] = Value }; }

        public override string ToString() { return Type + "_" + Value; }
    }

    public partial class Table
    {
        public const int NoBid = -10;          // MPlayer.bid when the player has not bid
        public const int Rounds = 2;           // the stand-in's short game
        public const int CountDownMs = 5000;
        public const int SeatedGraceMs = 1000; // the client opens the game scene before the countdown comes
        public const int BotDelayMs = 300;
        public const int DealDelayMs = 2000;   // the client deals the cards before the first bid
        public const int RoundPauseMs = 4000;  // the score board between rounds
        public const int ResetPauseMs = 8000;  // the game over popup before the table is reset
        public const int TimeoutGraceMs = 2000;
        public const int KickAfterTimeouts = 2;  // turns in a row played for the player: kicked_from_table

        static int _lastBotId;
        static readonly string[] BotNames = { "Ada", "Bora", "Cem", "Deniz", "Ece", "Fikret", "Gül", "Hakan" };
        static readonly Random Random = new Random();

        public readonly HashSet<Player> Bots = new HashSet<Player>();
        public readonly List<PlayingCard>[] Hands = { new List<PlayingCard>(), new List<PlayingCard>(), new List<PlayingCard>(), new List<PlayingCard>() };
        public readonly int[] Bids = { NoBid, NoBid, NoBid, NoBid };
        public readonly int[] Made = new int[4];
        public readonly int[] TotalScore = new int[4];
        public readonly int[] TotalBag = new int[4];
        public readonly PlayingCard?[] TrickCards = new PlayingCard?[4];
        public readonly List<PlayingCard> UsedCards = new List<PlayingCard>();
        public readonly JArray RoundScores = new JArray();
        public int Dealer = -1;
        public int Turn;
        public int Trump;
        public int MaxBid;
        public int Round;
        public int Trick;
        public int Vault;
        public int Declarer = -1;               // Auction: the highest bidder
        public int Leader;                      // the seat that led the trick
        public bool SpadesBroken;
        public bool GameIsOver;

        readonly Player[] _seen = new Player[4];   // the seats as the players were last told
        readonly Dictionary<Player, int> _timeouts = new Dictionary<Player, int>();
        long _seatedSince, _countDownEndsAt, _nextActAt, _turnEndsAt;
        bool _countingDown;

        public bool IsAuction { get { return GameType.StartsWith("auction"); } }
        public bool InGame { get { return Status == "bidding" || Status == "set_trump" || Status == "inplay" || (Status == "finished" && !GameIsOver); } }
        public bool IsBot(Player p) { return p != null && Bots.Contains(p); }

        static long Ms() { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }

        // ---- the JSON the client reads ----

        /// MPlayer's keys for a seat, with the hand for its own player only.
        public JObject PlayerJson(int seat, Player viewer)
        {
            JObject json = SeatJson(seat, viewer);
            Player p = Seats[seat];
            bool team = IsTeam;
            int partner = (seat + 2) % 4;
            json["bid"] = Bids[seat] == NoBid ? null : (JToken)Bids[seat];
            json["made"] = Made[seat];
            json["bag"] = Math.Max(0, Made[seat] - Math.Max(Bids[seat], 0));
            json["round_score"] = LastRoundScore(seat);
            json["total_score"] = TotalScore[seat];
            json["total_bag"] = team ? TotalBag[seat] : 0;
            json["hand"] = p == viewer ? new JArray(Hands[seat].Select(c => c.Json())) : new JArray();
            json["is_bot"] = IsBot(p);
            ((JObject)json["profile_info"])["is_bot"] = IsBot(p);
            return json;
        }

        int LastRoundScore(int seat)
        {
            return RoundScores.Count == 0 ? 0 : RoundScores.Last()[seat].Value<int>("round_score");
        }

        partial void Extend(JObject json, Player viewer)
        {
            json["status"] = Status;
            json["max_bid"] = MaxBid;
            json["dealer"] = Math.Max(Dealer, 0);
            json["turn"] = Turn;
            json["round"] = Round;
            json["trump"] = Trump;
            json["vault"] = Vault;
            json["updated_at"] = UpdatedAt;
            json["spades_broken"] = SpadesBroken;
            json["trick"] = Trick;
            json["round_scores"] = RoundScores.DeepClone();
            json["trick_cards"] = new JArray(TrickCards.Select(c => c.HasValue ? (JToken)c.Value.Json() : JValue.CreateNull()));
            json["used_cards"] = new JArray(UsedCards.Select(c => c.Json()));
            var seats = new JObject();
            for (int i = 0; i < 4; i++)
                seats[i.ToString()] = Seats[i] != null ? PlayerJson(i, viewer) : null;
            json["seats"] = seats;
        }

        /// The cards the viewer may play now (its turn in play), else null.
        public JArray AvailableCards(Player viewer)
        {
            int seat = SeatOf(viewer);
            if (seat < 0 || seat != Turn || Status != "inplay")
                return null;
            return new JArray(Playable(seat).Select(c => c.Json()));
        }

        // ---- sending ----

        /// Sends an event to everyone at the table, built for each of them; the acting player (if any) gets it as the
        /// reply to its command instead.
        void Emit(string name, Func<Player, JToken> data, Player actor = null, Action<string, JToken> reply = null)
        {
            foreach (Player p in Users.ToList())
            {
                if (p == actor && reply != null)
                    reply(name, data(p));
                else
                    Endpoint.SendEvent(p.Id, name, data(p));
            }
            if (actor != null && reply != null && !Users.Contains(actor))
                reply(name, data(actor));
        }

        void Log(string what)
        {
            Program.Log("table " + Id + " " + what);
        }

        string Who(int seat)
        {
            Player p = Seats[seat];
            return "seat " + seat + " (" + (p == null ? "empty" : p.Name + (IsBot(p) ? ", bot" : "")) + ")";
        }

        // ---- the seats ----

        Player NewBot()
        {
            int n = ++_lastBotId;
            var bot = new Player { Id = "bot" + n, Name = BotNames[n % BotNames.Length], Method = "bot", Country = "TR" };
            Bots.Add(bot);
            return bot;
        }

        void MarkSeat(Player p, int seat)
        {
            if (p == null || IsBot(p) || (seat < 0 && ServerState.SeatedTable(p) != null))
                return;
            p.LastSeat = seat < 0 ? null : new JObject { ["table_id"] = Id, ["room_id"] = Room.Id, ["seat"] = seat, ["bet"] = Room.Bet };
            if (p.GameState != null)
                p.GameState["is_playing"] = seat >= 0;
        }

        /// Tells the players of seats taken or freed elsewhere (quick_play, leaving the table); a seat freed during a
        /// game is taken by a bot.
        void SyncSeats()
        {
            for (int i = 0; i < 4; i++)
            {
                Player was = _seen[i], now = Seats[i];
                if (was == now)
                    continue;
                if (was != null && !IsBot(was))
                {
                    MarkSeat(was, -1);
                    JObject gone = StandJson(was, i);
                    Emit("player_stand", p => gone, was);
                    Log("player_stand " + was.Name + " seat " + i);
                }
                if (now == null && InGame)
                    Seats[i] = now = NewBot();
                if (now != null)
                {
                    MarkSeat(now, i);
                    foreach (Player p in Users.Where(u => u != now).ToList())
                        Endpoint.SendEvent(p.Id, "player_sit", PlayerJson(i, p));
                    if (_countingDown && !IsBot(now))
                        Endpoint.SendEvent(now.Id, "start_count_down", (int)Math.Max(0, _countDownEndsAt - Ms()));
                    Log("player_sit " + Who(i));
                }
                _seen[i] = now;
            }
        }

        /// The MPlayer of a player leaving a seat (the seat's data, the player's profile).
        JObject StandJson(Player p, int seat)
        {
            Player sitting = Seats[seat];
            Seats[seat] = p;
            JObject json = PlayerJson(seat, null);
            Seats[seat] = sitting;
            return json;
        }

        /// sit_table: an empty seat. Reply MPlayer; the others get player_sit.
        public void Sit(Player p, int seat, Action<string, JToken> reply)
        {
            Seats[seat] = p;
            _seen[seat] = p;
            MarkSeat(p, seat);
            UpdatedAt = ServerState.Now();
            reply(null, PlayerJson(seat, p));
            foreach (Player other in Users.Where(u => u != p).ToList())
                Endpoint.SendEvent(other.Id, "player_sit", PlayerJson(seat, other));
            if (_countingDown)
                Endpoint.SendEvent(p.Id, "start_count_down", (int)Math.Max(0, _countDownEndsAt - Ms()));
            Log("player_sit " + Who(seat));
        }

        /// stand_table (and leave_table): during a game the player pays the penalty and a bot takes the seat. The
        /// reply goes first, then player_stand to the others and player_sit (the bot) to all. Returns the penalty.
        public int Stand(Player p, Action reply)
        {
            int seat = SeatOf(p);
            if (seat < 0)
            {
                reply();
                return 0;
            }
            JObject gone = PlayerJson(seat, null);
            bool inGame = InGame;
            int penalty = inGame ? Math.Min(p.Coin, Http.Param("penalty_ratio") * Room.Bet / 100) : 0;
            p.Coin -= penalty;
            Seats[seat] = inGame ? NewBot() : null;
            _seen[seat] = Seats[seat];
            MarkSeat(p, -1);
            UpdatedAt = ServerState.Now();
            reply();
            foreach (Player other in Users.Where(u => u != p).ToList())
                Endpoint.SendEvent(other.Id, "player_stand", gone);
            Log("player_stand " + p.Name + " seat " + seat + (inGame ? ", penalty " + penalty + ", a bot takes the seat" : ""));
            if (Seats[seat] != null)
            {
                Emit("player_sit", v => PlayerJson(seat, v));
                Log("player_sit " + Who(seat));
            }
            return penalty;
        }

        // ---- the frame of the table: countdown, bots, timeouts, pauses ----

        public void Tick()
        {
            SyncSeats();
            long now = Ms();
            bool humanSeated = Seats.Any(s => s != null && !IsBot(s));
            switch (Status)
            {
                case "not_started":
                    if (!humanSeated)
                    {
                        _countingDown = false;
                        _seatedSince = 0;
                    }
                    else if (!_countingDown)
                    {
                        if (_seatedSince == 0)
                            _seatedSince = now;
                        if (now >= _seatedSince + SeatedGraceMs)
                        {
                            _countingDown = true;
                            _countDownEndsAt = now + CountDownMs;
                            Emit("start_count_down", p => CountDownMs);
                            Log("start_count_down " + CountDownMs + " ms");
                        }
                    }
                    else if (now >= _countDownEndsAt)
                    {
                        _countingDown = false;
                        _seatedSince = 0;
                        StartGame();
                    }
                    break;
                case "bidding":
                case "set_trump":
                case "inplay":
                    if (now < _nextActAt)
                        break;
                    if (IsBot(Seats[Turn]))
                        BotAct();
                    else if (now >= _turnEndsAt)
                        TimeOut();
                    break;
                case "finished":
                    if (now < _nextActAt)
                        break;
                    if (GameIsOver)
                        Reset();
                    else
                        StartRound("start_next_round");
                    break;
            }
        }

        void NextTurn(int turn, long delay = BotDelayMs)
        {
            Turn = turn;
            UpdatedAt = ServerState.Now();
            if (!IsBot(Seats[turn]))
                Log("turn " + Who(turn) + " " + Status);
            long now = Ms();
            _nextActAt = now + delay;
            string time = Status == "bidding" ? "bid_time" : Status == "set_trump" ? "set_trump_time" : "play_time";
            _turnEndsAt = now + Http.Param(time) + (Status == "bidding" ? 10000 : TimeoutGraceMs);
        }

        // ---- dealing ----

        void StartGame()
        {
            for (int i = 0; i < 4; i++)
                if (Seats[i] == null)
                {
                    Seats[i] = NewBot();
                    _seen[i] = Seats[i];
                    Emit("player_sit", v => PlayerJson(i, v));
                    Log("player_sit " + Who(i));
                }
            int commission = Http.Param("commission");
            Vault = Room.Bet * 4 * (100 - commission) / 100;
            foreach (Player p in Seats.Where(s => !IsBot(s)))
                p.Coin = Math.Max(0, p.Coin - Room.Bet);
            Array.Clear(TotalScore, 0, 4);
            Array.Clear(TotalBag, 0, 4);
            RoundScores.Clear();
            Round = 0;
            GameIsOver = false;
            if (Dealer < 0)
                Dealer = Random.Next(4);
            StartRound("start_game");
        }

        /// Deals a round: start_game or start_next_round.
        void StartRound(string eventName)
        {
            Dealer = (Dealer + 1) % 4;
            Round++;
            var deck = new List<PlayingCard>();
            for (int type = 1; type <= 4; type++)
                for (int value = 2; value <= 14; value++)
                    deck.Add(new PlayingCard(type, value));
            deck = deck.OrderBy(c => Random.Next()).ToList();
            for (int i = 0; i < 4; i++)
            {
                Hands[i].Clear();
                Hands[i].AddRange(deck.Skip(i * 13).Take(13).OrderBy(c => c.Type).ThenBy(c => c.Value));
                Bids[i] = NoBid;
                Made[i] = 0;
                TrickCards[i] = null;
            }
            UsedCards.Clear();
            Trick = 0;
            MaxBid = 0;
            Declarer = -1;
            Leader = (Dealer + 1) % 4;
            Trump = IsAuction ? 0 : 4;
            SpadesBroken = false;
            Status = "bidding";
            Log(eventName + " round " + Round + ", dealer " + Dealer);
            for (int i = 0; i < 4; i++)
                if (!IsBot(Seats[i]))
                    Log("hand " + Who(i) + ": " + string.Join(" ", Hands[i]));
            NextTurn((Dealer + 1) % 4, DealDelayMs);
            Emit(eventName, p => Json(p));
        }

        // ---- bids and the trump ----

        /// Why the seat cannot bid that now, or null.
        public string BidRefusal(int seat, int bid)
        {
            if (Status != "bidding")
                return "not_bidding";
            if (seat != Turn)
                return "not_your_turn";
            if (IsAuction ? bid != -1 && (bid <= MaxBid || bid > 13) : bid < -1 || bid > 13)
                return "invalid_bid";
            return null;
        }

        public void Bid(int seat, int bid, Action<string, JToken> reply = null)
        {
            Player actor = Seats[seat];
            if (reply != null)
                _timeouts.Remove(actor);
            Bids[seat] = bid;
            MaxBid = Math.Max(MaxBid, bid);
            if (IsAuction && bid > 0)
                Declarer = seat;
            Log("bid " + Who(seat) + ": " + bid);
            int next = (seat + 1) % 4;
            if (Bids[next] == NoBid)
            {
                NextTurn(next);
                Emit("next_bidding", p => new JObject
                {
                    ["seat"] = seat, ["bid"] = bid, ["turn"] = Turn, ["updated_at"] = UpdatedAt, ["max_bid"] = MaxBid,
                }, actor, reply);
                return;
            }
            if (IsAuction && Declarer < 0)
            {
                // all passed: the last to bid (the dealer) takes the auction with the lowest bid
                Declarer = seat;
                Bids[seat] = MaxBid = 1;
                Log("all passed: " + Who(seat) + " takes it at 1");
            }
            Status = IsAuction ? "set_trump" : "inplay";
            NextTurn(IsAuction ? Declarer : next);
            Emit("next_state", p => StateJson(seat, bid, p), actor, reply);
            Log("next_state " + Status + ", turn " + Who(Turn));
        }

        JObject StateJson(int seat, int bid, Player viewer)
        {
            var json = new JObject
            {
                ["seat"] = seat, ["bid"] = bid, ["turn"] = Turn, ["trump"] = Trump, ["max_bid"] = MaxBid,
                ["status"] = Status, ["updated_at"] = UpdatedAt,
            };
            JArray available = AvailableCards(viewer);
            if (available != null)
                json["available_cards"] = available;
            return json;
        }

        public string TrumpRefusal(int seat, int trump)
        {
            if (Status != "set_trump")
                return "not_setting_trump";
            if (seat != Turn)
                return "not_your_turn";
            if (trump < 1 || trump > 4)
                return "invalid_trump";
            return null;
        }

        public void SetTrump(int seat, int trump, Action<string, JToken> reply = null)
        {
            Player actor = Seats[seat];
            if (reply != null)
                _timeouts.Remove(actor);
            Trump = trump;
            Status = "inplay";
            NextTurn(seat);
            Emit("next_state", p => StateJson(seat, MaxBid, p), actor, reply);
            foreach (Player p in Users.Where(u => u != actor || reply == null).ToList())
                Endpoint.SendEvent(p.Id, "trump_set", new JObject { ["seat"] = seat, ["trump"] = trump });
            Log("trump_set " + Who(seat) + ": " + trump + ", turn " + Who(Turn));
        }

        // ---- the cards ----

        /// The suit of the trick's first card, 0 before it.
        int LedSuit
        {
            get { return TrickCards[Leader].HasValue ? TrickCards[Leader].Value.Type : 0; }
        }

        /// The cards of the seat's hand that may be played now: of the suit led when it has any, else all; a lead
        /// before the trump is broken, any but the trump unless the hand holds nothing else.
        public List<PlayingCard> Playable(int seat)
        {
            int led = LedSuit;
            List<PlayingCard> hand = Hands[seat];
            if (led == 0 && !SpadesBroken && hand.Any(c => c.Type != Trump))
                return hand.Where(c => c.Type != Trump).ToList();
            return led != 0 && hand.Any(c => c.Type == led) ? hand.Where(c => c.Type == led).ToList() : hand.ToList();
        }

        public string PlayRefusal(int seat, PlayingCard card)
        {
            if (Status != "inplay")
                return "not_playing";
            if (seat != Turn)
                return "not_your_turn";
            if (!Hands[seat].Contains(card))
                return "card_not_in_hand";
            if (!Playable(seat).Contains(card))
                return LedSuit == 0 ? "spades_not_broken" : "must_follow_suit";
            return null;
        }

        /// The seat that takes the trick: the highest trump, else the highest card of the suit led.
        public static int TrickWinner(PlayingCard?[] trick, int leader, int trump)
        {
            int best = leader;
            for (int i = 1; i < 4; i++)
            {
                int s = (leader + i) % 4;
                PlayingCard c = trick[s].Value, b = trick[best].Value;
                if ((c.Type == b.Type && c.Value > b.Value) || (c.Type == trump && b.Type != trump))
                    best = s;
            }
            return best;
        }

        public void Play(int seat, PlayingCard card, Action<string, JToken> reply = null)
        {
            Player actor = Seats[seat];
            if (reply != null)
                _timeouts.Remove(actor);
            if (TrickCards.All(c => !c.HasValue))
                Leader = seat;
            Hands[seat].Remove(card);
            TrickCards[seat] = card;
            UsedCards.Add(card);
            bool broken = card.Type == Trump && !SpadesBroken;
            SpadesBroken |= broken;
            var move = new JObject { ["seat"] = seat, ["type"] = "throw_card", ["card"] = card.Json() };
            Log("play " + Who(seat) + ": " + card);

            if (TrickCards.Any(c => !c.HasValue))
            {
                NextTurn((seat + 1) % 4);
                Emit("next_turn", p => Move(move, p, "turn", Turn, "updated_at", UpdatedAt), actor, reply);
            }
            else
            {
                int winner = TrickWinner(TrickCards, Leader, Trump);
                Made[winner]++;
                Trick++;
                Array.Clear(TrickCards, 0, 4);
                move["trick_winner_side"] = winner;
                Log("trick " + Trick + " to " + Who(winner));
                if (Trick < 13)
                {
                    NextTurn(winner);
                    Emit("next_trick", p => Move(move, p, "turn", Turn, "updated_at", UpdatedAt), actor, reply);
                }
                else
                {
                    Turn = winner;
                    UpdatedAt = ServerState.Now();
                    ScoreRound();
                    Status = "finished";
                    GameIsOver = IsGameOver();
                    _nextActAt = Ms() + (GameIsOver ? ResetPauseMs : RoundPauseMs);
                    if (GameIsOver)
                    {
                        JObject result = EndGame();
                        Emit("game_over", p => Move(move, p, "vault", Vault, "status", Status, "turn", Turn,
                            "winner_side", result["winner_side"], "winner_team", result["winner_team"], "game_type", GameType, "table", Json(p)), actor, reply);
                        Log("game_over, winner " + result.ToString(Newtonsoft.Json.Formatting.None));
                    }
                    else
                    {
                        Emit("next_round", p => Move(move, p, "table", Json(p), "updated_at", UpdatedAt), actor, reply);
                        Log("next_round, round " + Round + " scores " + RoundScores.Last().ToString(Newtonsoft.Json.Formatting.None));
                    }
                }
            }
            if (broken)
                Emit("spades_broken", p => new JObject { ["trump"] = Trump });
        }

        JObject Move(JObject move, Player viewer, params object[] keysAndValues)
        {
            var json = (JObject)move.DeepClone();
            for (int i = 0; i < keysAndValues.Length; i += 2)
                json[(string)keysAndValues[i]] = keysAndValues[i + 1] as JToken ?? JToken.FromObject(keysAndValues[i + 1] ?? "");
            JArray available = AvailableCards(viewer);
            if (available != null)
                json["available_cards"] = available;
            return json;
        }

        // ---- scores and the end ----

        void ScoreRound()
        {
            var round = new int[4];
            var bags = new int[4];
            if (IsAuction)
            {
                for (int s = 0; s < 4; s++)
                    round[s] = s == Declarer ? (Made[s] >= MaxBid ? Made[s] : -MaxBid) : Made[s];
            }
            else
            {
                for (int side = 0; side < 2; side++)
                {
                    int a = side, b = side + 2;
                    int bid = Math.Max(Bids[a], 0) + Math.Max(Bids[b], 0);
                    int made = 0, score = 0;
                    foreach (int s in new[] { a, b })
                    {
                        if (Bids[s] <= 0)
                            score += (Made[s] == 0 ? 1 : -1) * (Bids[s] < 0 ? 200 : 100);
                        else
                            made += Made[s];
                    }
                    int over = made - bid;
                    score += made >= bid ? 10 * bid + over : -10 * bid;
                    int teamBags = TotalBag[a] + (made >= bid ? over : 0);
                    if (teamBags >= 10)
                    {
                        score -= 100;
                        teamBags -= 10;
                    }
                    foreach (int s in new[] { a, b })
                    {
                        round[s] = score;
                        bags[s] = Math.Max(0, Made[s] - Math.Max(Bids[s], 0));
                        TotalBag[s] = teamBags;
                    }
                }
            }
            var scores = new JArray();
            for (int s = 0; s < 4; s++)
            {
                TotalScore[s] += round[s];
                scores.Add(new JObject
                {
                    ["seat"] = s, ["bid"] = Bids[s] == NoBid ? null : (JToken)Bids[s], ["made"] = Made[s],
                    ["bag"] = IsAuction ? 0 : bags[s], ["round_score"] = round[s], ["total_score"] = TotalScore[s],
                    ["total_bag"] = IsAuction ? 0 : TotalBag[s],
                });
            }
            RoundScores.Add(scores);
        }

        bool IsGameOver()
        {
            int[] ending = IsAuction ? Room.AuctionEnding : Room.SpadesTeamEnding;
            return Round >= Rounds || TotalScore.Any(s => s >= ending[1] || s <= -ending[0]);
        }

        /// The winners (the side with the highest total) share the vault; everyone's stats count the game.
        JObject EndGame()
        {
            int winnerSide = Array.IndexOf(TotalScore, TotalScore.Max());
            bool team = IsTeam;
            Func<int, bool> won = s => team ? s % 2 == winnerSide % 2 : s == winnerSide;
            string stats = IsAuction ? "auction_stats" : team ? "spades_team_stats" : "spades_stats";
            for (int s = 0; s < 4; s++)
            {
                Player p = Seats[s];
                if (IsBot(p))
                    continue;
                bool w = won(s);
                if (w)
                    p.Coin += Vault / (team ? 2 : 1);
                p.XP += w ? 50 : 10;
                p.Level = 1 + p.XP / 100;   // a level a hundred XP (the level-up popup follows a rise)
                if (w) p.TotalWon++; else p.TotalLost++;
                foreach (string key in new[] { "general_stats", stats })
                {
                    JObject st = p.Stats[key];
                    int games = st.Value<int>("total_games") + 1, wins = st.Value<int>("total_won") + (w ? 1 : 0);
                    st["total_games"] = games;
                    st["total_won"] = wins;
                    st["win_rate"] = 100 * wins / games;
                    ((JArray)st["last_games"]).Add(w ? 1 : 0);
                    // the rounds' bids: made (Auction: the highest bidder's only), nil and blind nil (Spades) without a trick
                    foreach (JArray round in RoundScores)
                    {
                        int bid = round[s].Value<int>("bid"), made = round[s].Value<int>("made");
                        if (IsAuction ? bid == round.Max(x => x.Value<int>("bid")) : bid > 0)
                            CountRate(st, "bid", made >= bid);
                        else if (!IsAuction)
                            CountRate(st, bid == 0 ? "nill" : "blind_nill", made == 0);
                    }
                }
            }
            return new JObject { ["winner_side"] = winnerSide, ["winner_team"] = team ? (winnerSide % 2 == 0 ? "a" : "b") : null };
        }

        /// One more try in the stats (<name>_count, <name>_made) and its <name>_success_rate.
        static void CountRate(JObject st, string name, bool success)
        {
            int count = (st.Value<int?>(name + "_count") ?? 0) + 1, made = (st.Value<int?>(name + "_made") ?? 0) + (success ? 1 : 0);
            st[name + "_count"] = count;
            st[name + "_made"] = made;
            st[name + "_success_rate"] = 100 * made / count;
        }

        /// After the game over popup: the bots leave, the table waits for its next game (reset_table).
        void Reset()
        {
            for (int i = 0; i < 4; i++)
                if (IsBot(Seats[i]))
                {
                    Seats[i] = null;
                    _seen[i] = null;
                }
            Bots.Clear();
            Status = "not_started";
            GameIsOver = false;
            Round = 0;
            Trick = 0;
            MaxBid = 0;
            Trump = 0;
            Vault = 0;
            SpadesBroken = false;
            RoundScores.Clear();
            UsedCards.Clear();
            Array.Clear(TotalScore, 0, 4);
            Array.Clear(TotalBag, 0, 4);
            for (int i = 0; i < 4; i++)
            {
                Hands[i].Clear();
                Bids[i] = NoBid;
                Made[i] = 0;
                TrickCards[i] = null;
            }
            UpdatedAt = ServerState.Now();
            Emit("reset_table", p => Json(p));
            Log("reset_table");
        }

        // ---- bots and timeouts ----

        void BotAct()
        {
            int seat = Turn;
            List<PlayingCard> hand = Hands[seat];
            if (Status == "bidding")
            {
                int tricks = hand.Count(c => c.Value == 14) + hand.Count(c => c.Value == 13 && hand.Count(x => x.Type == c.Type) < 6)
                    + hand.Count(c => c.Type == 4 && c.Value < 13 && c.Value >= 11) + Math.Max(0, hand.Count(c => c.Type == 4) - 3);
                if (IsAuction)
                    Bid(seat, tricks + 1 > MaxBid && tricks >= 3 ? MaxBid + 1 : -1);
                else
                    Bid(seat, Math.Max(1, Math.Min(tricks, 6)));
            }
            else if (Status == "set_trump")
                SetTrump(seat, Enumerable.Range(1, 4).OrderByDescending(t => hand.Count(c => c.Type == t)).ThenByDescending(t => hand.Where(c => c.Type == t).Sum(c => c.Value)).First());
            else
            {
                List<PlayingCard> playable = Playable(seat);
                // the highest card when leading, else the lowest that may be played
                Play(seat, LedSuit == 0 ? playable.OrderBy(c => c.Value).Last() : playable.OrderBy(c => c.Value).First());
            }
        }

        void TimeOut()
        {
            int seat = Turn;
            Player p = Seats[seat];
            Log("timeout " + Who(seat));
            if (Status == "bidding")
                Bid(seat, IsAuction ? -1 : 1);
            else if (Status == "set_trump")
                SetTrump(seat, 4);
            else
            {
                PlayingCard card = Playable(seat).OrderBy(c => c.Value).First();
                int next = (seat + 1) % 4;
                Emit("timeout_turn", v => new JObject { ["seat"] = seat, ["card"] = card.Json(), ["turn"] = next, ["updated_at"] = ServerState.Now() });
                Play(seat, card);
            }
            int count;
            _timeouts[p] = count = (_timeouts.TryGetValue(p, out count) ? count : 0) + 1;
            if (count >= KickAfterTimeouts && SeatOf(p) >= 0)
            {
                // away from the table: taken off it as after leave_table
                _timeouts.Remove(p);
                Stand(p, () => Endpoint.SendEvent(p.Id, "kicked_from_table", null));
                ServerState.LeaveTable(p);
                Log("kicked_from_table " + p.Name);
            }
        }
    }

    public static partial class ServerState
    {
        /// The tables' frame: ten times a second, under the state's lock.
        static readonly System.Threading.Timer TableTicker = new System.Threading.Timer(_ =>
        {
            lock (Sync)
            {
                foreach (Table t in Tables.ToList())
                {
                    try { t.Tick(); }
                    catch (Exception e) { Program.Log("table " + t.Id + " error: " + e); }
                }
            }
        }, null, 100, 100);

        /// go_last_seat: {table: MTable, available_cards} of the table the player is seated at, or null.
        public static JObject LastSeatReply(Player p)
        {
            Table table = SeatedTable(p);
            if (table == null)
                return null;
            var reply = new JObject { ["table"] = table.Json(p) };
            JArray available = table.AvailableCards(p);
            if (available != null)
                reply["available_cards"] = available;
            return reply;
        }

        /// The table the player is seated at, or null.
        public static Table SeatedTable(Player p)
        {
            return Tables.FirstOrDefault(t => t.SeatOf(p) >= 0);
        }
    }
}
