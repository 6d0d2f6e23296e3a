/*
 * Each test runs whole launches end to end. It starts a ServerProcess and one or more GameProcess
 * instances, sends typed commands to the game with Do, and waits for screen text with WaitFor. It
 * then checks both the returned screen and the server's Log. Server behaviour is changed by typing
 * commands into it (fail, ban, unban, maintenance on) or, for a dropped socket, through its /drop
 * endpoint. SignUp makes a guest and returns its data folder, which a later GameProcess reuses so
 * the game starts as a returning player. The nested using blocks dispose each game before its
 * server.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

// The start: launch, register and log in reach the menu; the launch alerts; the session's
// reconnects. The server stand-in and the game run as processes, the game fed with the host's typed commands.
public class LaunchTests
{
    /// <summary>
    /// These controller names appear in the screen text while their scene is up; tests wait on them
    /// to know where the game is.
    /// </summary>
    const string Menu = "MenuSceneController";
    const string Register = "RegisterSceneController";

    [Fact]
    public void FirstStartReachesRegisterSceneAndGuestSignUpOpensTheMenu()
    {
        using (var server = new ServerProcess())
        using (var game = new GameProcess(server))
        {
            game.WaitFor(Register);
            game.Do("call RegisterScene RegisterSceneController.GuestLogin");
            game.WaitFor("guestInputPanel");
            // Nothing but spaces follows the panel name, so the nickname typed is blank, for the
            // refusal checked below.
            game.Do("type guestInputPanel  ");
            var screen = game.Do("call guestInputPanel GuestInputPanel.didTapToContinue");
            Assert.Contains(Register, screen);                 // an empty nickname is refused: nothing is sent
            Assert.DoesNotContain("pre_guest_register", server.Log);
            game.Do("type guestInputPanel Alice");
            game.Do("call guestInputPanel GuestInputPanel.didTapToContinue");
            game.WaitFor(Menu);
            // The log shows the server registered the nickname as user 1, then the socket login
            // that followed.
            Assert.Contains("guest_register Alice -> user 1", server.Log);
            Assert.Contains("ws login guest (Alice) ok", server.Log);
            // the push service's token, made from the device id, registered once the profile came
            string token = "fcm-" + File.ReadAllText(Path.Combine(game.DataDir, "device_id")).Trim();
            // The registration follows the profile's arrival, so the test waits for the line
            // instead of checking the log at once.
            ServerProcess.Wait(() => server.Log.Contains("ws register_gcm user 1 ok " + token), 10);
        }
    }

    [Fact] // and on its menu the back button closes the popups, then asks to quit; no keeps the game, yes ends it
    public void SecondStartLogsInByItselfAndOpensTheMenu()
    {
        using (var server = new ServerProcess())
        {
            // SignUp leaves a data folder whose player has reached the menu, so a game started on
            // it logs in without any input.
            string dir = SignUp(server, "Alice");
            server.Type("fail parameters");   // the start's parameters and version check fail once: it asks again and goes on
            server.Type("fail v");
            using (var game = new GameProcess(server, dir))
            {
                game.WaitFor(Menu);
                // The daily bonus popup comes first. Each back closes the topmost popup, and the
                // third back, with none left, raises the quit question.
                game.WaitFor("SevenDayPopup(Clone)");
                game.Do("back");
                game.WaitFor("CommunityRulesPopup(Clone)");
                game.Do("back");
                Assert.Contains("header: \"Quit game\"", game.Do("back"));
                game.Do("click noButton");
                // Half a second after no, the returned screen must still be the menu with the
                // dialog gone.
                var screen = game.Do("wait 0.5");
                Assert.Contains(Menu, screen);
                Assert.DoesNotContain("Quit game", screen);
                Assert.Contains("Quit game", game.Do("back"));
                game.Do("click yesButton");
                // Yes ends the game process itself.
                Assert.True(game.Exited);
            }
            // One login comes from SignUp and one from this start.
            Assert.Equal(2, Count(server.Log, "ws login guest (Alice) ok"));
            Assert.Contains("http GET parameters error server_error (500)", server.Log);
            Assert.Contains("http GET v error server_error (500)", server.Log);
            // check_device appears once over both starts, the same count the push registration
            // must keep.
            Assert.Equal(1, Count(server.Log, "check_device"));
            Assert.Equal(1, Count(server.Log, "ws register_gcm"));   // the push token: not again once initialized (isPMInitialized)
        }
    }

    [Fact]
    public void GuestLoginOnAKnownDeviceLogsItsPlayerIn()
    {
        using (var server = new ServerProcess())
        {
            string dir = SignUp(server, "Alice");
            File.Delete(Path.Combine(dir, "PlayerPrefs.json"));   // the saved player is gone, the device id stays
            // a device without an advertising id: the request answers false and never calls back
            using (var game = new GameProcess(server, dir, new Dictionary<string, string> { ["SPADES_AD_ID"] = "unsupported" }))
            {
                game.WaitFor(Register);
                game.Do("call RegisterScene RegisterSceneController.GuestLogin");
                game.WaitFor(Menu);
            }
            // The server recognised the device and logged in SignUp's player, user 1, instead of
            // registering a new one; the only guest_register POST is SignUp's.
            Assert.Contains("check_device existing_device user 1 (Alice)", server.Log);
            Assert.Equal(1, Count(server.Log, "POST guest_register"));
        }
    }

    [Fact]
    public void FacebookSignUpOpensTheMenu()
    {
        using (var server = new ServerProcess())
        using (var game = new GameProcess(server))
        {
            game.WaitFor(Register);
            game.Do("call RegisterScene RegisterSceneController.FacebookLogin");
            game.WaitFor(Menu);
            // The log lines show the Facebook id and name the game signed in with, and the socket
            // login made with them.
            Assert.Contains("fb_register fb-test-user", server.Log);
            Assert.Contains("ws login fb (Test User fb-test-user) ok", server.Log);
        }
    }

    [Fact]
    public void RequiredUpdateShowsItsAlertAndLeadsToTheStore()
    {
        // "--update" makes the server demand an update. The alert must appear in place of the
        // register scene, and yes must open the store page on the server's own port, which the
        // game prints as an OpenURL line.
        using (var server = new ServerProcess("--update"))
        using (var game = new GameProcess(server))
        {
            var screen = game.WaitFor("Update required");
            Assert.Contains("A new version of the game is available", screen);
            Assert.DoesNotContain(Register, screen);
            Assert.Contains("OpenURL: http://127.0.0.1:" + server.Port + "/store", game.Do("click yesButton"));
        }
    }

    [Fact]
    public void MaintenanceShowsItsAlertAndGoesNoFurther()
    {
        using (var server = new ServerProcess("--maintenance"))
        using (var game = new GameProcess(server))
        {
            var screen = game.WaitFor("The game is under maintenance. Please try again later.");
            Assert.Contains("\"Close\"", screen);
            // The start stops at the alert: the parameters request is never made.
            Assert.DoesNotContain("http GET parameters", server.Log);
        }
    }

    [Fact]
    public void BannedPlayerSeesTheBanAlertWithItsEndAndTheContactAddress()
    {
        using (var server = new ServerProcess())
        {
            string dir = SignUp(server, "Alice");
            // The ban is set between sign-up and this start, so the start's own login meets it.
            server.Type("ban Alice");
            using (var game = new GameProcess(server, dir))
            {
                var screen = game.WaitFor("Access denied");
                // The pattern accepts any two-digit day, word and four-digit year, so the check
                // does not depend on when the ban ends. It also requires the help sentence with
                // the contact address.
                Assert.Matches(new Regex(@"banned until \d\d \w+ \d{4}\. For help, write to support@gamestudio\.example"), screen);
            }
            Assert.Contains("ws login guest (Alice) error banned", server.Log);
        }
    }

    [Fact]
    public void GoingOfflineShowsTheConnectionBannerUntilOnlineAgain()
    {
        using (var server = new ServerProcess())
        {
            string dir = SignUp(server, "Alice");
            using (var game = new GameProcess(server, dir))
            {
                game.WaitFor(Menu);
                // offline and online switch the game's connectivity. The banner must appear while
                // offline and be gone by the end of wait 1.5, with the menu still showing.
                game.Do("offline");
                game.WaitFor("ConnectionAlertIndicator");
                game.Do("online");
                var screen = game.Do("wait 1.5");
                Assert.DoesNotContain("ConnectionAlertIndicator", screen);
                Assert.Contains(Menu, screen);
            }
        }
    }

    [Fact]
    public void BackgroundAndBackClosesTheSocketAndLogsInAgain()
    {
        using (var server = new ServerProcess())
        {
            string dir = SignUp(server, "Alice");
            using (var game = new GameProcess(server, dir))
            {
                game.WaitFor(Menu);
                // Pausing must close the socket: the second "ws closed" line follows the one from
                // SignUp's game ending. Resuming must log in again, giving the third login and
                // profile load after SignUp's and this start's.
                game.Do("pause");
                ServerProcess.Wait(() => Count(server.Log, "ws closed, user 1") == 2, 10);
                game.Do("resume");
                ServerProcess.Wait(() => Count(server.Log, "ws my_profile user 1 ok") == 3, 10);
                Assert.Equal(3, Count(server.Log, "ws login guest (Alice) ok"));
                Assert.Contains(Menu, game.Do("wait 0.5"));
            }
        }
    }

    [Fact]
    public void DroppedSocketReconnectsAndLogsInAgain()
    {
        using (var server = new ServerProcess())
        {
            string dir = SignUp(server, "Alice");
            using (var game = new GameProcess(server, dir))
            {
                game.WaitFor(Menu);
                // Drop makes the server cut the user's socket. The game must reconnect and log in
                // by itself, seen as a third profile load.
                Drop(server, "Alice");
                ServerProcess.Wait(() => Count(server.Log, "ws my_profile user 1 ok") == 3, 15);
                Assert.Contains(Menu, game.Do("wait 0.5"));
            }
            Assert.Equal(3, Count(server.Log, "ws login guest (Alice) ok"));
        }
    }

    [Fact] // a ban during a session (menu -> launch scene), refused at the reconnect: a dropped banned player gets the alert, and loses the saved player
    public void BanFoundOnReconnectShowsTheAlertAndForgetsThePlayer()
    {
        using (var server = new ServerProcess())
        {
            string dir = SignUp(server, "Alice");
            using (var game = new GameProcess(server, dir))
            {
                game.WaitFor(Menu);
                // The ban is set before the drop, so the reconnect's login is refused.
                server.Type("ban Alice");
                Drop(server, "Alice");
                var screen = game.WaitFor("Access denied");
                Assert.DoesNotContain(Menu, screen);
            }
            // After unbanning, a new start on the same folder reaches the register scene rather
            // than the menu, showing that the saved player was removed when the ban was met.
            server.Type("unban Alice");
            using (var game = new GameProcess(server, dir))
                game.WaitFor(Register);
        }
    }

    [Fact] // login refused with not_found (a server that does not know the saved player): back to the register scene
    public void UnknownSavedPlayerIsSentToTheRegisterScene()
    {
        string dir;
        // The folder is signed up against a first server that is then disposed. The second server
        // refuses the saved login with not_found.
        using (var first = new ServerProcess())
            dir = SignUp(first, "Alice");
        using (var server = new ServerProcess())
        using (var game = new GameProcess(server, dir))
        {
            game.WaitFor(Register);
            Assert.Contains("ws login guest error not_found", server.Log);
        }
    }

    [Fact] // maintenance found on coming back from the background: the launch scene and the maintenance alert
    public void MaintenanceFoundOnResumeShowsTheAlert()
    {
        using (var server = new ServerProcess())
        {
            string dir = SignUp(server, "Alice");
            using (var game = new GameProcess(server, dir))
            {
                game.WaitFor(Menu);
                game.Do("pause");
                // Maintenance is switched on while paused, so the login on resume meets it and the
                // game goes back to the launch scene.
                server.Type("maintenance on");
                game.Do("resume");
                var screen = game.WaitFor("Maintenance");
                Assert.Contains("LaunchSceneController", screen);
                Assert.DoesNotContain(Menu, screen);
            }
        }
    }

    /// A guest signs up with that nickname on a new device and reaches the menu; returns the device's data folder.
    static string SignUp(ServerProcess server, string name)
    {
        // The using disposes this game when the method returns, so it is gone before the caller
        // starts another game on the folder.
        using (var game = new GameProcess(server))
        {
            game.WaitFor(Register);
            game.Do("call RegisterScene RegisterSceneController.GuestLogin");
            game.WaitFor("guestInputPanel");
            game.Do("type guestInputPanel " + name);
            game.Do("call guestInputPanel GuestInputPanel.didTapToContinue");
            game.WaitFor(Menu);
            return game.DataDir;
        }
    }

    static void Drop(ServerProcess server, string name)
    {
        // Asks the server's /drop endpoint to cut the named user's socket; DownloadString waits
        // for the reply.
        using (var web = new WebClient())
            web.DownloadString("http://127.0.0.1:" + server.Port + "/drop?user=" + name);
    }

    static int Count(string text, string part)
    {
        // Escape makes the part match as literal text, so parentheses and dots in log lines count
        // as themselves. Matches do not overlap.
        return Regex.Matches(text, Regex.Escape(part)).Count;
    }
}
