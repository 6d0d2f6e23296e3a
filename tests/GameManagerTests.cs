// GameManager's rules: it is made and initialized as GameSceneController does, with recording handlers in place of
// the scene's, and fed the table notifications as WSAPI posts them (the same data types, built from the JSON of
// the server's events); the frame loop delivers them. ProfileViewModel takes the game over the same way (level up).
using System.Collections.Generic;
using System.Linq;
using Managers;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static SPConstants;

/// A table as the server sends it (quick_play, start_game, a round's table): I ("h2-me") sit at seat 0 with three
/// cards (spades ace, hearts ten, clubs two), bots at seats 1 to 3.
public static class H2Table
{
    public const string Me = "h2-me";

    static JObject Player(string id, int seat, bool bot, JArray hand)
    {
        return new JObject
        {
            ["id"] = id, ["coin"] = 1000, ["seat"] = seat, ["bid"] = null, ["bag"] = 0, ["made"] = 0, ["round_score"] = 0,
            ["total_score"] = 0, ["total_bag"] = 0, ["team"] = null, ["hand"] = hand, ["is_bot"] = bot,
            ["profile_info"] = new JObject { ["id"] = id, ["name"] = id, ["coin"] = 1000 },
        };
    }

    public static JObject Table(string gameType, string status, int turn = 0, JArray roundScores = null)
    {
        var hand = JArray.Parse("[{'type':4,'value':14},{'type':3,'value':10},{'type':1,'value':2}]");
        var seats = new JObject { ["0"] = Player(Me, 0, false, hand) };
        for (int i = 1; i < 4; i++) seats[i.ToString()] = Player("h2-bot" + i, i, true, new JArray());
        return new JObject
        {
            ["id"] = 7, ["room_id"] = 2, ["bet"] = 500, ["max_bid"] = 0, ["pot"] = new JObject(), ["status"] = status,
            ["owner"] = Me, ["dealer"] = 3, ["turn"] = turn, ["round"] = 1, ["trump"] = 0, ["vault"] = 0,
            ["updated_at"] = 1700000000, ["trick"] = 0, ["game_type"] = gameType, ["min_ending"] = 200, ["max_ending"] = 500,
            ["round_scores"] = roundScores ?? new JArray(), ["trick_cards"] = new JArray(), ["used_cards"] = new JArray(),
            ["seats"] = seats, ["users"] = new JArray(seats.Properties().Select(p => p.Value["profile_info"])),
        };
    }

    public static string Json(string gameType, string status) { return Table(gameType, status).ToString(); }
}

public class GameManagerTests : System.IDisposable
{
    readonly MProfile savedProfile = ProfileViewModel.instance.myProfile;
    readonly List<string> calls = new List<string>();
    GameManager gm;

    public GameManagerTests()
    {
        ProfileViewModel.instance.myProfile = new MProfile(JToken.Parse("{'id':'h2-me','name':'h2-me','coin':1000}"));
    }

    public void Dispose()
    {
        Object.Destroy(gm);
        Engine.Tick(0.02f);
        ProfileViewModel.instance.myProfile = savedProfile;
    }

    static string C(MCard c) { return c == null ? "-" : c.type.ToString()[0] + c.value.ToString(); }

    void Sit(JObject table)
    {
        gm = ScriptableObject.CreateInstance<GameManager>();
        gm.Initialize(new MTable(table));
        gm.PlayerSitHandler = p => calls.Add("sit " + p.id + " " + p.seat);
        gm.PlayerStandHandler = p => calls.Add("stand " + p.id);
        gm.StandTableHandler = () => calls.Add("I stood");
        gm.SitTableHandler = () => calls.Add("I sat");
        gm.NextBiddingHandler = (seat, bid) => calls.Add("bid " + seat + " " + bid);
        gm.NextStateHandler = (seat, bid, cards, trump) => calls.Add("state " + seat + " " + bid + " " + (cards?.Count ?? -1) + " " + trump);
        gm.NextTurnHandler = (seat, card, cards) => calls.Add("turn " + seat + " " + C(card));
        gm.NextTrickHandler = (seat, card, cards, winner) => calls.Add("trick " + seat + " " + C(card) + " won by " + winner);
        gm.NextRoundHandler = (seat, card, cards, winner) => calls.Add("round " + seat + " " + C(card) + " won by " + winner);
        gm.StartNextRoundHandler = () => calls.Add("next round");
        gm.GameOverHandler = d => calls.Add("game over " + d.WinnerSide);
    }

    // as WSAPI posts an event's data, delivered in the next frame
    static void Post(NotificationType type, object data)
    {
        NotificationCenter.instance.PostNotification(null, type, data);
        Engine.Tick(0.02f);
    }

    static JToken J(string json) { return JToken.Parse(json); }

    [Fact]
    public void AuctionBidsAreRecordedThenTheHighestBidderSetsTheTrumpAndPlayStarts()
    {
        Sit(H2Table.Table("auction", "bidding"));
        Assert.True(gm.IsMyTurn());

        Post(NotificationType.NextBidding, new MNextBiddingData(J("{'seat':0,'bid':5,'turn':1,'max_bid':5,'updated_at':1700000010}")));
        Assert.Equal(5, gm.GetPlayerData(0).bid);
        Assert.Equal(5, gm.GetMaxBid());
        Assert.Equal(1, gm.GetTurn());
        Assert.False(gm.IsMyTurn());
        Assert.Equal(1700000010L, gm.GetUpdatedAt());

        // the last bid (a pass) closes the bidding: I won it and set the trump
        Post(NotificationType.NextState, new MNextStateData(J("{'seat':3,'bid':-1,'turn':0,'max_bid':5,'trump':0,'status':'set_trump'}")));
        Assert.Equal(TABLE_STATUS_TYPE.TABLE_STATUS_WAIT_TRUMP, gm.GetTableStatus());
        Assert.Equal(-1, gm.GetPlayerData(3).bid);
        Assert.Equal(5, gm.GetPlayerData(0).bid);
        Assert.True(gm.IsMyTurn());

        Post(NotificationType.NextState, new MNextStateData(J("{'seat':0,'bid':5,'turn':0,'max_bid':5,'trump':3,'status':'inplay','available_cards':[{'type':3,'value':10}]}")));
        Assert.True(gm.IsGameBeingPlayed());
        Assert.Equal((int)CardType.Hearts, gm.GetTrump());
        Assert.Equal(new[] { "bid 0 5", "state 3 -1 -1 0", "state 0 5 1 3" }, calls);

        // once destroyed it no longer follows the table
        Object.Destroy(gm);
        Engine.Tick(0.02f);
        Post(NotificationType.NextBidding, new MNextBiddingData(J("{'seat':1,'bid':6,'turn':2,'max_bid':6}")));
        Assert.Equal(3, calls.Count);
    }

    [Fact]
    public void PlayedCardsLeaveTheHandAndTheTrickGoesToItsWinner()
    {
        Sit(H2Table.Table("spades", "inplay"));

        Post(NotificationType.NextTurn, new MNextTurnData(J("{'seat':0,'card':{'type':4,'value':14},'turn':1,'updated_at':1700000020,'available_cards':[]}")));
        Assert.Equal(2, gm.GetMyHand().Count);
        Assert.DoesNotContain(new MCard(CardType.Spades, 14), gm.GetMyHand());
        Assert.Equal(new MCard(CardType.Spades, 14), gm.GetTableData().TrickCards[0]);
        Assert.Equal(1, gm.GetTurn());

        // the clock of a player who let the time run out moves only while it is still that player's turn
        Post(NotificationType.TurnTimedOut, new MTimeOutTurnData(J("{'seat':3,'turn':0,'updated_at':1700000099}")));
        Assert.Equal(1, gm.GetTurn());
        Post(NotificationType.TurnTimedOut, new MTimeOutTurnData(J("{'seat':1,'turn':1,'updated_at':1700000030}")));
        Assert.Equal(1700000030L, gm.GetUpdatedAt());

        Post(NotificationType.NextTurn, new MNextTurnData(J("{'seat':1,'card':{'type':4,'value':2},'turn':2,'updated_at':1700000031}")));
        Post(NotificationType.NextTurn, new MNextTurnData(J("{'seat':2,'card':{'type':4,'value':3},'turn':3,'updated_at':1700000032}")));
        Post(NotificationType.NextTrick, new MNextTrickData(J("{'seat':3,'card':{'type':4,'value':5},'trick_winner_side':0,'turn':0,'updated_at':1700000033}")));
        Assert.Equal(1, gm.GetPlayerData(0).made);
        Assert.Equal(0, gm.GetPlayerData(3).made);
        Assert.All(gm.GetTableData().TrickCards, c => Assert.Null(c));
        Assert.Equal(4, gm.GetUsedCards().Count);
        Assert.Equal(1, gm.GetTableData().Trick);
        Assert.True(gm.IsMyTurn());
        Assert.Equal(new[] { "turn 0 S14", "turn 1 S2", "turn 2 S3", "trick 3 S5 won by 0" }, calls);
    }

    [Fact]
    public void RoundEndBringsTheScoresTheNextRoundANewTableAndGameOverFinishesIt()
    {
        Sit(H2Table.Table("spades", "inplay"));
        var scores = JArray.Parse("[[{'seat':0,'bid':3,'made':4,'bag':1,'round_score':31,'total_score':31,'total_bag':1}," +
            "{'seat':1,'bid':2,'made':2,'round_score':20,'total_score':20},{'seat':2,'bid':4,'made':3,'round_score':-40,'total_score':-40}," +
            "{'seat':3,'bid':4,'made':4,'round_score':40,'total_score':40}]]");
        var roundTable = H2Table.Table("spades", "not_started", 0, scores);

        Post(NotificationType.NextRound, new MNextRoundData(new JObject
        {
            ["seat"] = 3, ["card"] = J("{'type':4,'value':5}"), ["trick_winner_side"] = 1, ["updated_at"] = 1700000040, ["table"] = roundTable,
        }));
        Assert.Single(gm.GetTableData().RoundScores);
        Assert.Equal(31, gm.GetTableData().RoundScores[0][0].totalScore);
        Assert.Equal(-40, gm.GetTableData().RoundScores[0][2].roundScore);
        Assert.Equal(4, gm.GetTableData().TrickCards.Count);

        Post(NotificationType.StartNextRound, new MTable(H2Table.Table("spades", "bidding", 1)));
        Assert.Equal(TABLE_STATUS_TYPE.TABLE_STATUS_READY, gm.GetTableStatus());
        Assert.Equal(1, gm.GetTurn());
        Assert.Equal(3, gm.GetMyHand().Count);

        Post(NotificationType.GameOver, new MGameOverData(new JObject
        {
            ["seat"] = 2, ["card"] = J("{'type':1,'value':9}"), ["trick_winner_side"] = 0, ["vault"] = 2000, ["status"] = "finished",
            ["winner_side"] = 0, ["game_type"] = "spades", ["table"] = H2Table.Table("spades", "inplay"),
        }));
        Assert.Equal(TABLE_STATUS_TYPE.TABLE_STATUS_FINISHED, gm.GetTableStatus());
        Assert.False(gm.IsGameStarted());
        Assert.Equal(new[] { "round 3 S5 won by 1", "next round", "game over 0" }, calls);
    }

    [Fact]
    public void PlayersSitAndStandAndMyStandingUpLeavesMeWatching()
    {
        Sit(H2Table.Table("spades", "not_started"));

        Post(NotificationType.PlayerStand, new MPlayer(J("{'id':'h2-other','seat':1}")));   // not the one in that seat
        Assert.Equal("h2-bot1", gm.GetPlayerData(1).id);
        Post(NotificationType.PlayerStand, new MPlayer(J("{'id':'h2-bot1','seat':1}")));
        Assert.Null(gm.GetPlayerData(1));
        Post(NotificationType.PlayerSit, new MPlayer(J("{'id':'h2-p5','seat':1,'coin':300,'profile_info':{'id':'h2-p5','name':'Eve'}}")));
        Assert.Equal("Eve", gm.GetPlayerData(1).profile.Name);

        Post(NotificationType.StandTable, null);
        Assert.False(gm.AmIPlaying());
        Assert.Equal(-1, gm.GetMySeat());
        Assert.Null(gm.GetMyHand());
        Post(NotificationType.SitTable, new MPlayer(J("{'id':'h2-me','seat':0,'coin':1000}")));
        Assert.Equal(0, gm.GetMySeat());
        Assert.Equal(new[] { "stand h2-other", "stand h2-bot1", "sit h2-p5 1", "I stood", "I sat" }, calls);
    }

    [Fact]
    public void OnlyAWonSoloGameThatRaisesMyLevelShowsTheLevelUpPanelAtTheNextMenu()
    {
        var pvm = ProfileViewModel.instance;
        pvm.myProfile.Level = 1;
        var table = H2Table.Table("auction", "inplay");
        bool ownCanvas = GameObject.Find("Canvas") == null;
        var canvas = ownCanvas ? new GameObject("Canvas") : null;
        NotificationCenter.instance.AddObserver(pvm, NotificationType.GameOver, pvm.GameEnded);   // as its WakeUp joins it
        try
        {
            foreach (int level in new[] { 1, 2 })
            {
                table["seats"]["0"]["profile_info"]["level"] = level;
                Post(NotificationType.GameOver, new MGameOverData(new JObject
                {
                    ["seat"] = 2, ["card"] = J("{'type':1,'value':9}"), ["trick_winner_side"] = 0, ["vault"] = 2000,
                    ["status"] = "finished", ["winner_side"] = 0, ["game_type"] = "auction", ["table"] = table,
                }));
                Assert.Equal(level == 2, pvm.showLevelUp);
            }
            Assert.Equal(2, pvm.myProfile.Level);

            SceneManager.instance.GotoMenuScene();
            Engine.Tick(0.02f);
            Engine.Tick(0.02f);
            Assert.NotNull(GameObject.FindGameObjectsWithTag("Scene").Single().GetComponentInChildren<LevelUpPanel>());
            Assert.False(pvm.showLevelUp);
        }
        finally
        {
            NotificationCenter.instance.RemoveObserver(pvm, NotificationType.GameOver);
            foreach (var s in GameObject.FindGameObjectsWithTag("Scene")) Object.Destroy(s);
            if (ownCanvas) Object.Destroy(canvas);
            Engine.Tick(0.02f);
        }
    }
}
