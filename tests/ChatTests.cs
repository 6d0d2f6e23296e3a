using System;
using System.Linq;
using Xunit;

// The chat: table chat, muting it, the spectators, and the private conversations between two players,
// each player a game process of its own against one server stand-in. Alice signs up first (user 1), Bob second (user 2).
public class ChatTests
{
    // ---- at a table ----

    [Fact]
    public void TableChatCarriesTextQuickMessageAndEmojiBothWays()
    {
        using (var server = new ServerProcess())
        using (var alice = SignUp(server, "Alice"))
        using (var bob = SignUp(server, "Bob"))
        {
            AtOneTable(server, alice, bob);
            alice.Do("call chatPanel ChatPanelGame.Show");
            // Three spaces only: the SendMessage on the next line must drop this, which the count
            // of four sends at the end confirms.
            alice.Do("type inputText   ");
            alice.Do("call chatPanel ChatPanelGame.SendMessage");   // an empty message is not sent
            alice.Do("type inputText Hello Bob");
            alice.Do("call chatPanel ChatPanelGame.SendMessage");
            Assert.Contains("chatBalloonPrefab(Clone)", bob.WaitFor("messageText: \"Hello Bob\""));  // over Alice's seat
            alice.Do("call chatPanel ChatPanelGame.SendQuickMessage 1");
            alice.Do("call chatPanel ChatPanelGame.SendEmoji 2");
            // Both must be logged before Bob opens his panel, so the history he loads below
            // already holds them.
            WaitLog(server, "quick_message 2 to 2", "emoji 3 to 2");
            bob.Do("call chatPanel ChatPanelGame.Show");
            bob.Do("call tabbar Tabbar.OnValueChanged 0");            // the table tab loads the history
            string screen = bob.WaitFor("emojiCellTheirs(Clone)");
            // Index fails the test when a text is missing, so this checks both presence and order:
            // the first message above the quick message.
            Assert.True(Index(screen, "Hello Bob") < Index(screen, "messageText: \"Hi!\""));
            Assert.Contains("Alice</size>", screen);
            bob.Do("type inputText Hi Alice");
            bob.Do("call chatPanel ChatPanelGame.SendMessage");
            screen = alice.WaitFor("messageText: \"Hi Alice\"");
            Assert.Contains("Bob</size>", screen);
            // Four sends: "Hello Bob", the quick message, the emoji and "Hi Alice"; the
            // whitespace-only message is not among them.
            Assert.Equal(4, Count(server.Log, "ws send_table_chat_msg"));
            // Three messages, because Bob loaded the history before writing his own reply.
            Assert.Contains("get_table_chat_msgs user 2 ok table 1: 3 msgs", server.Log);
        }
    }

    [Fact]
    public void MutedTableChatShowsNothingAndSendsNothingUntilAllowed()
    {
        using (var server = new ServerProcess())
        using (var alice = SignUp(server, "Alice"))
        using (var bob = SignUp(server, "Bob"))
        {
            AtOneTable(server, alice, bob);
            // Bob mutes before Alice writes; the log line awaited below shows the message was
            // still sent to user 2, so its absence on his screen comes from the muting.
            bob.Do("call chatPanel ChatPanelGame.DisallowTableChat");
            alice.Do("call chatPanel ChatPanelGame.Show");
            alice.Do("type inputText first");
            alice.Do("call chatPanel ChatPanelGame.SendMessage");
            WaitLog(server, "table 1 message 1 to 2");
            bob.Do("call chatPanel ChatPanelGame.Show");
            bob.Do("type inputText mine");
            bob.Do("call chatPanel ChatPanelGame.SendMessage");
            // While muted, Bob's own text is not sent and this hint shows instead.
            string screen = bob.WaitFor("TABLE CHAT ON TO SEND MESSAGE");
            Assert.DoesNotContain("\"first\"", screen);
            // Also sent while muted: the count of two at the end holds only "first" and "second",
            // so neither this quick message nor "mine" reached the server.
            bob.Do("call chatPanel ChatPanelGame.SendQuickMessage 0");
            bob.Do("call chatPanel ChatPanelGame.AllowTableChat");
            alice.Do("type inputText second");
            alice.Do("call chatPanel ChatPanelGame.SendMessage");
            screen = bob.WaitFor("messageText: \"second\"");
            // Allowing the chat again does not bring back what arrived while it was muted.
            Assert.DoesNotContain("\"first\"", screen);
            Assert.Equal(2, Count(server.Log, "ws send_table_chat_msg"));
        }
    }

    [Fact]
    public void SpectatorListFollowsAPlayerWhoStandsLeavesAndComesToWatch()
    {
        using (var server = new ServerProcess())
        using (var alice = SignUp(server, "Alice"))
        using (var bob = SignUp(server, "Bob"))
        {
            AtOneTable(server, alice, bob);
            alice.Do("call chatPanel ChatPanelGame.Show");
            // Tab 2 is the spectator list; it is empty while both players are seated.
            Assert.DoesNotContain("spectatorCell(Clone)", alice.Do("call tabbar Tabbar.OnValueChanged 2"));
            bob.WaitFor("cardPrefab(Clone)");                         // dealt: in a game, standing up asks first
            bob.Do("call GameScene GameSceneController.StandTable");
            bob.Do("call leaveGamePopup LeaveGamePopup.Yes");         // player_stand: Bob watches
            alice.WaitFor("nameText: \"Bob\"");
            bob.Do("call GameScene GameSceneController.LeaveTable");  // user_left_table
            WaitLog(server, "leave_table user 2");
            // The cell goes away only after the server's update arrives, so this polls instead of
            // checking one screen.
            WaitWithout(alice, "spectatorCell(Clone)");
            bob.WaitFor("MenuSceneController");
            // From the menu, Bob finds Alice in the community list and goes to her table, coming
            // back as a spectator.
            OpenProfile(bob, "ALICE");
            bob.Do("call Profile(Clone) Profile.GoToTable");           // user_joined_table
            alice.WaitFor("nameText: \"Bob\"");
        }
    }

    [Fact]
    public void PrivateChatWithAPlayerAtTheSameTableIsRefused()
    {
        using (var server = new ServerProcess())
        using (var alice = SignUp(server, "Alice"))
        using (var bob = SignUp(server, "Bob"))
        {
            AtOneTable(server, alice, bob);
            bob.Do("call chatPanel ChatPanelGame.Show");
            bob.Do("type inputText hi");
            bob.Do("call chatPanel ChatPanelGame.SendMessage");
            alice.Do("call chatPanel ChatPanelGame.Show");
            string screen = alice.WaitFor("Bob</size>");
            // Clicking the avatar shown after Bob's name in the table history opens his profile.
            alice.Do("click " + AvatarAfter(screen, "Bob</size>"));
            alice.WaitFor("name: \"BOB\"");
            alice.Do("call Profile(Clone) Profile.ShowChatPanel");
            Assert.Contains("alertText: \"CHAT ERROR SAME TABLE\"", alice.WaitFor("CHAT ERROR SAME TABLE"));
            Assert.Contains("get_chat_session_info user 1 ok same_table", server.Log);
        }
    }

    // ---- private conversations ----

    [Fact]
    public void PrivateChatListShowsTheConversationInTheMenuAndAtTheTable()
    {
        using (var server = new ServerProcess())
        using (var alice = SignUp(server, "Alice"))
        using (var bob = SignUp(server, "Bob"))
        {
            StartConversation(server, alice, "BOB", "Hello Bob");
            bob.Do("call MenuScene MenuSceneController.ShowChat");
            string screen = bob.WaitFor("chatSessionCell(Clone)");
            Assert.Contains("messageText: \"Hello Bob\"", screen);
            Assert.Contains("nameText: \"ALICE\"", screen);
            bob.Do("call chatPanel PrivateChatPanel.SlideOut");
            bob.Do("call MenuScene MenuSceneController.QuickPlay");
            bob.Do("call gameTypePopUp GameTypePopUp.SelectGameType 0");
            bob.WaitFor("GameSceneController");
            bob.Do("call chatPanel ChatPanelGame.Show");
            bob.Do("call tabbar Tabbar.OnValueChanged 1");
            Assert.Contains("messageText: \"Hello Bob\"", bob.WaitFor("chatSessionCell(Clone)"));
            bob.Do("call chatSessionCell(Clone) ChatSessionCell.OnCellClicked");
            bob.WaitFor("participantNameText: \"ALICE\"");
            // The conversation was started by Alice, so Bob accepts it before his reply can be
            // sent.
            bob.Do("call chatPanel ChatPanelGame.AcceptChatRequest");
            bob.Do("type inputText answer from the table");
            bob.Do("call chatPanel ChatPanelGame.SendMessage");
            alice.WaitFor("messageText: \"answer from the table\"");
            // Two loads of the list: once from the menu and once from the table's tab 1.
            Assert.Equal(2, Count(server.Log, "get_chat_sessions user 2 ok 1 sessions"));
        }
    }

    [Fact]
    public void OpeningAConversationLoadsItsOlderPagesAndMarksItRead()
    {
        using (var server = new ServerProcess())
        using (var alice = SignUp(server, "Alice"))
        using (var bob = SignUp(server, "Bob"))
        {
            StartConversation(server, alice, "BOB", "message 0");
            OpenFirstConversation(bob, "ALICE");
            // "message 0" is the first message, so Bob opening the conversation marks id 1 as
            // read.
            WaitLog(server, "get_chat_session_info user 2 ok reply_to_continue", "set_last_read_msg_id user 2 1");
            bob.Do("call chatPanel PrivateChatPanel.AcceptChatRequest");
            for (int i = 1; i <= 11; i++)
                Send(bob, "message " + i);
            // Messages 0 to 11 are twelve messages, the last with id 12.
            WaitLog(server, "message 12");
            alice.Do("call chatPanel PrivateChatPanel.ShowChatSessions");
            alice.WaitFor("chatSessionCell(Clone)");
            alice.Do("call chatSessionCell(Clone) ChatSessionCell.OnCellClicked");
            // Alice first gets the last page of 10 (ids 3 to 12), then the 2 before id 3, then 0
            // before id 1, which ends the paging; only then is id 12 marked read.
            WaitLog(server, "get_chat_session_info user 1 ok accepted_session", "get_chat_session_msgs user 1 ok 10 msgs",
                "ok 2 msgs before 3", "ok 0 msgs before 1", "set_last_read_msg_id user 1 12");   // the last page, then older ones
            string screen = alice.WaitFor("messageText: \"message 0\"");
            Assert.True(Index(screen, "\"message 0\"") < Index(screen, "\"message 11\""));
            // After half a second the first message is on the screen once, so a second panel has
            // not also loaded the conversation.
            Assert.Equal(1, Count(alice.Do("wait 0.5"), "messageText: \"message 0\""));   // the menu's chat panel stays out of it
            Assert.Equal(1, Count(server.Log, "get_chat_session_info user 1 ok accepted_session"));
        }
    }

    [Fact]
    public void PrivateMessagesGoBothWaysAndAnEmojiFromAPlayerWhoIsNotVipIsRefused()
    {
        using (var server = new ServerProcess())
        using (var alice = SignUp(server, "Alice"))
        using (var bob = SignUp(server, "Bob"))
        using (var carol = SignUp(server, "Carol"))
        {
            StartConversation(server, alice, "BOB", "Hello Bob");
            OpenFirstConversation(bob, "ALICE");
            bob.Do("call chatPanel PrivateChatPanel.AcceptChatRequest");
            Send(bob, "  ");                                          // empty: not sent
            Send(bob, "Hi Alice");
            Send(bob, "How are you");
            string screen = alice.WaitFor("messageText: \"How are you\"");
            Assert.True(Index(screen, "Hi Alice") < Index(screen, "How are you"));
            Send(alice, "Fine");
            bob.WaitFor("messageText: \"Fine\"");
            bob.Do("call chatPanel PrivateChatPanel.SendEmoji 2");
            screen = bob.WaitFor("PRIVATE MESSAGE VIP");              // the VIP offer
            Assert.DoesNotContain("emojiCellMe(Clone)", screen);
            WaitLog(server, "send_chat_msg user 2 error not_vip");
            Assert.DoesNotContain("emojiCellTheirs(Clone)", alice.Do("wait 1"));
            // Bob's two accepted sends are "Hi Alice" and "How are you"; "Hello Bob" and "Fine"
            // came from user 1.
            Assert.Equal(2, Count(server.Log, "send_chat_msg user 2 ok"));   // not the empty one, nor the emoji

            // Carol is user 3 by sign-up order.
            OpenProfile(carol, "ALICE");                              // a third player writes while Bob's is open
            carol.Do("call Profile(Clone) Profile.ShowChatPanel");
            WaitLog(server, "get_chat_session_info user 3 ok new_session");
            Send(carol, "Hey Alice, Carol here");
            WaitLog(server, "send_chat_msg user 3 ok");
            Send(bob, "Still there?");                                // comes after Carol's
            // Alice's open conversation with Bob must not take in Carol's message, even though it
            // arrived first.
            Assert.DoesNotContain("Carol here", alice.WaitFor("messageText: \"Still there?\""));
        }
    }

    [Fact]
    public void RejectingEndsTheRequestAndDeletingEndsAnAcceptedConversation()
    {
        using (var server = new ServerProcess())
        using (var alice = SignUp(server, "Alice"))
        using (var bob = SignUp(server, "Bob"))
        {
            StartConversation(server, alice, "BOB", "first try");
            // Alice's second message before Bob has answered is refused by the server.
            Send(alice, "again?");                                    // waits for Bob's answer: refused
            WaitLog(server, "send_chat_msg user 1 error waiting_opponent_response");
            // Reopening the panel from the still-open profile is what shows the refusal as an
            // alert.
            alice.Do("call Profile(Clone) Profile.ShowChatPanel");
            Assert.Contains("CHAT ERROR WAITING OPPONENT RESPONSE", alice.WaitFor("alertText"));
            OpenFirstConversation(bob, "ALICE");
            bob.Do("call chatPanel PrivateChatPanel.RejectChatRequest");
            // Rejecting deletes the session, and the reloaded list for Bob is empty.
            WaitLog(server, "delete_chat_session user 2 ok", "get_chat_sessions user 2 ok 0 sessions");
            Assert.DoesNotContain("chatSessionCell(Clone)", bob.Do("wait 0.5"));

            alice.Do("call Profile(Clone) Profile.ShowChatPanel");
            // After the rejection, writing again starts a new session instead of reaching the
            // deleted one.
            WaitLog(server, "get_chat_session_info user 1 ok new_session");
            Send(alice, "second try");
            bob.Do("call chatPanel PrivateChatPanel.ShowChatSessions");
            bob.WaitFor("messageText: \"second try\"");
            bob.Do("call chatSessionCell(Clone) ChatSessionCell.OnCellClicked");
            bob.Do("call chatPanel PrivateChatPanel.AcceptChatRequest");
            WaitLog(server, "accept_chat_session user 2 ok");
            alice.Do("call chatPanel PrivateChatPanel.ShowChatSessions");   // the popup's panel: its list, then Bob's
            alice.WaitFor("chatSessionCell(Clone)");
            alice.Do("call chatSessionCell(Clone) ChatSessionCell.OnCellClicked");
            WaitLog(server, "get_chat_session_info user 1 ok accepted_session");
            alice.Do("call chatPanel PrivateChatPanel.DeleteSession");      // the menu's panel has none open
            WaitLog(server, "delete_chat_session user 1 ok", "get_chat_sessions user 1 ok 0 sessions");   // back to its list
        }
    }

    [Fact]
    public void ABlockedPlayerCannotWriteUntilUnblockedAfterReopening()
    {
        using (var server = new ServerProcess())
        using (var alice = SignUp(server, "Alice"))
        using (var bob = SignUp(server, "Bob"))
        {
            StartConversation(server, alice, "BOB", "Hello Bob");
            OpenFirstConversation(bob, "ALICE");
            // One call toggles the block on.
            bob.Do("call chatPanel PrivateChatPanel.BlockUnblockUser");
            Assert.Contains("toggle on", bob.WaitFor("USER BLOCKED INFO"));
            Send(alice, "let me in");                                 // from a blocked player: refused, not delivered
            WaitLog(server, "send_chat_msg user 1 error blocked");
            alice.Do("call Profile(Clone) Profile.ShowChatPanel");
            Assert.Contains("alertText: \"CHAT ERROR BLOCKED\"", alice.WaitFor("CHAT ERROR BLOCKED"));
            Assert.DoesNotContain("let me in", bob.Do("wait 0.5"));

            bob.Do("call chatPanel PrivateChatPanel.ShowChatSessions");   // reopened: the toggle shows the block
            bob.WaitFor("chatSessionCell(Clone)");
            bob.Do("call chatSessionCell(Clone) ChatSessionCell.OnCellClicked");
            Assert.Contains("blockUserToggle: toggle on", bob.WaitFor("participantNameText"));
            bob.Do("call chatPanel PrivateChatPanel.BlockUnblockUser");   // one tap unblocks
            bob.WaitFor("blockUserToggle: toggle off");
            WaitLog(server, "ws unblock user 2 ok 1");
            // Only one block was sent: the second toggle sent an unblock, not another block.
            Assert.Equal(1, Count(server.Log, "ws block user"));
            alice.Do("call Profile(Clone) Profile.ShowChatPanel");
            // Unblocked, the session goes back to waiting for Bob's answer instead of refusing
            // Alice as blocked.
            WaitLog(server, "get_chat_session_info user 1 ok waiting_opponent_response");
        }
    }

    // ---- helpers ----

    static GameProcess SignUp(ServerProcess server, string name)
    {
        var game = new GameProcess(server).SignUp(name);
        // Waiting for the login before returning makes the user numbers follow the order of SignUp
        // calls.
        WaitLog(server, "ws login guest (" + name + ") ok");
        return game;
    }

    /// Both quick-play the same game: seated at table 1.
    static void AtOneTable(ServerProcess server, GameProcess a, GameProcess b)
    {
        int n = 0;
        foreach (var game in new[] { a, b })
        {
            game.Do("call MenuScene MenuSceneController.QuickPlay");
            game.Do("call gameTypePopUp GameTypePopUp.SelectGameType 0");
            game.WaitFor("GameSceneController");
            // The pre-increment gives user 1 for the first game and user 2 for the second, so a
            // must be the first signed-up player and b the second.
            WaitLog(server, "quick_play user " + ++n + " spades_team ok table 1");
        }
    }

    /// From the community list, the player's profile popup.
    static void OpenProfile(GameProcess game, string upperName)
    {
        game.Do("call MenuScene MenuSceneController.ShowCommunity");
        string screen = game.WaitFor("nameText: \"" + upperName + "\"");
        game.Do("click " + AvatarAfter(screen, "nameText: \"" + upperName + "\""));
        game.WaitFor("name: \"" + upperName + "\"");
        game.Do("call Community(Clone) Community.SlideOut");      // its search text is an inputText too
        // Waiting until the list is gone keeps later "type inputText" commands away from its
        // search field.
        WaitWithout(game, "Community(Clone)");
    }

    /// The first private message, written from the other player's profile (Send message).
    static void StartConversation(ServerProcess server, GameProcess game, string upperName, string text)
    {
        OpenProfile(game, upperName);
        game.Do("call Profile(Clone) Profile.ShowChatPanel");
        WaitLog(server, "ok new_session");
        Send(game, text);
        // The user number is fixed at 1, so only the first signed-up player can start a
        // conversation with this helper.
        WaitLog(server, "send_chat_msg user 1 ok");
    }

    /// The menu's chat list, then its first conversation.
    static void OpenFirstConversation(GameProcess game, string upperName)
    {
        game.Do("call MenuScene MenuSceneController.ShowChat");
        game.WaitFor("chatSessionCell(Clone)");
        game.Do("call chatSessionCell(Clone) ChatSessionCell.OnCellClicked");
        // Waiting for the participant's name makes sure the conversation is open before the next
        // command.
        game.WaitFor("participantNameText: \"" + upperName + "\"");
    }

    static void Send(GameProcess game, string text)
    {
        game.Do("type inputText " + text);
        // Always the private panel; the table chat tests call ChatPanelGame directly.
        game.Do("call chatPanel PrivateChatPanel.SendMessage");
    }

    /// The object name of the first avatar shown after the line holding the marker (name#N, as the host counts).
    static string AvatarAfter(string screen, string marker)
    {
        var lines = screen.Split('\n');
        int from = Array.FindIndex(lines, l => l.Contains(marker));
        // With two lines starting "avatarLoader:" above the marker's line, the result is
        // "avatarLoader#3". A marker not on the screen gives -1, Take(-1) yields nothing, and the
        // result is "avatarLoader#1".
        return "avatarLoader#" + (lines.Take(from).Count(l => l.TrimStart().StartsWith("avatarLoader:")) + 1);
    }

    static void WaitWithout(GameProcess game, string text)
    {
        // Each poll waits 0.3 in the game and checks the screen it returns, within the limit of 20
        // given to ServerProcess.Wait.
        ServerProcess.Wait(() => !game.Do("wait 0.3").Contains(text), 20);
    }

    static void WaitLog(ServerProcess server, params string[] texts)
    {
        // On timeout the exception names only the texts still missing, followed by the whole log.
        try { ServerProcess.Wait(() => texts.All(t => server.Log.Contains(t)), 20); }
        catch (TimeoutException) { throw new TimeoutException("not in the server's log: " + string.Join(" | ", texts.Where(t => !server.Log.Contains(t))) + "\n" + server.Log); }
    }

    static int Index(string screen, string text)
    {
        int i = screen.IndexOf(text, StringComparison.Ordinal);
        // Asserting here keeps a missing text from being compared as -1 in the order checks.
        Assert.True(i >= 0, "not on the screen: " + text);
        return i;
    }

    static int Count(string log, string text)
    {
        int n = 0;
        // The search restarts one character after each hit, so overlapping hits count: "aa" in
        // "aaa" counts 2.
        for (int i = log.IndexOf(text, StringComparison.Ordinal); i >= 0; i = log.IndexOf(text, i + 1, StringComparison.Ordinal)) n++;
        return n;
    }
}
