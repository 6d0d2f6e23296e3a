// Table play through the program: the server stand-in and the game as processes, the player acting on the
// game scene as the host's commands do (panels, cards, popups) while the server's bots and clock play the others;
// then the rules and error paths it rests on. The server's log says whose turn it is and what was played.
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

public class TableTests
{
    /// Quick play from the menu (0 Spades team, 1 Auction): the game scene at a table; returns the table's id.
    static int QuickPlay(ServerProcess server, GameProcess game, int gameType)
    {
        // The log position is taken before the calls, so the quick_play line found below is the
        // one this call causes. The first test quick-plays twice, and without this it would read
        // the earlier table's line.
        int from = server.Log.Length;
        // Two steps: open quick play from the menu, then pick the type in the popup, with gameType
        // as the argument.
        game.Do("call MenuScene MenuSceneController.QuickPlay");
        game.Do("call gameTypePopUp GameTypePopUp.SelectGameType " + gameType);
        // The log is read only once the screen shows the game scene, so the server has answered by
        // then.
        game.WaitFor("GameSceneController");
        // Group 1 is the table number. For example, "ws quick_play user 1 xyz ok table 7 seat 0"
        // gives 7. The pattern is not anchored at the end, so text after the number does not
        // matter.
        return int.Parse(Next(server, ref from, @"ws quick_play user \d+ \w+ ok table (\d+)").Groups[1].Value);
    }

    /// Waits for the pattern in the server's log after from; from moves past it.
    static Match Next(ServerProcess server, ref int from, string pattern, int seconds = 30)
    {
        // m is set inside the polling lambda. Wait throws TimeoutException when the pattern never
        // matches, so after Wait returns, m holds a successful match.
        Match m = null;
        // A lambda cannot capture a ref parameter, so the start position is copied into a local
        // first.
        int start = from;
        // Each 50 ms poll matches against the whole current log, starting at the given index.
        ServerProcess.Wait(() => (m = new Regex(pattern).Match(server.Log, start)).Success, seconds);
        // from moves to the end of the match, so the next call does not find the same line again.
        // A match at index 100 of length 40 leaves from at 140.
        from = m.Index + m.Length;
        return m;
    }

    /// <summary>
    /// Counts non-overlapping regex matches over the whole text.
    /// </summary>
    static int Count(string text, string pattern)
    {
        return Regex.Matches(text, pattern).Count;
    }

    /// The object's line and the lines indented under it.
    static string Under(string screen, string name)
    {
        // Splits on '\n' only, the same line separator that GameProcess.Do looks for in the
        // output.
        var lines = screen.Split('\n');
        // Takes the first line whose trimmed text is "name:..." or exactly the name. "southPlayer"
        // matches "  southPlayer: ..." but not "  southPlayerX: ...", because the colon must
        // follow the name directly.
        int start = Array.FindIndex(lines, l => l.TrimStart().StartsWith(name + ":") || l.Trim() == name);
        // A missing object gives "", so Contains checks on it fail and DoesNotContain checks pass.
        if (start < 0) return "";
        // depth is the object line's count of leading whitespace characters.
        int depth = lines[start].Length - lines[start].TrimStart().Length;
        // Takes the following lines while they are indented deeper than the object line. With the
        // object at 4 spaces, lines at 6 are kept, and the first line at 4 or fewer ends the
        // block. An empty line also ends the block, because its indent is 0.
        return string.Join("\n", new[] { lines[start] }.Concat(lines.Skip(start + 1).TakeWhile(l => l.Length - l.TrimStart().Length > depth)));
    }

    /// The cards on the screen in order (as name#N counts them): face (null when face down), and whether dimmed.
    static (string face, bool dimmed)[] Cards(string screen)
    {
        // The order of the card lines on the screen is the order used for the #N index in the call
        // command, so Tap can turn a position here into "cardPrefab(Clone)#N".
        var lines = screen.Split('\n');
        return lines.Select((l, i) => (l, i)).Where(x => x.l.Contains("cardPrefab(Clone): Card {"))
            .Select(x =>
            {
                // The face is read only from the line right after the card line, when it is an
                // indented "cardImage: image d_n". Otherwise the card counts as face down (null).
                var face = Regex.Match(x.i + 1 < lines.Length ? lines[x.i + 1] : "", @"^\s+cardImage: image (\d_\d+)");
                // A card is dimmed when the second line below it starts with "shadow:".
                bool dimmed = x.i + 2 < lines.Length && lines[x.i + 2].TrimStart().StartsWith("shadow:");
                // Dimmed is reported only for face-up cards, so a face-down card is never counted
                // as dimmed.
                return (face.Success ? face.Groups[1].Value : null, face.Success && dimmed);
            }).ToArray();
    }

    /// The cards played at the table since its last deal.
    static string[] Played(ServerProcess server, int table)
    {
        // The log is read once, so the deal marker and the plays come from the same snapshot.
        string log = server.Log;
        // Takes the later of the two deal markers. LastIndexOf gives -1 when a marker is absent.
        // When neither is present, the Math.Max below turns -1 into 0 and the whole log is
        // scanned.
        int deal = Math.Max(log.LastIndexOf("table " + table + " start_game"), log.LastIndexOf("table " + table + " start_next_round"));
        // Collects the played face, in log order, from every play line of this table after the
        // deal.
        return Regex.Matches(log.Substring(Math.Max(deal, 0)), "table " + table + @" play seat \d \([^)]*\): (\d_\d+)").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
    }

    /// Taps the card (face up, on the screen) twice, select then throw, as a finger would: each touch and its lift
    /// on the same card, wherever the cards have moved meanwhile.
    static void Tap(GameProcess game, string screen, string face)
    {
        // Four calls for one card: the first down/up pair selects it, and the second pair throws
        // it.
        foreach (string step in new[] { "PointerDown", "PointerUp", "PointerDown", "PointerUp" })
        {
            // The card's position is looked up again in the latest screen before each step,
            // because its #N index can change as the cards move. FindIndex's -1 becomes 0 after
            // the +1, since #N counts from 1.
            int n = Array.FindIndex(Cards(screen), c => c.face == face) + 1;
            // When the card is no longer on the screen, the remaining steps are skipped without
            // failing. Callers then check the server log themselves.
            if (n == 0) return;
            // The output of each step holds the new screen ("show"), and the next lookup uses it.
            screen = game.Do("call cardPrefab(Clone)#" + n + " Card." + step);
        }
    }

    /// My next turn at the table (after from): its status (bidding, set_trump, inplay) and my seat.
    static (string status, int seat) MyTurn(ServerProcess server, ref int from, int table, string name, int seconds = 40)
    {
        // Group 1 is the seat digit and group 2 the status word. Since from moves past the match,
        // successive calls return successive turns of this player.
        var m = Next(server, ref from, "table " + table + @" turn seat (\d) \(" + name + @"\) (\w+)", seconds);
        return (m.Groups[2].Value, int.Parse(m.Groups[1].Value));
    }

    /// <summary>
    /// Counts every bid, play or trump_set line this player has at the table. Act treats a rise in
    /// this count as proof that its action reached the server.
    /// </summary>
    static int Acts(ServerProcess server, int table, string name)
    {
        return Count(server.Log, "table " + table + @" (bid|play|trump_set) seat \d \(" + name + @"\)");
    }

    /// Takes my turn as the screen offers it: the Spades pre-bid (see cards) and bid, the Auction bid (bid; -1 passes),
    /// the trump, or the first card that may be played (not dimmed, not on the table).
    static void Act(ServerProcess server, GameProcess game, int table, string name, string status, int bid = 3, int trump = 4)
    {
        // The count before acting. The loop below ends as soon as it changes.
        int acts = Acts(server, table, name);
        // At most 40 attempts. Attempts that find no matching panel go straight to the next one,
        // after the 0.2 s wait below.
        for (int attempt = 0; attempt < 40 && Acts(server, table, name) == acts; attempt++)
        {
            // Lets frames run briefly and returns the current screen.
            string screen = game.Do("wait 0.2");
            // The pre-bid panel is checked before the Spades bidding panel. Choosing "see cards"
            // (15) is followed by the bidding panel on a later attempt (see the test below that
            // waits for it), while blind nil (14) is itself logged as a bid of -1.
            if (status == "bidding" && screen.Contains("prebiddingPanel: PrebiddingPanel"))
                SeeCards(game, 15);
            else if (status == "bidding" && screen.Contains("spadesBiddingPanel: SpadesBiddingPanel"))
                game.Do("call spadesBiddingPanel SpadesBiddingPanel.Bid " + bid);
            else if (status == "bidding" && screen.Contains("auctionBiddingPanel: AuctionBiddingPanel"))
                game.Do("call auctionBiddingPanel AuctionBiddingPanel.Bid " + bid);
            else if (status == "set_trump" && screen.Contains("selectTrumpPanel: SelectTrumpPanel"))
                game.Do("call selectTrumpPanel SelectTrumpPanel.SelectTrump " + trump);
            else if (status == "inplay")
            {
                // Cards played since the deal can still show face up on the table, so they are
                // left out of the hand.
                var played = Played(server, table);
                // Takes the first face-up, undimmed card of the hand. When there is none, the
                // default tuple has a null face.
                var card = Cards(screen).FirstOrDefault(c => c.face != null && !c.dimmed && !played.Contains(c.face));
                // With no playable card yet, nothing is tapped, and the 2 s wait below runs before
                // the next attempt.
                if (card.face != null)
                    Tap(game, screen, card.face);
            }
            else
                continue;
            // After an action, waits up to 2 s for the server log to show it before trying again,
            // so the same action is not sent twice while it is still on its way.
            var until = DateTime.Now.AddSeconds(2);
            while (Acts(server, table, name) == acts && DateTime.Now < until) Thread.Sleep(50);
        }
        // Fails the test when 40 attempts passed and the server logged no new action by this
        // player.
        Assert.NotEqual(acts, Acts(server, table, name));
    }

    /// The pre-bid panel's choice (15 see cards, 14 blind nil) once the dealt cards have come to my hand (the panel
    /// shows while the last of them fly: only the cards in hand turn their faces).
    static void SeeCards(GameProcess game, int choice)
    {
        // A fixed pause, not a poll: the choice is sent after 1.5 s, whatever the screen shows by
        // then.
        Thread.Sleep(1500);
        // 15 chooses "see cards" and 14 chooses blind nil. The call passes the number to
        // PrebiddingPanel.Bid unchanged.
        game.Do("call prebiddingPanel PrebiddingPanel.Bid " + choice);
    }

    /// Plays my turns (those after from) until the pattern shows in the server's log (after since).
    static void PlayUntil(ServerProcess server, GameProcess game, int table, string name, string until, int seconds, ref int from, int bid = 3, int since = 0)
    {
        // One deadline covers the whole loop, however many turns are played.
        var end = DateTime.Now.AddSeconds(seconds);
        // The end pattern is searched from since. With the default 0, a pattern already in the log
        // ends the loop at once, so callers waiting for a later event pass the log length as
        // since.
        while (!new Regex(until).IsMatch(server.Log, since))
        {
            // The exception names the pattern that never came.
            if (DateTime.Now > end) throw new TimeoutException(until + " did not come");
            // Looks for this player's next turn after from. Math.Max keeps the start index
            // non-negative, as Regex.Match requires.
            var turn = new Regex("table " + table + @" turn seat (\d) \(" + name + @"\) (\w+)").Match(server.Log, Math.Max(from, 0));
            // It is not this player's turn yet: the bots and the clock are playing, so poll again.
            if (!turn.Success) { Thread.Sleep(100); continue; }
            // from moves past the turn, so the same turn is not acted on twice.
            from = turn.Index + turn.Length;
            // The bid passes through to Act, and the trump stays at Act's default of 4.
            Act(server, game, table, name, turn.Groups[2].Value, bid);
        }
    }

    static string Screen(GameProcess game)
    {
        // The shortest wait, used only to get the screen printed.
        return game.Do("wait 0");
    }

    // ---- at the table ----

    [Fact]
    public void EnteringATableRendersItWithMeSouthAndTheBetPrizeAndEndingInTheHeader()
    {
        // A fresh server per test keeps users, tables and logs from mixing between tests.
        using (var server = new ServerProcess())
        using (var alice = new GameProcess(server).SignUp("Alice"))
        {
            // Type 0 is Spades team, as the QuickPlay summary says.
            int table = QuickPlay(server, alice, 0);
            // The screen shows names in upper case, so the signed-up name appears as "ALICE".
            string screen = alice.WaitFor("userNameText: \"ALICE\"");
            // Under limits the check to the south seat's block, not just anywhere on the screen.
            Assert.Contains("userNameText: \"ALICE\"", Under(screen, "southPlayer"));
            // the Amateur room: bet 500, a team's prize 2 x 500 less 10% commission, ending 200/300
            Assert.Contains("entryFeeText: \"500\"", screen);
            // 900 is 2 x 500 = 1,000 less 10% (100).
            Assert.Contains("prizeText: \"900\"", screen);
            Assert.Contains("endingPtsText: \"200/300\"", screen);
            // The pattern expects the only signed-up player to be user 1 on this fresh server.
            Assert.Contains("ws get_table_chat_msgs user 1 ok table " + table, server.Log);

            // The same process leaves and quick-plays again, this time type 1 (Auction).
            alice.Do("call GameScene GameSceneController.LeaveTable");
            alice.WaitFor("MenuSceneController");
            QuickPlay(server, alice, 1);
            // Auction is played alone: the prize is the four bets less the commission
            screen = alice.WaitFor("prizeText: \"1,800\"");
            Assert.Contains("endingPtsText: \"31/41\"", screen);
        }
    }

    [Fact]
    public void SittingDownAgainTakesTheSeatAndTurnsTheTableSoThatIAmSouth()
    {
        using (var server = new ServerProcess())
        using (var alice = new GameProcess(server).SignUp("Alice"))
        {
            int table = QuickPlay(server, alice, 0);
            // The log position is taken before standing, so the stand and sit lines are found in
            // order.
            int from = server.Log.Length;
            // Stands straight after entering, before start_game. The test of standing during a
            // game shows that this route goes through a popup instead.
            alice.Do("call GameScene GameSceneController.StandTable");
            Next(server, ref from, @"ws stand_table user 1 table \d+ seat 0 ok");
            // Once the seat is left, the south block no longer carries the name.
            Assert.DoesNotContain("ALICE", Under(alice.WaitFor("GameSceneController"), "southPlayer"));

            // Sits at seat 2, yet the checks below expect the name at south: the view turns with
            // the player's seat.
            alice.Do("call GameScene GameSceneController.SitTable 2");
            Next(server, ref from, @"ws sit_table user 1 table \d+ seat 2 ok");
            Assert.Contains("userNameText: \"ALICE\"", Under(alice.WaitFor("userNameText: \"ALICE\""), "southPlayer"));
            // The bots' seats are checked only after the game has started.
            Next(server, ref from, "table " + table + " start_game");
            // the bots sit down around me: seat 3 at my left (west), seat 0 across (north), seat 1 at my right (east)
            string screen = alice.WaitFor("cardImage");
            // The bot's name comes from the server's player_sit line and is upper-cased as the
            // screen shows it. With the player at seat 2, seat (2+1)%4 = 3 is west and seat
            // (2+2)%4 = 0 is north.
            Assert.Contains(Regex.Match(server.Log, "table " + table + @" player_sit seat 3 \((\w+), bot").Groups[1].Value.ToUpper(), Under(screen, "westPlayer"));
            Assert.Contains(Regex.Match(server.Log, "table " + table + @" player_sit seat 0 \((\w+), bot").Groups[1].Value.ToUpper(), Under(screen, "northPlayer"));
        }
    }

    [Fact]
    public void StandingUpDuringAGameAsksThenPaysThePenaltyAndABotTakesTheSeat()
    {
        using (var server = new ServerProcess())
        using (var alice = new GameProcess(server).SignUp("Alice"))
        {
            int table = QuickPlay(server, alice, 0);
            int from = server.Log.Length;
            // Waits for start_game so that standing happens during a game.
            Next(server, ref from, "table " + table + " start_game");
            // Cards on the screen show the deal has reached the game.
            alice.WaitFor("cardPrefab(Clone)");
            // half the bet (penalty_ratio 50%)
            Assert.Contains("penaltyText: \"250 coins\"", Under(alice.Do("call GameScene GameSceneController.StandTable"), "leaveGamePopup"));
            // Nothing is sent to the server before the popup is confirmed.
            Assert.DoesNotContain("stand_table", server.Log);
            alice.Do("call leaveGamePopup LeaveGamePopup.Yes");
            // Confirming is logged with the penalty and the bot replacement, at seat 0, where
            // quick play placed the player.
            Next(server, ref from, "table " + table + @" player_stand Alice seat 0, penalty 250, a bot takes the seat");
            // Group 1 is the name of the bot that takes over the seat.
            string bot = Next(server, ref from, "table " + table + @" player_sit seat 0 \((\w+), bot\)").Groups[1].Value;
            // The bot's name shows once the screen has caught up.
            string screen = alice.WaitFor("userNameText: \"" + bot.ToUpper() + "\"");
            Assert.DoesNotContain("ALICE", screen);
            Assert.DoesNotContain("cardImage", Under(screen, "cardsContainer").Split('\n').Where(l => l.Contains("shadow")));
        }
    }

    [Fact]
    public void LeavingTheTableGoesBackToTheMenu()
    {
        using (var server = new ServerProcess())
        using (var alice = new GameProcess(server).SignUp("Alice"))
        {
            QuickPlay(server, alice, 1);
            alice.Do("back");   // the phone's back button: GameSceneController.LeaveTable, as its button
            alice.WaitFor("MenuSceneController");
            // The trailing \n makes "ok" the end of the leave_table line.
            Assert.Matches(@"ws leave_table user 1 table \d+ ok\n", server.Log);
            // No penalty line appears anywhere in the server log.
            Assert.DoesNotContain("penalty", server.Log);
        }
    }

    [Fact]
    public void PrebidBlindNilBidsMinusOneAndShowsTheCards()
    {
        using (var server = new ServerProcess())
        using (var alice = new GameProcess(server).SignUp("Alice"))
        {
            int table = QuickPlay(server, alice, 0);
            // from at 0 means the first turn of this player anywhere in the log.
            int from = 0;
            MyTurn(server, ref from, table, "Alice");
            // Under keeps the checks to the pre-bid panel's own block.
            string panel = Under(alice.WaitFor("prebiddingPanel: PrebiddingPanel"), "prebiddingPanel");
            Assert.Contains("\"See cards\"", panel);
            Assert.Contains("\"Blind nil\"", panel);
            // Before the choice, none of the cards in the hand container is face up.
            Assert.Equal(0, Cards(Under(Screen(alice), "cardsContainer")).Count(c => c.face != null));
            // 14 is blind nil.
            SeeCards(alice, 14);
            // Blind nil is logged as a bid of -1. The trailing \n keeps a longer number from
            // matching.
            Next(server, ref from, "table " + table + @" bid seat \d \(Alice\): -1\n");
            // my 13 cards face up (as the last bidder, the bots' first cards may be on the table too)
            string[] hand = Regex.Match(server.Log, "table " + table + @" hand seat \d \(Alice\): ([\d_ ]+)").Groups[1].Value.Split(' ');
            Assert.Equal(13, hand.Length);
            // Polls until every face of the logged hand is among the screen's faces, that is until
            // Except leaves none, for up to 10 s.
            ServerProcess.Wait(() => hand.Except(Cards(Screen(alice)).Select(c => c.face)).Count() == 0, 10);
        }
    }

    [Fact]
    public void SeeingTheCardsThenBiddingShowsMyBidAtMySeat()
    {
        using (var server = new ServerProcess())
        using (var alice = new GameProcess(server).SignUp("Alice"))
        {
            int table = QuickPlay(server, alice, 0);
            int from = 0;
            // Waits for the player's bidding turn before looking for its panel.
            MyTurn(server, ref from, table, "Alice");
            alice.WaitFor("prebiddingPanel: PrebiddingPanel");
            SeeCards(alice, 15);
            alice.WaitFor("spadesBiddingPanel: SpadesBiddingPanel");
            // All 13 cards are face up before the bid is made.
            ServerProcess.Wait(() => Cards(Screen(alice)).Count(c => c.face != null) == 13, 10);
            alice.Do("call spadesBiddingPanel SpadesBiddingPanel.Bid 4");
            // The trailing \n checks for exactly 4.
            Next(server, ref from, "table " + table + @" bid seat \d \(Alice\): 4\n");
            // The south seat's score text shows the bid after the slash, with 0 tricks made so
            // far.
            Assert.Contains("scoreText: \"0 / 4\"", Under(alice.WaitFor("\"0 / 4\""), "southPlayer"));
        }
    }

    [Fact]
    public void TheAuctionsHighestBidderSetsTheTrump()
    {
        using (var server = new ServerProcess())
        using (var alice = new GameProcess(server).SignUp("Alice"))
        {
            int table = QuickPlay(server, alice, 1);
            // from at 0: the first turn of this player in the log.
            int from = 0;
            MyTurn(server, ref from, table, "Alice");
            alice.WaitFor("auctionBiddingPanel: AuctionBiddingPanel");
            // Bids 13, all the tricks in a hand (the 14 used in the Auction test below is "more
            // than the 13 tricks"). The next turn of this player is then expected to be set_trump.
            alice.Do("call auctionBiddingPanel AuctionBiddingPanel.Bid 13");
            Assert.Equal("set_trump", MyTurn(server, ref from, table, "Alice").status);
            alice.WaitFor("selectTrumpPanel: SelectTrumpPanel");
            // Trump 3 is shown as "Hearts" with trumpSprites3, as the checks below expect.
            alice.Do("call selectTrumpPanel SelectTrumpPanel.SelectTrump 3");
            // The server logs the trump and, on the same line, the next turn going to the same
            // player.
            Next(server, ref from, "table " + table + @" trump_set seat \d \(Alice\): 3, turn seat \d \(Alice\)");
            string screen = alice.WaitFor("\"Trump: Hearts\"");
            Assert.Contains("trumpImage: image trumpSprites3", screen);
            // The south score shows the 13 bid.
            Assert.Contains("scoreText: \"0 / 13\"", Under(screen, "southPlayer"));
        }
    }

    [Fact]
    public void PlayingACardSendsItAndTheTurnGoesOn()
    {
        using (var server = new ServerProcess())
        using (var alice = new GameProcess(server).SignUp("Alice"))
        {
            int table = QuickPlay(server, alice, 0);
            int from = 0;
            // The first turn is bidding. Act goes through the pre-bid and then bids 3.
            var turn = MyTurn(server, ref from, table, "Alice");
            Act(server, alice, table, "Alice", turn.status);
            // The next turn of this player has to be play.
            turn = MyTurn(server, ref from, table, "Alice");
            Assert.Equal("inplay", turn.status);
            Act(server, alice, table, "Alice", turn.status);
            // Group 1 is the card the server recorded for this player.
            string card = Next(server, ref from, "table " + table + @" play seat \d \(Alice\): (\d_\d+)").Groups[1].Value;
            // The game's own play request for that card was accepted.
            Assert.Matches(@"ws play user 1 table \d+ seat \d card " + card + " ok", server.Log);
            // the next seat plays, or I led the trick's last card and its winner leads the next
            Next(server, ref from, "table " + table + @" (play seat " + (turn.seat + 1) % 4 + "|trick 1 to)");
            // 12 cards left in my hand
            ServerProcess.Wait(() => Cards(Screen(alice)).Count(c => c.face != null && !Played(server, table).Contains(c.face)) == 12, 10);
        }
    }

    [Fact]
    public void TheBotsCardsComeToTheScreenAndEachTrickGoesToItsWinnersSeat()
    {
        using (var server = new ServerProcess())
        using (var alice = new GameProcess(server).SignUp("Alice"))
        {
            int table = QuickPlay(server, alice, 0);
            int from = 0;
            // a trick a bot leads: its card stays on the table until my turn in it
            string led = "table " + table + @" (next_state inplay, turn|trick \d+ to) seat \d \(\w+, bot\)\n\S+ table " + table + @" play seat \d \(\w+, bot\): (\d_\d+)";
            // The pattern matches a bot being given the turn, at the start of play or after
            // winning a trick, followed on the next log line by that bot's play. \S+ matches the
            // first run of non-space text on that line, before the table number. Group 2 is the
            // card.
            PlayUntil(server, alice, table, "Alice", led, 120, ref from);
            // PlayUntil searched the whole log, so the first match of the pattern is the one that
            // ended it, and that card has to show face up.
            alice.WaitFor("cardImage: image " + Regex.Match(server.Log, led).Groups[2].Value, 10);
            // the trick's winner: one trick more at that seat
            int since = server.Log.Length;
            // Keeps playing this player's turns until a trick is won after since.
            PlayUntil(server, alice, table, "Alice", "table " + table + @" trick \d+ to", 60, ref from, since: since);
            // The first trick won after since: group 1 is the seat and group 2 the winner's name.
            var trick = new Regex("table " + table + @" trick \d+ to seat (\d) \((\w+)").Match(server.Log, since);
            ServerProcess.Wait(() =>
            {
                // All tricks logged for that seat at this table so far. The space after the seat
                // digit is part of the pattern.
                int made = Count(server.Log, "table " + table + " trick \\d+ to seat " + trick.Groups[1].Value + " ");
                // Some seat block on the screen must show the winner's name together with that
                // many tricks before the slash.
                return new[] { "southPlayer", "westPlayer", "northPlayer", "eastPlayer" }.Select(m => Under(Screen(alice), m))
                    .Any(m => m.Contains("\"" + trick.Groups[2].Value.ToUpper() + "\"") && m.Contains("scoreText: \"" + made + " / "));
            }, 10);
        }
    }

    [Fact]
    public void TheInGameScoreDuringTheRoundAndTheScoreBoardAfterIt()
    {
        using (var server = new ServerProcess())
        using (var alice = new GameProcess(server).SignUp("Alice"))
        {
            int table = QuickPlay(server, alice, 0);
            int from = 0;
            // Plays the bidding with a bid of 5, until the server moves the table into play.
            PlayUntil(server, alice, table, "Alice", "table " + table + @" next_state inplay", 60, ref from, bid: 5);
            // The first call opens the panel and its output is read. The call after the checks
            // closes it again.
            string panel = Under(alice.Do("call GameScene GameSceneController.ShowOrHideInGameScorePanel"), "inGameScorePanel");
            Assert.Contains("\"ALICE\"", panel);
            Assert.Contains("\"5\"", panel);
            alice.Do("call GameScene GameSceneController.ShowOrHideInGameScorePanel");

            // Plays on until the round ends, for up to 180 s.
            PlayUntil(server, alice, table, "Alice", "table " + table + " next_round", 180, ref from);
            // The player's seat comes from the quick_play line. The lazy .*? then finds that
            // seat's entry in round 1's score list with bid 5. Group 1 is tricks made and group 2
            // the round score, which may be negative.
            var mine = Regex.Match(server.Log, @"next_round, round 1 scores .*?""seat"":" + Regex.Match(server.Log, @"quick_play user 1 \w+ ok table \d+ seat (\d)").Groups[1].Value
                + @",""bid"":5,""made"":(\d+),""bag"":\d+,""round_score"":(-?\d+)");
            string board = Under(alice.WaitFor("scoreBoardPopup: ScoreBoardPopUp"), "scoreBoardPopup");
            // P1 and T1 on the board hold the player and the player's team.
            Assert.Contains("TXTP1Name: \"ALICE\"", board);
            Assert.Contains("TXTP1Bid: \"5\"", board);
            Assert.Contains("TXTP1Made: \"" + mine.Groups[1].Value + "\"", board);
            // N0 with the invariant culture puts in the thousands separator the screen uses. For
            // example, 1230 gives "1,230" and -50 gives "-50".
            Assert.Contains("TXTT1RoundPoints: \"" + int.Parse(mine.Groups[2].Value).ToString("N0", System.Globalization.CultureInfo.InvariantCulture) + "\"", board);
        }
    }

    [Fact]
    public void PlayedCardsAreForVipsOnlyAndTheOthersAreSentToTheVipShop()
    {
        using (var server = new ServerProcess())
        using (var alice = new GameProcess(server).SignUp("Alice"))
        {
            QuickPlay(server, alice, 0);
            // A player who is not VIP gets an alert instead of the played-cards panel.
            string alert = Under(alice.Do("call GameScene GameSceneController.ShowOrHideCardsPanel"), "AlertWindowPanel(Clone)");
            Assert.Contains("header: \"Only vip\"", alert);
            // The cards panel itself did not open.
            Assert.DoesNotContain("cardsPanel: CardsPanel", Screen(alice));
            // Choosing yes opens the shop with its VIP toggle already on.
            alice.Do("click yesButton");
            Assert.Contains("vipToggle: toggle on", Under(alice.WaitFor("Shop(Clone)"), "Shop(Clone)"));
        }
    }

    [Fact]
    public void AWholeAuctionGameEndsInTheGameOverPopupThenTheTableIsSetForTheNextGame()
    {
        using (var server = new ServerProcess())
        using (var alice = new GameProcess(server).SignUp("Alice"))
        {
            int table = QuickPlay(server, alice, 1);
            int from = 0;
            // A bid of -1 passes every Auction bid. The first call ends when round 2 starts, the
            // second at game over, each within 180 s.
            PlayUntil(server, alice, table, "Alice", "table " + table + " start_next_round round 2", 180, ref from, bid: -1);
            PlayUntil(server, alice, table, "Alice", "table " + table + " game_over", 180, ref from, bid: -1);
            // The test uses winner_side as a seat number when it looks up the winner's name below.
            int winner = int.Parse(Regex.Match(server.Log, @"game_over, winner \{""winner_side"":(\d)").Groups[1].Value);
            // Under keeps the name check to the Auction game-over popup.
            string popup = Under(alice.WaitFor("gameOverPopupAuction: GameOverPopUpAuction", 10), "gameOverPopupAuction");
            string winnerName = Regex.Match(server.Log, "table " + table + @" player_sit seat " + winner + @" \((\w+)").Groups[1].Value;
            Assert.Contains("p1Name: \"" + winnerName.ToUpper() + "\"", popup);
            alice.Do("call gameOverPopupAuction GameOverPopUpAuction.Continue");
            // from was last set by turns, not by the game's end. Moving it to the game_over line
            // makes the reset and countdown lines be searched only after it.
            from = server.Log.IndexOf("table " + table + " game_over");
            // Reset comes first, then the countdown, each within its own time limit.
            Next(server, ref from, "table " + table + " reset_table", 15);
            Next(server, ref from, "table " + table + " start_count_down", 10);
            alice.WaitFor("countdownPanel: CountDownPanel");
        }
    }

    /// Bob then Carol quick-play Spades team: the same table, Bob at seat 0, Carol at seat 1 (Bob's left: west).
    static int SameTable(ServerProcess server, GameProcess bob, GameProcess carol)
    {
        // Whoever quick-plays first takes seat 0 at a new table. The second player's quick play
        // must land at the same table.
        int table = QuickPlay(server, bob, 0);
        Assert.Equal(table, QuickPlay(server, carol, 0));
        // Waits until the first game's screen shows the second player before any test uses that
        // seat.
        bob.WaitFor("userNameText: \"CAROL\"");
        return table;
    }

    [Fact]
    public void AGiftSentToAPlayerAtTheTableCostsItsPriceAndShowsAtTheirSeat()
    {
        using (var server = new ServerProcess())
        using (var bob = new GameProcess(server).SignUp("Bob"))
        using (var carol = new GameProcess(server).SignUp("Carol"))
        {
            // After SameTable, the second player sits at the first one's west.
            SameTable(server, bob, carol);
            // Opens the gift panel from the west seat, where the other player sits. Item 2 is the
            // second row.
            string panel = Under(bob.Do("call westPlayer PlayerMonitor.ShowGiftPanel"), "giftPanel");
            Assert.Contains("titleText: \"Item 2\"", panel);
            // giftItem(Clone)#2 counts from 1, so this is item 2. The server log names user 1 as
            // the sender and 2 as the receiver.
            bob.Do("call giftItem(Clone)#2 GiftItem.SendGift");
            Assert.Matches(@"ws send_gift user 1 table \d+ item 2 to 2 ok", server.Log);
            // The gift shows at the receiver's west seat on the sender's screen.
            Assert.Contains("giftButton: image item_table_2", Under(bob.WaitFor("item_table_2"), "westPlayer"));
            // The gift also shows at the receiver's own south seat on the receiver's screen.
            Assert.Contains("giftButton: image item_table_2", Under(carol.WaitFor("item_table_2"), "southPlayer"));
            // 10,000 less the bet (500) and the gift (200)
            bob.WaitFor("myCoinsText: \"9,300\"");
        }
    }

    [Fact]
    public void InvitingAnOnlinePlayerBringsThemToWatchMyTable()
    {
        using (var server = new ServerProcess())
        using (var bob = new GameProcess(server).SignUp("Bob"))
        using (var carol = new GameProcess(server).SignUp("Carol"))
        {
            // Only the first player is at the table. The other stays at the menu, online and so
            // listed for invitation.
            QuickPlay(server, bob, 0);
            bob.Do("call GameScene GameSceneController.ShowPlayerInvite");
            // Waits until the invite list has a row for the other player.
            string list = Under(bob.WaitFor("rowTemplate(Clone): \"CAROL\""), "PlayerInvitePanel(Clone)");
            // The index among the rowTemplate rows is the row number the Invite call takes.
            int row = list.Split('\n').Where(l => l.Contains("rowTemplate(Clone)")).ToList().FindIndex(l => l.Contains("CAROL"));
            bob.Do("call PlayerInvitePanel(Clone) PlayerInvitePanel.Invite " + row);
            bob.WaitFor("\"INVITATION SENT\"");
            // The invitation alert on the receiver's screen names the inviter.
            Assert.Contains("BOB", Under(carol.WaitFor("AlertWindowPanel(Clone)"), "AlertWindowPanel(Clone)"));
            // Accepting the invitation.
            carol.Do("click yesButton");
            // The receiver now sees the inviter's table.
            Assert.Contains("userNameText: \"BOB\"", carol.WaitFor("userNameText: \"BOB\""));
            // The server logs user 2 going to the table.
            Assert.Matches(@"ws go_to_table user 2 room \d table \d+ ok", server.Log);
        }
    }

    [Fact]
    public void TheShopOpensFromTheTable()
    {
        using (var server = new ServerProcess())
        using (var alice = new GameProcess(server).SignUp("Alice"))
        {
            QuickPlay(server, alice, 0);
            // Opens the shop straight from the table.
            alice.Do("call GameScene GameSceneController.OpenPShop");
            string shop = Under(alice.WaitFor("PFShopSection"), "Shop(Clone)");
            // The shop opens at its PF section.
            Assert.Contains("sectionPrefab(Clone): PFShopSection", shop);
            // Unlike the route through the VIP-only alert, the VIP toggle is not on.
            Assert.DoesNotContain("vipToggle: toggle on", shop);
        }
    }

    [Fact]
    public void AfterADropAndAfterANewStartThePlayerIsBackInTheSeatWithTheHand()
    {
        using (var server = new ServerProcess())
        {
            // No using block, because the variable is replaced partway through. The finally
            // disposes whichever process it holds last.
            var bob = new GameProcess(server).SignUp("Bob");
            try
            {
                int table = QuickPlay(server, bob, 0);
                int from = 0;
                // One turn is acted, so the hand is dealt and logged before the drop.
                Act(server, bob, table, "Bob", MyTurn(server, ref from, table, "Bob").status);
                // The first hand line for this player. The test has one table, so it is this
                // table's deal.
                var hand = Regex.Match(server.Log, @"hand seat \d \(Bob\): ([\d_ ]+)").Groups[1].Value.Split(' ');
                using (var http = new WebClient()) http.DownloadString("http://127.0.0.1:" + server.Port + "/drop?user=Bob");
                // Earlier go_last_seat lines no longer count.
                from = server.Log.Length;
                Next(server, ref from, @"ws go_last_seat user 1 ok");
                // At least 12 of the 13 dealt cards must show face up again, which leaves room for
                // one card already played.
                ServerProcess.Wait(() => Cards(Screen(bob)).Count(c => c.face != null && hand.Contains(c.face)) >= 12, 20);

                // Killing the game ends its connection as well.
                bob.Dispose();
                // A new process on the same data directory starts with the same saved data, so it
                // is the same player and needs no sign-up.
                bob = new GameProcess(server, bob.DataDir);
                // from is still past the first go_last_seat, so this waits for the second one.
                Next(server, ref from, @"ws go_last_seat user 1 ok");
                string screen = bob.WaitFor("cardImage", 30);
                Assert.Contains("userNameText: \"BOB\"", Under(screen, "southPlayer"));
                // One more card may have been played while the game was down, hence at least 11.
                Assert.True(Cards(screen).Count(c => c.face != null && hand.Contains(c.face)) >= 11);
            }
            finally { bob.Dispose(); }
        }
    }

    [Fact]
    public void TheCountdownBeforeTheGameOffersToStandUp()
    {
        using (var server = new ServerProcess())
        using (var alice = new GameProcess(server).SignUp("Alice"))
        {
            int table = QuickPlay(server, alice, 0);
            // The countdown panel shows right after entering the table.
            string panel = Under(alice.WaitFor("countdownPanel: CountDownPanel"), "countdownPanel");
            Assert.Contains("headerText: \"Game starting\"", panel);
            // One digit from 1 to 5 remains.
            Assert.Matches("remainingText: \"[1-5]\"", panel);
            int from = server.Log.Length;
            // Standing from the countdown panel.
            alice.Do("call countdownPanel CountDownPanel.Stand");
            Next(server, ref from, @"ws stand_table user 1 table \d+ seat 0 ok");
            // The panel has to disappear within 5 s.
            ServerProcess.Wait(() => !Screen(alice).Contains("countdownPanel: CountDownPanel"), 5);
            // 6 s is longer than the 5 s the countdown showed at most, so a start would have
            // happened by now.
            Thread.Sleep(6000);
            // No start_game line for this table appears in the log.
            Assert.DoesNotContain("table " + table + " start_game", server.Log);
        }
    }

    [Fact]
    public void TheTurnClockRunsOutTheServerPlaysForMeAndTakesMeOffAfterTwoTurns()
    {
        using (var server = new ServerProcess())
        using (var alice = new GameProcess(server).SignUp("Alice"))
        {
            int table = QuickPlay(server, alice, 0);
            int from = 0;
            // Waits for the player's first turn, which starts the pre-bid clock.
            MyTurn(server, ref from, table, "Alice");
            // the pre-bid's clock counts down on the panel, then bids for me (see cards, then the lowest bid)
            string first = Under(alice.WaitFor("prebiddingPanel: PrebiddingPanel"), "prebiddingPanel");
            // Two readings of the remaining time, 1.5 s apart, must differ.
            Thread.Sleep(1500);
            string later = Under(Screen(alice), "prebiddingPanel");
            Assert.NotEqual(Regex.Match(first, "remainingText: \"(\\d+)\"").Value, Regex.Match(later, "remainingText: \"(\\d+)\"").Value);
            // The trailing \n checks that exactly 1 was bid.
            Next(server, ref from, "table " + table + @" bid seat \d \(Alice\): 1\n", 30);
            // Two timeouts in a row are each waited for, with up to 60 s for each.
            Next(server, ref from, "table " + table + @" timeout seat \d \(Alice\)", 60);
            Next(server, ref from, "table " + table + @" timeout seat \d \(Alice\)", 60);
            // Removal from the table follows within 5 s of the second timeout.
            Next(server, ref from, "table " + table + " kicked_from_table Alice", 5);
            // A player removed from the table is taken back to the menu.
            alice.WaitFor("MenuSceneController");
        }
    }

    // ---- rules and error paths ----

    [Fact]
    public void ACardTappedOutOfTurnOffTheSuitLedOrASpadeLedBeforeSpadesAreBrokenIsNotSentAndStaysInTheHand()
    {
        using (var server = new ServerProcess())
        using (var alice = new GameProcess(server).SignUp("Alice"))
        {
            int table = QuickPlay(server, alice, 0);
            int from = 0;
            // Completes the bidding turn, so the taps below come at a time that is not this
            // player's turn to play.
            Act(server, alice, table, "Alice", MyTurn(server, ref from, table, "Alice").status);
            // before my turn in play (bidding or another seat's turn): the card comes back
            string screen = Screen(alice);
            // Taps the first face-up card. No play request may follow.
            Tap(alice, screen, Cards(screen).First(c => c.face != null).face);
            Assert.DoesNotContain("ws play user", server.Log);
            // my turn after the lead: a card of another suit is dimmed and cannot be thrown; my lead before spades are
            // broken, with other suits in hand: the spades are dimmed, and only they
            bool offSuit = false, spadeLead = false;
            // Keeps going turn by turn until both cases have been tried. Each turn is also acted
            // on normally, so the game moves on.
            while (!(offSuit && spadeLead))
            {
                var turn = MyTurn(server, ref from, table, "Alice");
                // Gives the screen time to show the new turn before reading it.
                Thread.Sleep(500);
                screen = Screen(alice);
                var played = Played(server, table);
                // The hand is the face-up cards not played since the deal.
                var hand = Cards(screen).Where(c => c.face != null && !played.Contains(c.face)).ToArray();
                // A lead is a play turn with no trick open (a multiple of 4 played), no card
                // starting "4_" (a spade, in the test's terms) played yet, and a non-spade in
                // hand. For example, 8 played is a lead and 9 played is a follow.
                bool lead = turn.status == "inplay" && played.Length % 4 == 0 && !played.Any(c => c.StartsWith("4_")) && hand.Any(c => !c.face.StartsWith("4_"));
                // The first dimmed card in hand, or a null face when there is none.
                var off = hand.FirstOrDefault(c => c.dimmed);
                // On such a lead with spades in hand, each card must be dimmed exactly when it is
                // a spade.
                if (lead && !spadeLead && hand.Any(c => c.face.StartsWith("4_")))
                    Assert.All(hand, c => Assert.Equal(c.face.StartsWith("4_"), c.dimmed));
                // Taps a dimmed card only for the case not yet tried: the lead case on a lead
                // turn, the off-suit case otherwise.
                if (off.face != null && (lead ? !spadeLead : !offSuit))
                {
                    Tap(alice, screen, off.face);
                    Thread.Sleep(500);
                    // No play request was logged for that card at this table.
                    Assert.Equal(0, Count(server.Log, @"ws play user \d+ table " + table + @" seat \d card " + off.face + " "));
                    // The card is still on the screen and still dimmed.
                    Assert.Contains(off.face, Cards(Screen(alice)).Where(c => c.dimmed).Select(c => c.face));
                    // Only one case is marked per try, according to the kind of turn.
                    spadeLead |= lead;
                    offSuit |= !lead;
                }
                // The turn is then taken normally, so the table moves on.
                Act(server, alice, table, "Alice", turn.status);
            }
        }
    }

    [Fact]
    public void AnAuctionBidNotOverTheHighestIsRefusedByThePanelAndAPassIsTold()
    {
        using (var server = new ServerProcess())
        using (var alice = new GameProcess(server).SignUp("Alice"))
        {
            int table = QuickPlay(server, alice, 1);
            int from = 0;
            MyTurn(server, ref from, table, "Alice");
            // The log is copied before the panel opens, so only bids made before this player's
            // turn count.
            string before = server.Log;
            // The highest bot bid. A pass is logged as -1, which (\d+) cannot match after ": ", so
            // passes are skipped. With no bids, DefaultIfEmpty gives 0.
            int max = Regex.Matches(before, "table " + table + @" bid seat \d \(\w+, bot\): (\d+)").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).DefaultIfEmpty(0).Max();
            alice.WaitFor("auctionBiddingPanel: AuctionBiddingPanel");
            // the highest bid again (or, when all passed so far, more than the 13 tricks)
            alice.Do("call auctionBiddingPanel AuctionBiddingPanel.Bid " + (max > 0 ? max : 14));
            // The panel stays open after a refused bid.
            Assert.Contains("auctionBiddingPanel: AuctionBiddingPanel", Screen(alice));
            // No bid request reached the server.
            Assert.DoesNotContain("ws bid user", server.Log);
            // -1 passes.
            alice.Do("call auctionBiddingPanel AuctionBiddingPanel.Bid -1");
            Next(server, ref from, "table " + table + @" bid seat \d \(Alice\): -1\n");
            // The pass shows as a balloon at the player's own south seat.
            Assert.Contains("bidBalloonText: \"Pass\"", Under(alice.WaitFor("\"Pass\""), "southPlayer"));
        }
    }

    [Fact]
    public void AVipGiftFromAPlayerWhoIsNotVipIsRefusedWithTheVipMessage()
    {
        using (var server = new ServerProcess())
        using (var bob = new GameProcess(server).SignUp("Bob"))
        using (var carol = new GameProcess(server).SignUp("Carol"))
        {
            SameTable(server, bob, carol);
            bob.Do("call westPlayer PlayerMonitor.ShowGiftPanel");
            // Item 16 is sent from the gift panel opened on the other player's seat.
            bob.Do("call giftItem(Clone)#16 GiftItem.SendGift");
            // The refusal is shown on the sender's screen.
            bob.WaitFor("\"ONLY VIPS CAN SEND THIS GIFT. TAP TO BECOME A VIP.\"");
            // The server logs the not_vip error for this gift.
            Assert.Matches(@"ws send_gift user 1 table \d+ item 16 to 2 error not_vip", server.Log);
            // The receiver's screen never shows the refused gift.
            Assert.DoesNotContain("item_table_16", Screen(carol));
        }
    }
}
