// Menu and lobby through the program: the server stand-in and the games as processes,
// a second game being the other player (friend, inviter); then the rules and error paths they rest on.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// Most tests drive two or three games against one server, each signed up through SignUp, and read
/// the screen text that Do and WaitFor return; server-side changes come from Register and typed
/// commands. Tests that restart a game hold it in a variable outside using, because Restart
/// replaces it, and dispose the current one in finally.
/// </summary>
public class MenuTests
{
    /// The same device started again: it logs in by itself.
    static GameProcess Restart(ServerProcess server, GameProcess game)
    {
        // The old process is disposed before the new one starts on the same data folder, so two
        // games never run on it at once. The new one is given a limit of 30 to reach the menu,
        // which it does by logging in by itself.
        game.Dispose();
        var again = new GameProcess(server, game.DataDir);
        again.WaitFor("MenuSceneController", 30);
        return again;
    }

    /// <summary>
    /// Counts literal, non-overlapping occurrences; Escape keeps quotes and dots from acting as
    /// pattern syntax.
    /// </summary>
    static int Count(string screen, string text)
    {
        return Regex.Matches(screen, Regex.Escape(text)).Count;
    }

    /// The player asks the other for friendship from the other's profile (community list, avatar tap).
    static void AskFriend(GameProcess game, string other)
    {
        // Opens the community list and waits for the other player's upper-cased name. It then
        // counts the avatarLoader entries printed before that name and adds one: with two avatars
        // listed before it, n is 3, and the third avatar, the one on that name's row, is clicked.
        game.Do("call MenuScene MenuSceneController.ShowCommunity");
        string screen = game.WaitFor("nameText: \"" + other.ToUpper() + "\"");
        int n = Count(screen.Substring(0, screen.IndexOf("nameText: \"" + other.ToUpper() + "\"")), "avatarLoader:") + 1;
        game.Do("click avatarLoader#" + n);
        // AddFriendText shows that the profile offers adding a friend. AddRemoveFriend then sends
        // the request, and the profile and community list are closed so the menu is on top again.
        game.WaitFor("AddFriendText");
        game.Do("call Profile(Clone) Profile.AddRemoveFriend");
        game.Do("call Profile(Clone) Profile.Hide");
        game.Do("call Community(Clone) Community.SlideOut");
    }

    static void QuickPlay(GameProcess game, int gameType)
    {
        // gameType goes straight to SelectGameType. In these tests, as the server logs show, 1
        // leads to an auction table and 0 to a spades_team one.
        game.Do("call MenuScene MenuSceneController.QuickPlay");
        game.Do("call gameTypePopUp GameTypePopUp.SelectGameType " + gameType);
        game.WaitFor("GameSceneController");
    }

    [Fact]
    public void QuickPlayOpensTheGameSceneAtATableOfTheChosenGame()
    {
        using (var server = new ServerProcess())
        using (var alice = new GameProcess(server).SignUp("Alice", "SevenDayPopup(Clone)"))
        {
            alice.Do("call MenuScene MenuSceneController.QuickPlay");
            // The type popup must be open before a type is chosen.
            alice.WaitFor("GameTypePopUp");
            alice.Do("call gameTypePopUp GameTypePopUp.SelectGameType 1");
            alice.WaitFor("GameSceneController");
            // 10,000 coins: the Amateur room (bet 500)
            Assert.Contains("ws quick_play user 1 auction ok table 1 seat 0", server.Log);
        }
    }

    [Fact]
    public void TheRoomChosenInTheRoomPopupIsPlayed()
    {
        using (var server = new ServerProcess())
        using (var alice = new GameProcess(server).SignUp("Alice", "SevenDayPopup(Clone)"))
        {
            alice.Do("call MenuScene MenuSceneController.SelectRoom");
            alice.Do("call gameTypePopUp GameTypePopUp.SelectGameType 0");
            // Once Master is listed, the Novice room and its bet of 100 must be there too.
            string screen = alice.WaitFor("roomName: \"Master\"");
            Assert.Contains("roomName: \"Novice\"", screen);
            Assert.Contains("bet: \"100\"", screen);
            // Cell 2 is the third room: its bet of 2500 and ending points 250 / 400 show, and the
            // log names room 3. So cells count from 0 and room ids from 1, as cell 3 and room 4
            // confirm further down.
            screen = alice.Do("call roomSelectionPopUp RoomSelectionPopUp.DidSelectCell 2");
            Assert.Contains("bet: \"2500\"", screen);
            Assert.Contains("endingPoints: \"250 / 400\"", screen);
            alice.Do("call roomSelectionPopUp RoomSelectionPopUp.QuickPlay");
            alice.WaitFor("GameSceneController");
            Assert.Contains("ws quick_play user 1 spades_team room 3 ok", server.Log);
        }
    }

    [Fact]
    public void APlayingFriendsTableIsJoinedFromTheRoomPopup()
    {
        using (var server = new ServerProcess())
        using (var alice = new GameProcess(server).SignUp("Alice", "SevenDayPopup(Clone)"))
        using (var bob = new GameProcess(server).SignUp("Bob", "SevenDayPopup(Clone)"))
        {
            // Alice asks and Bob accepts; then Alice sits at an auction table, so Bob's room popup
            // lists her as a playing friend with that table's bet of 500.
            AskFriend(alice, "Bob");
            bob.Do("call MenuScene MenuSceneController.ShowFriendsCenter");
            bob.WaitFor("requestItemPrefab(Clone): \"ALICE\"");
            bob.Do("call Friends(Clone) Friends.AcceptFriendRequest 0");
            bob.Do("call Friends(Clone) Friends.Close");
            QuickPlay(alice, 1);
            bob.Do("call MenuScene MenuSceneController.SelectRoom");
            bob.Do("call gameTypePopUp GameTypePopUp.SelectGameType 0");
            string screen = bob.WaitFor("friendName: \"Alice\"");
            Assert.Contains("betValue: \"500\"", screen);
            // Tapping her cell joins her table: the log shows user 2 going to room 2, table 1.
            bob.Do("call RoomFriendCell(Clone) RoomFriendCell.TapCell");
            bob.WaitFor("GameSceneController");
            Assert.Contains("ws go_to_table user 2 room 2 table 1 ok", server.Log);
        }
    }

    [Fact]
    public void TheDailyBonusIsClaimed()
    {
        using (var server = new ServerProcess())
        using (var alice = new GameProcess(server).SignUp("Alice", "SevenDayPopup(Clone)"))
        {
            // The bonus popup's first day offers 500 coins, and the seventh day's prize shows as a
            // question mark.
            string screen = alice.Do("show");
            Assert.Contains("1\n500 coins", screen);
            Assert.Contains("7\n?", screen);
            // Claiming must show the 500-coin reward and be logged on the server as day 1.
            alice.Do("call SevenDayPopup(Clone) SevenDayPopup.Claim");
            alice.WaitFor("rewardText: \"500 coins\"");
            Assert.Contains("ws claim_dlb user 1 ok day 1: 500 coin", server.Log);
        }
    }

    [Fact]
    public void OnTheLastDayThePotSlotSpinsToTheMysticPrize()
    {
        using (var server = new ServerProcess())
        {
            // Held outside using because Restart replaces the variable; finally disposes whichever
            // game is current.
            var alice = new GameProcess(server).SignUp("Alice", "SevenDayPopup(Clone)");
            try
            {
                // dlb-day moves Alice's bonus to day 7. The restart is needed so the menu shows
                // the popup for that day.
                server.Type("dlb-day Alice 7");
                ServerProcess.Wait(() => server.Log.Contains("on day 7"), 20);
                alice = Restart(server, alice);
                alice.WaitFor("SevenDayPopup(Clone)");
                alice.Do("call SevenDayPopup(Clone) SevenDayPopup.Claim");
                // Day 7's claim spins the pot slot instead of paying a fixed amount.
                alice.WaitFor("potSlotPanel: PotSlotPanel");
                // The prize is random, so it is read from the server's log and formatted the way
                // the screen shows it. For example, "day 7: 12000 coin" becomes "12,000 coins",
                // with invariant-culture thousands separators and a plural s.
                var won = Regex.Match(server.Log, "day 7: ([0-9]+) (coin|gem)");
                Assert.True(won.Success);
                string prize = int.Parse(won.Groups[1].Value).ToString("N0", System.Globalization.CultureInfo.InvariantCulture) + " " + won.Groups[2].Value + "s";
                // The longer limit of 60 leaves time for the spin to finish.
                alice.WaitFor("rewardText: \"" + prize + "\"", 60);
            }
            finally { alice.Dispose(); }
        }
    }

    [Fact]
    public void TheCommunityRulesShowOnce()
    {
        using (var server = new ServerProcess())
        {
            var alice = new GameProcess(server).SignUp("Alice", "SevenDayPopup(Clone)");
            try
            {
                // Closing the bonus popup brings up the community rules. After a restart only the
                // bonus popup opens, and a second after closing it the rules have not followed.
                alice.Do("call SevenDayPopup(Clone) SevenDayPopup.Close");
                alice.WaitFor("CommunityRulesPopup(Clone)");
                alice.Do("call CommunityRulesPopup(Clone) CommunityRulesPopup.Close");
                alice = Restart(server, alice);
                alice.WaitFor("SevenDayPopup(Clone)");
                alice.Do("call SevenDayPopup(Clone) SevenDayPopup.Close");
                Assert.DoesNotContain("CommunityRulesPopup", alice.Do("wait 1"));
            }
            finally { alice.Dispose(); }
        }
    }

    [Fact]
    public void TheLeagueRewardShowsAtTheNextMenuVisit()
    {
        using (var server = new ServerProcess())
        {
            var alice = new GameProcess(server).SignUp("Alice", "SevenDayPopup(Clone)");
            try
            {
                // Bob exists only on the server, registered without a game, so the league has two
                // players. league-end closes the league and pays first place 50000 coins, which
                // the restarted menu must show as 50,000.
                server.Register("Bob");
                server.Type("league-end");
                ServerProcess.Wait(() => server.Log.Contains("league reward: 1. user 1 (Alice) 50000 coin"), 20);
                alice = Restart(server, alice);
                string screen = alice.WaitFor("LeaderboardRewardPrefab(Clone)");
                Assert.Contains("HeaderText: \"League 1\"", screen);
                Assert.Contains("RankText: \"1.\"", screen);
                Assert.Contains("PrizeText: \"50,000\"", screen);
                // A second restart must not show the reward again.
                alice = Restart(server, alice); // shown once
                Assert.DoesNotContain("LeaderboardRewardPrefab", alice.Do("wait 3"));
            }
            finally { alice.Dispose(); }
        }
    }

    [Fact]
    public void TheMenuWelcomesThePlayerByName()
    {
        using (var server = new ServerProcess())
        using (var alice = new GameProcess(server).SignUp("Alice", "SevenDayPopup(Clone)"))
            Assert.Contains("MessageText: \"WELCOME ALICE!\"", alice.Do("show"));
    }

    [Fact]
    public void TheLeaderboardListsTheLeagueFriendsAndTop100()
    {
        using (var server = new ServerProcess())
        using (var alice = new GameProcess(server).SignUp("Alice", "SevenDayPopup(Clone)"))
        {
            // A second player is registered on the server so the league list has two rows. The
            // test expects Alice first, Bob second, and Bob under topThreeNames1.
            server.Register("Bob");
            alice.Do("call MenuScene MenuSceneController.ShowLeaderboard");
            string screen = alice.WaitFor("rowPrefab(Clone): \"2. BOB\"");
            Assert.Contains("rowPrefab(Clone): \"1. ALICE\"", screen);
            Assert.Contains("leagueText: \"League 1\"", screen);
            Assert.Contains("topThreeNames1: \"BOB\"", screen);
            alice.Do("call Leaderboard(Clone) Leaderboard.TabChanged 1"); // friends: only me
            screen = alice.WaitFor("rowPrefab(Clone): \"1. ALICE\"");
            Assert.DoesNotContain("BOB", screen);
            // Tab 2, the top 100, lists Bob again and is fetched through get_top_100.
            alice.Do("call Leaderboard(Clone) Leaderboard.TabChanged 2");
            alice.WaitFor("rowPrefab(Clone): \"2. BOB\"");
            Assert.Contains("ws get_top_100 user 1 ok", server.Log);
        }
    }

    [Fact]
    public void TheFriendsCentreAcceptsARequestListsOnlyTheSignedInPlayersFriendsAndInvitesFacebookFriends()
    {
        // Carol, a Facebook friend of the device's Facebook user, doesn't play the game
        var facebook = new Dictionary<string, string> { ["SPADES_FB_INVITABLE"] = "fb-carol:Carol" };
        // The variable is passed only to the first game; its value pairs an id with a name,
        // separated by a colon.
        using (var server = new ServerProcess())
        using (var alice = new GameProcess(server, null, facebook).SignUp("Alice", "SevenDayPopup(Clone)"))
        using (var bob = new GameProcess(server).SignUp("Bob", "SevenDayPopup(Clone)"))
        {
            AskFriend(bob, "Alice");
            alice.Do("call MenuScene MenuSceneController.ShowFriendsCenter");
            alice.WaitFor("requestItemPrefab(Clone): \"BOB\"");
            alice.Do("call Friends(Clone) Friends.AcceptFriendRequest 0");
            // Accepting moves Bob from the requests to the friends list, with no request row left.
            string screen = alice.WaitFor("friendItemPrefab(Clone): \"BOB\"");
            Assert.DoesNotContain("requestItemPrefab", screen);
            Assert.Contains("ws accept_friend_request user 1 ok", server.Log);
            alice.Do("call Friends(Clone) Friends.Close");
            // Close must remove the friends panel within wait 1.
            Assert.DoesNotContain("Friends(Clone)", alice.Do("wait 1"));
            // Alice logs out, another player signs in on her device: the menu loads that player's friends, Bob is not one
            alice.Do("call MenuScene MenuSceneController.ShowSettings");
            alice.WaitFor("SettingsPanel(Clone)");
            alice.Do("call SettingsPanel(Clone) SettingsPanel.Logout");
            alice.WaitFor("RegisterSceneController");
            // FacebookLogin signs a third account, user 3, into the same device; the log line for
            // its invited friends marks its menu as loaded.
            alice.Do("call RegisterScene RegisterSceneController.FacebookLogin");
            ServerProcess.Wait(() => server.Log.Contains("ws get_invited_friends user 3 ok"), 20);
            alice.Do("call MenuScene MenuSceneController.ShowFriendsCenter");
            // The new account's friends centre must list Carol as invitable and must not show Bob,
            // who is the earlier player's friend.
            Assert.DoesNotContain("friendItemPrefab(Clone): \"BOB\"", alice.WaitFor("invitableItemPrefab(Clone): \"CAROL\""));
            // Carol is invited: the reward is paid, she leaves the list, the coins show it
            alice.Do("call Friends(Clone) Friends.SelectFriendToInvite 0");
            alice.Do("call Friends(Clone) Friends.InviteFriends");
            // One new invitation pays 1000 coins. The list then empties to "0 / 0", and the shop
            // shows 11,000: the starting 10,000 plus the reward.
            ServerProcess.Wait(() => server.Log.Contains("ws invite_friends user 3 ok 1 new: 1000 coin"), 20);
            Assert.DoesNotContain("CAROL", alice.WaitFor("inviteCountText: \"0 / 0\""));
            alice.Do("call Friends(Clone) Friends.Close");
            alice.Do("call MenuScene MenuSceneController.ShowShop");
            alice.WaitFor("coinText: \"11,000\"");
        }
    }

    [Fact]
    public void TheCommunityIsPagedFilteredAndSearched()
    {
        using (var server = new ServerProcess())
        using (var alice = new GameProcess(server).SignUp("Alice", "SevenDayPopup(Clone)"))
        {
            // Fifty players plus Alice make 51. Page 0 brings 48 rows and page 1 the other 3, so
            // 48 + 3 gives the 51 names counted after scrolling.
            for (int i = 1; i <= 50; i++)
                server.Register("P" + i.ToString("00"));
            alice.Do("call MenuScene MenuSceneController.ShowCommunity");
            ServerProcess.Wait(() => server.Log.Contains("http POST community page 0: 48"), 20);
            Assert.Equal(48, Count(alice.Do("wait 1"), "nameText:"));
            // Moving the scroll view to its end asks for the next page.
            alice.Do("call tableView ScrollRect.set_verticalNormalizedPosition 0"); // scrolled to the end: the next page
            ServerProcess.Wait(() => server.Log.Contains("http POST community page 1: 3"), 20);
            Assert.Equal(51, Count(alice.Do("wait 1"), "nameText:"));
            server.Type("fail community");                                 // a pull to refresh fails: a later one loads again
            // scrollY -90 pulls the list down to refresh and 0 lets it go. The first pull meets
            // the failure set up above; a second pull, after wait 1.5, must load page 0 again,
            // making it the second such line in the log.
            alice.Do("call tableView TableView.set_scrollY -90");
            ServerProcess.Wait(() => server.Log.Contains("http POST community error server_error (500)"), 20);
            alice.Do("call tableView TableView.set_scrollY 0");
            alice.Do("wait 1.5");
            alice.Do("call tableView TableView.set_scrollY -90");
            ServerProcess.Wait(() => Count(server.Log, "http POST community page 0: 48") >= 2, 20);
            alice.Do("call tableView TableView.set_scrollY 0");
            alice.Do("call Community(Clone) Community.ShowFilter");
            // With the online filter applied, the server returns one player and the list shows
            // only that row.
            alice.Do("call filterPanel FilterPanel.SetOnlineFilter 0");
            alice.Do("call filterPanel FilterPanel.Apply");
            ServerProcess.Wait(() => server.Log.Contains("http POST community page 0 online: 1"), 20);
            Assert.Equal(1, Count(alice.Do("wait 1"), "nameText:"));
            // Setting the search field's text and ending the edit starts a search. "P0" matches
            // P01 to P09, nine names, so P09 must be listed.
            alice.Do("call inputText Text.set_text P0"); // typed into the search field
            alice.Do("call Community(Clone) Community.OnEndEditing");
            ServerProcess.Wait(() => server.Log.Contains("http GET search \"P0\" page 0: 9"), 20);
            Assert.Contains("nameText: \"P09\"", alice.Do("wait 1"));
            alice.Do("call inputText Text.set_text nobody"); // no such player: the list empties
            alice.Do("call Community(Clone) Community.OnEndEditing");
            ServerProcess.Wait(() => server.Log.Contains("http GET search \"nobody\" page 0: 0"), 20);
            Assert.Equal(0, Count(alice.Do("wait 1"), "nameText:"));
        }
    }

    /// The switches' values as saved in the player's PlayerPrefs.
    static string Switches(GameProcess game)
    {
        // Joins the saved Sound, Vibration and Invite values with spaces; each token is written as
        // its value, so three zeros read "0 0 0".
        var prefs = JObject.Parse(File.ReadAllText(Path.Combine(game.DataDir, "PlayerPrefs.json")));
        return prefs["Sound"] + " " + prefs["Vibration"] + " " + prefs["Invite"];
    }

    [Fact]
    public void SettingsSwitchesAreKeptAcrossStartsAndContactSupportMailsTheSubject()
    {
        using (var server = new ServerProcess())
        {
            var alice = new GameProcess(server).SignUp("Alice", "SevenDayPopup(Clone)");
            try
            {
                alice.Do("call MenuScene MenuSceneController.ShowSettings");
                alice.WaitFor("SettingsPanel(Clone)");
                // Each switch is clicked once from its starting state, and the saved file must
                // then read "0 0 0".
                foreach (string toggle in new[] { "soundToggle", "vibrationToggle", "inviteToggle" })
                    alice.Do("call " + toggle + " ToggleOnOff.onClick");
                alice.Do("pause"); // saved when the game goes to the background
                Assert.Equal("0 0 0", Switches(alice));
                // The values are read again after the restart and a second pause, showing they
                // survive a new start.
                alice = Restart(server, alice);
                alice.Do("call MenuScene MenuSceneController.ShowSettings"); // contact support: a subject is needed
                alice.WaitFor("SettingsPanel(Clone)");
                alice.Do("call SettingsPanel(Clone) SettingsPanel.Contact");
                alice.WaitFor("ContactPanel(Clone)");
                alice.Do("call ContactPanel(Clone) ContactPanel.Send");
                // Send with no subject is refused with this message.
                alice.WaitFor("MessageText: \"SUBJECT CAN NOT BE EMPTY!\"");
                alice.Do("call SubjectText Text.set_text Coins");
                alice.Do("call ContactPanel(Clone) ContactPanel.Send");
                // Exactly one mailto URL is opened: the one from the second Send, with the subject
                // filled in.
                Assert.Equal(1, Count(alice.Output, "OpenURL: mailto:support@gamestudio.example?subject="));
                alice.Do("pause");
                Assert.Equal("0 0 0", Switches(alice));
            }
            finally { alice.Dispose(); }
        }
    }

    [Fact]
    public void LogoutGoesBackToTheRegisterScene()
    {
        using (var server = new ServerProcess())
        using (var alice = new GameProcess(server).SignUp("Alice", "SevenDayPopup(Clone)"))
        {
            alice.Do("call MenuScene MenuSceneController.ShowSettings");
            alice.WaitFor("SettingsPanel(Clone)");
            alice.Do("call SettingsPanel(Clone) SettingsPanel.Logout");
            alice.WaitFor("RegisterSceneController");
            ServerProcess.Wait(() => server.Log.Contains("ws closed, user 1"), 20);
            // Logout closes the socket on the server and saves the credentials as the string
            // "null".
            Assert.Contains("\"Credentials\": \"null\"", File.ReadAllText(Path.Combine(alice.DataDir, "PlayerPrefs.json")));
        }
    }

    static void LinkToFacebook(GameProcess game)
    {
        game.Do("call MenuScene MenuSceneController.ShowSettings");
        game.WaitFor("SettingsPanel(Clone)");
        game.Do("call SettingsPanel(Clone) SettingsPanel.LoginWithFacebook");
    }

    [Fact]
    public void AGuestIsLinkedToFacebook()
    {
        using (var server = new ServerProcess())
        {
            var alice = new GameProcess(server).SignUp("Alice", "SevenDayPopup(Clone)");
            try
            {
                LinkToFacebook(alice);
                ServerProcess.Wait(() => server.Log.Contains("ws transform_guest_fb user 1 fb-test-user ok"), 20);
                // PlayerPrefs.json holds these settings as JSON inside a string value, so the
                // quotes around LoginTypeStr and fb appear escaped. The restart waits until fb is
                // saved.
                ServerProcess.Wait(() => File.ReadAllText(Path.Combine(alice.DataDir, "PlayerPrefs.json")).Contains("\\\"LoginTypeStr\\\": \\\"fb\\\""), 20);
                alice = Restart(server, alice); // now logs in with Facebook, as the same player
                // After the restart, the Facebook login finds the same user 1 that signed up as a
                // guest.
                Assert.Contains("ws login fb (Alice) ok user 1", server.Log);
            }
            finally { alice.Dispose(); }
        }
    }

    [Fact]
    public void ATableInvitationTakesThePlayerToTheSendersTable()
    {
        using (var server = new ServerProcess())
        using (var alice = new GameProcess(server).SignUp("Alice", "SevenDayPopup(Clone)"))
        using (var bob = new GameProcess(server).SignUp("Bob", "SevenDayPopup(Clone)"))
        {
            // Alice sits at a spades_team table, opens the invite panel and invites the first row,
            // Bob.
            QuickPlay(alice, 0);
            alice.Do("call GameScene GameSceneController.ShowPlayerInvite");
            alice.WaitFor("rowTemplate(Clone): \"BOB\"");
            alice.Do("call PlayerInvitePanel(Clone) PlayerInvitePanel.Invite 0");
            // Bob's game shows the invitation with Alice's upper-cased name; yes takes him to her
            // table, room 2 table 1.
            string screen = bob.WaitFor("header: \"Table invitation header\"");
            Assert.Contains("description: \"ALICE invites you", screen);
            bob.Do("click yesButton");
            bob.WaitFor("GameSceneController");
            Assert.Contains("ws go_to_table user 2 room 2 table 1 ok", server.Log);
        }
    }

    [Fact]
    public void AFriendRequestAndAFriendsLoginReachTheFriend()
    {
        using (var server = new ServerProcess())
        {
            var alice = new GameProcess(server).SignUp("Alice", "SevenDayPopup(Clone)");
            try
            {
                using (var bob = new GameProcess(server).SignUp("Bob", "SevenDayPopup(Clone)"))
                {
                    AskFriend(alice, "Bob");
                    // Bob sees the request as a message while still on the menu.
                    bob.WaitFor("MessageText: \"ALICE SENT YOU A FRIEND REQUEST.\"");
                    bob.Do("call MenuScene MenuSceneController.ShowFriendsCenter");
                    bob.WaitFor("requestItemPrefab(Clone): \"ALICE\"");
                    bob.Do("call Friends(Clone) Friends.AcceptFriendRequest 0");
                    bob.WaitFor("friendItemPrefab(Clone): \"ALICE\"");
                    // Restarting Alice makes her log in again, which the server announces to her
                    // friend Bob; Bob's friends list must still show her a second later.
                    alice = Restart(server, alice);
                    ServerProcess.Wait(() => server.Log.Contains("ws friend_logged_in user 1 -> user 2"), 20);
                    Assert.Contains("friendItemPrefab(Clone): \"ALICE\"", bob.Do("wait 1"));
                }
            }
            finally { alice.Dispose(); }
        }
    }

    // ---- rules and error paths ----

    [Fact]
    public void QuickPlayInARoomBeyondThePlayersCoinsIsRefused()
    {
        using (var server = new ServerProcess())
        using (var alice = new GameProcess(server).SignUp("Alice", "SevenDayPopup(Clone)"))
        {
            alice.Do("call MenuScene MenuSceneController.SelectRoom");
            alice.Do("call gameTypePopUp GameTypePopUp.SelectGameType 0");
            alice.WaitFor("roomName: \"Master\"");
            // Cell 3, the fourth room, asks a bet of 50000, more than the player has.
            Assert.Contains("bet: \"50000\"", alice.Do("call roomSelectionPopUp RoomSelectionPopUp.DidSelectCell 3"));
            alice.Do("call roomSelectionPopUp RoomSelectionPopUp.QuickPlay");
            // The server refuses with insufficient_coin, and the game offers the shop instead of
            // opening the game scene.
            string screen = alice.WaitFor("RedirectToShopPopup(Clone)");
            Assert.DoesNotContain("GameSceneController", screen);
            Assert.Contains("ws quick_play user 1 spades_team room 4 error insufficient_coin", server.Log);
        }
    }

    [Fact]
    public void PlayInAnEmptyLobbyDoesNothingAndTheRoomsShowOnceTheyOpen()
    {
        using (var server = new ServerProcess())
        using (var alice = new GameProcess(server).SignUp("Alice", "SevenDayPopup(Clone)"))
        {
            // rooms off closes every room, so the lobby reply lists none.
            server.Type("rooms off");
            ServerProcess.Wait(() => server.Log.Contains("rooms closed"), 20);
            alice.Do("call MenuScene MenuSceneController.SelectRoom");
            alice.Do("call gameTypePopUp GameTypePopUp.SelectGameType 0");
            ServerProcess.Wait(() => server.Log.Contains("ws lobby user 1 ok"), 20);
            Assert.DoesNotContain("roomName", alice.Do("wait 1"));
            alice.Do("call roomSelectionPopUp RoomSelectionPopUp.QuickPlay"); // no room listed: nothing happens
            server.Type("rooms on");
            // Turning rooms on must make the still-open popup show Novice. The output must hold no
            // out-of-range message from the empty list, and no quick_play may have been sent.
            Assert.Contains("bet: \"100\"", alice.WaitFor("roomName: \"Novice\""));
            Assert.DoesNotContain("out of range", alice.Output);
            Assert.DoesNotContain("ws quick_play", server.Log);

            // closed while the list is on its way (a slow reply): the closed popup asks for it no more
            alice.Do("call roomSelectionPopUp RoomSelectionPopUp.SlideOut");
            alice.Do("wait 1");
            // From here on the server delays lobby replies by 2.
            server.Type("lobby-delay 2");
            // asked is the count before the popup is opened and closed at once. After the delayed
            // reply and wait 9, the count must be exactly asked + 1, so the closed popup made no
            // further request.
            int asked = Count(server.Log, "ws lobby user 1 ok");
            alice.Do("call MenuScene MenuSceneController.SelectRoom");
            alice.Do("call gameTypePopUp GameTypePopUp.SelectGameType 0");
            alice.Do("call roomSelectionPopUp RoomSelectionPopUp.SlideOut");
            ServerProcess.Wait(() => Count(server.Log, "ws lobby user 1 ok") > asked, 20);
            alice.Do("wait 9");
            Assert.Equal(asked + 1, Count(server.Log, "ws lobby user 1 ok"));
        }
    }

    [Fact]
    public void TheDailyBonusIsNotOfferedAgainTheSameDay()
    {
        using (var server = new ServerProcess())
        {
            var alice = new GameProcess(server).SignUp("Alice", "SevenDayPopup(Clone)");
            try
            {
                // After claiming, a restart on the same day shows the community rules and no bonus
                // popup.
                alice.Do("call SevenDayPopup(Clone) SevenDayPopup.Claim");
                alice.WaitFor("rewardText: \"500 coins\"");
                alice = Restart(server, alice);
                alice.WaitFor("CommunityRulesPopup(Clone)"); // shown instead of the bonus
                Assert.DoesNotContain("SevenDayPopup", alice.Do("wait 1"));
            }
            finally { alice.Dispose(); }
        }
    }

    [Fact]
    public void OfTwoFriendRequestsTheAcceptedOneBecomesAFriendTheRejectedOneIsGone()
    {
        using (var server = new ServerProcess())
        using (var alice = new GameProcess(server).SignUp("Alice", "SevenDayPopup(Clone)"))
        using (var bob = new GameProcess(server).SignUp("Bob", "SevenDayPopup(Clone)"))
        using (var carol = new GameProcess(server).SignUp("Carol", "SevenDayPopup(Clone)"))
        {
            AskFriend(bob, "Alice");
            AskFriend(carol, "Alice");
            alice.Do("call MenuScene MenuSceneController.ShowFriendsCenter");
            string screen = alice.WaitFor("requestItemPrefab(Clone): \"CAROL\"");
            // Request rows follow arrival order, so Carol's row is read from the screen: 0 if her
            // name is printed before Bob's, otherwise 1. Once she is rejected, only Bob's request
            // remains, at row 0.
            int carolRow = screen.IndexOf("\"CAROL\"") < screen.IndexOf("\"BOB\"") ? 0 : 1;
            alice.Do("call Friends(Clone) Friends.RejectFriendRequest " + carolRow);
            alice.Do("call Friends(Clone) Friends.AcceptFriendRequest 0");
            screen = alice.WaitFor("friendItemPrefab(Clone): \"BOB\"");
            // The rejected request becomes neither a friend nor a remaining request.
            Assert.DoesNotContain("CAROL", screen);
            Assert.DoesNotContain("requestItemPrefab", screen);
            Assert.Contains("ws reject_friend_request user 1 ok", server.Log);
        }
    }

    [Fact]
    public void AnInvitationIsDroppedWhenInvitesAreSwitchedOff()
    {
        using (var server = new ServerProcess())
        using (var alice = new GameProcess(server).SignUp("Alice", "SevenDayPopup(Clone)"))
        using (var bob = new GameProcess(server).SignUp("Bob", "SevenDayPopup(Clone)"))
        {
            bob.Do("call MenuScene MenuSceneController.ShowSettings");
            bob.WaitFor("SettingsPanel(Clone)");
            // Bob switches invitations off from their starting state.
            bob.Do("call inviteToggle ToggleOnOff.onClick");
            QuickPlay(alice, 0);
            alice.Do("call GameScene GameSceneController.ShowPlayerInvite");
            alice.WaitFor("rowTemplate(Clone): \"BOB\"");
            alice.Do("call PlayerInvitePanel(Clone) PlayerInvitePanel.Invite 0");
            // The server still forwards the invitation to user 2, but Bob's game must show nothing
            // within wait 2.
            ServerProcess.Wait(() => server.Log.Contains("ws invite_table user 1 ok -> user 2"), 20);
            Assert.DoesNotContain("Table invitation", bob.Do("wait 2"));
        }
    }

    [Fact]
    public void LinkingToAFacebookAccountInUseOffersToSwitchToIt()
    {
        using (var server = new ServerProcess())
        using (var alice = new GameProcess(server).SignUp("Alice", "SevenDayPopup(Clone)"))
        using (var bob = new GameProcess(server).SignUp("Bob", "SevenDayPopup(Clone)"))
        {
            // Alice links fb-test-user first, so Bob's attempt with the same account finds it
            // taken, with account_exist, and is asked whether to switch.
            LinkToFacebook(alice);
            ServerProcess.Wait(() => server.Log.Contains("ws transform_guest_fb user 1 fb-test-user ok"), 20);
            LinkToFacebook(bob);
            bob.WaitFor("header: \"Login with facebook header\"");
            Assert.Contains("ws guest_can_transform user 2 fb-test-user error account_exist", server.Log);
            // Yes logs Bob's game into that Facebook account as user 1, Alice's player.
            bob.Do("click yesButton");
            ServerProcess.Wait(() => server.Log.Contains("ws login fb (Alice) ok user 1"), 20);
        }
    }
}
