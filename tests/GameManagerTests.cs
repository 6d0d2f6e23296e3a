// ProfileViewModel takes the game over as WSAPI posts it (the same data type, built from the JSON of the server's
// event); the frame loop delivers it (level up).
using System.Collections.Generic;
using System.Linq;
using CoreManagers;
using Managers;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static SPConstants;

/// A table as the server sends it (quick_play, start_game, a round's table): I ("me") sit at seat 0 with three
/// cards (spades ace, hearts ten, clubs two), bots at seats 1 to 3.
public static class TableData
{
    /// <summary>
    /// GameManagerTests gives the signed-in profile and the guest credentials this same id, so the
    /// seat holding it is the signed-in player's.
    /// </summary>
    public const string Me = "me";

    /// <summary>
    /// Each player starts with 1000 coins, no bid and no team. profile_info repeats the id as name
    /// and is also what Table collects into "users".
    /// </summary>
    static JObject Player(string id, int seat, bool bot, JArray hand)
    {
        return new JObject
        {
            ["id"] = id, ["coin"] = 1000, ["seat"] = seat, ["bid"] = null, ["bag"] = 0, ["made"] = 0, ["round_score"] = 0,
            ["total_score"] = 0, ["total_bag"] = 0, ["team"] = null, ["hand"] = hand, ["is_bot"] = bot,
            ["profile_info"] = new JObject { ["id"] = id, ["name"] = id, ["coin"] = 1000 },
        };
    }

    /// <summary>
    /// Seats are keyed by the strings "0" to "3". gameType and status are copied as given; turn
    /// defaults to seat 0 and roundScores to an empty array.
    /// </summary>
    public static JObject Table(string gameType, string status, int turn = 0, JArray roundScores = null)
    {
        var hand = JArray.Parse("[{'type':4,'value':14},{'type':3,'value':10},{'type':1,'value':2}]");
        var seats = new JObject { ["0"] = Player(Me, 0, false, hand) };
        for (int i = 1; i < 4; i++) seats[i.ToString()] = Player("bot" + i, i, true, new JArray());
        return new JObject
        {
            ["id"] = 7, ["room_id"] = 2, ["bet"] = 500, ["max_bid"] = 0, ["pot"] = new JObject(), ["status"] = status,
            ["owner"] = Me, ["dealer"] = 3, ["turn"] = turn, ["round"] = 1, ["trump"] = 0, ["vault"] = 0,
            ["updated_at"] = 1700000000, ["trick"] = 0, ["game_type"] = gameType, ["min_ending"] = 200, ["max_ending"] = 500,
            ["round_scores"] = roundScores ?? new JArray(), ["trick_cards"] = new JArray(), ["used_cards"] = new JArray(),
            ["seats"] = seats, ["users"] = new JArray(seats.Properties().Select(p => p.Value["profile_info"])),
        };
    }
}

// I am signed in (in a data folder of the test's own) and connected (SocketServer), as the menu's entry needs.
public class GameManagerTests : System.IDisposable, IClassFixture<SocketServer>
{
    /// <summary>
    /// Field initializers run before the constructor changes these singletons, so they hold the
    /// values from before the test. xUnit makes a new instance for each test and calls Dispose
    /// after it, which puts the values back.
    /// </summary>
    readonly MProfile savedProfile = ProfileViewModel.instance.myProfile;
    readonly Credentials savedCredentials = UserManager.instance.Credentials;
    readonly string savedDataDir = System.Environment.GetEnvironmentVariable("SPADES_DATA_DIR");

    public GameManagerTests()
    {
        // Points SPADES_DATA_DIR at the folder from GameProcess.NewDataDir for this test. Dispose
        // restores the earlier value; if the variable was unset, setting it to null removes it
        // again.
        System.Environment.SetEnvironmentVariable("SPADES_DATA_DIR", GameProcess.NewDataDir());
        ProfileViewModel.instance.myProfile = new MProfile(JToken.Parse("{'id':'me','name':'me','coin':1000}"));
        UserManager.instance.Credentials = new Credentials { LoginType = LoginType.Guest, Credential1 = TableData.Me, Credential2 = "token" };
    }

    public void Dispose()
    {
        ProfileViewModel.instance.myProfile = savedProfile;
        UserManager.instance.Credentials = savedCredentials;
        System.Environment.SetEnvironmentVariable("SPADES_DATA_DIR", savedDataDir);
    }

    // as WSAPI posts an event's data, delivered in the next frame
    static void Post(NotificationType type, object data)
    {
        // Uses a null sender, then one tick, so the handlers have run by the time Post returns.
        NotificationCenter.instance.PostNotification(null, type, data);
        Engine.Tick(0.02f);
    }

    static JToken J(string json) { return JToken.Parse(json); }

    [Fact]
    public void OnlyAWonSoloGameThatRaisesMyLevelShowsTheLevelUpPanelAtTheNextMenu()
    {
        var pvm = ProfileViewModel.instance;
        pvm.myProfile.Level = 1;
        var table = TableData.Table("auction", "inplay");
        bool ownCanvas = GameObject.Find("Canvas") == null;
        var canvas = ownCanvas ? new GameObject("Canvas") : null;
        NotificationCenter.instance.AddObserver(pvm, NotificationType.GameOver, pvm.GameEnded);   // as its WakeUp joins it
        try
        {
            // Level 1 equals the profile's level set above, so showLevelUp must stay false. Level
            // 2 on my seat's profile_info is higher, so the second game over must set it and raise
            // the profile to 2.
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

            // After two ticks on the way to the menu, the panel must be inside the single Scene
            // object and showLevelUp must be cleared again.
            SceneManager.instance.GotoMenuScene();
            Engine.Tick(0.02f);
            Engine.Tick(0.02f);
            Assert.NotNull(GameObject.FindGameObjectsWithTag("Scene").Single().GetComponentInChildren<LevelUpPanel>());
            Assert.False(pvm.showLevelUp);
        }
        finally
        {
            NotificationCenter.instance.RemoveObserver(pvm, NotificationType.GameOver);
            // Cleanup destroys the menu scene and the test's own canvas, then ticks so the
            // destruction completes.
            foreach (var s in GameObject.FindGameObjectsWithTag("Scene")) Object.Destroy(s);
            if (ownCanvas) Object.Destroy(canvas);
            Engine.Tick(0.02f);
        }
    }

    /// <summary>
    /// My player moves from seat 0 to seat 1, in team "b" with 1500 coins; seat 0 becomes null and
    /// winner_team is "b". A null seat ahead of mine must not keep my seat from being found.
    /// </summary>
    [Fact]
    public void AWonTeamGameGivesMeMyCoinsAlsoWithAnEmptySeatBeforeMine()
    {
        var pvm = ProfileViewModel.instance;
        var table = TableData.Table("spades_team", "finished");
        var me = table["seats"]["0"];
        me["seat"] = 1;
        me["team"] = "b";
        me["coin"] = 1500;
        table["seats"]["1"] = me;
        table["seats"]["0"] = null;   // the seat before mine is empty
        NotificationCenter.instance.AddObserver(pvm, NotificationType.GameOver, pvm.GameEnded);
        try
        {
            Post(NotificationType.GameOver, new MGameOverData(new JObject
            {
                ["seat"] = 2, ["card"] = J("{'type':1,'value':9}"), ["trick_winner_side"] = 1, ["vault"] = 2000,
                ["status"] = "finished", ["winner_side"] = 1, ["winner_team"] = "b", ["game_type"] = "spades_team", ["table"] = table,
            }));
            // 1500 comes from my seat's coin field, not from the profile's earlier 1000.
            Assert.Equal(1500, pvm.myProfile.Coin);
        }
        finally
        {
            NotificationCenter.instance.RemoveObserver(pvm, NotificationType.GameOver);
        }
    }
}
