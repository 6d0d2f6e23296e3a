// Profiles and their social side through the program: the server stand-in and the games as processes, a player's
// profile opened by tapping their avatar in the community list, the own profile's edit panel (AvatarPanel).
using System;
using System.IO;
using System.Linq;
using Xunit;

public class ProfileTests
{
    /// Opens the community list, then the profile of the player shown there by tapping their avatar.
    static string OpenProfile(GameProcess game, string name)
    {
        // The screen dump marks an open profile by its name line indented by four spaces.
        string screen = game.Do("show");
        // A profile left open by an earlier step is hidden first, so the wait at the end only
        // matches the profile opened here.
        if (screen.Contains("    name: \""))
            game.Do("call Profile(Clone) Profile.Hide");
        // This polls at most 20 times at 0.3 seconds, about six seconds in all, and stops early
        // once the name line is gone.
        for (int i = 0; i < 20 && screen.Contains("    name: \""); i++)
            screen = game.Do("wait 0.3");
        // The community list is opened only when it is not already on screen, and the wait below
        // holds until the player's upper-cased name is listed.
        if (!screen.Contains("Community(Clone)"))
            game.Do("call MenuScene MenuSceneController.ShowCommunity");
        screen = game.WaitFor("nameText: \"" + name.ToUpper() + "\"");
        // n counts avatar loaders from top to bottom, and last holds the latest name text, so the
        // loop stops at the first loader after the player's name; with ALICE, loader, BOB, loader,
        // a search for Bob ends with n at 2.
        int n = 0;
        string last = null;
        foreach (string line in screen.Split('\n').Select(l => l.Trim()))
        {
            if (line.StartsWith("nameText: ")) last = line.Substring(10).Trim('"');
            if (line.StartsWith("avatarLoader: AvatarLoader") && ++n > 0 && last == name.ToUpper()) break; // the n-th avatar is theirs
        }
        game.Do("click avatarLoader#" + n);
        // The screen is returned once the opened profile shows the player's name, so callers can
        // check its fields.
        return game.WaitFor("    name: \"" + name.ToUpper() + "\"");
    }

    /// <summary>
    /// The edit panel is reached through the player's own profile, so myName must be the name that
    /// player signed up with.
    /// </summary>
    static string OpenAvatarPanel(GameProcess game, string myName)
    {
        OpenProfile(game, myName);
        game.Do("call Profile(Clone) Profile.EditProfile");
        return game.WaitFor("AvatarPanel(Clone)");
    }

    [Fact]
    public void TappingAnAvatarShowsThatPlayersProfileAndTheFullSizeAvatar()
    {
        using (var server = new ServerProcess())
        using (var alice = new GameProcess(server))
        using (var bob = new GameProcess(server))
        {
            alice.SignUp("Alice");
            bob.SignUp("Bob");
            string profile = OpenProfile(alice, "Bob");
            // A new player's profile shows 10,000 coins with a thousands separator, level 1, and
            // the add button, since the two are not friends.
            Assert.Contains("coin: \"10,000\"", profile);
            Assert.Contains("levelText: \"1\"", profile);
            Assert.Contains("AddFriendText: \"Add friend\"", profile);
            // Players are numbered in sign-up order, so Alice is user 1 and Bob is user 2 in the
            // server log.
            Assert.Contains("http GET players/2 user 2 (Bob) for user 1", server.Log);
            // Tapping the avatar inside the profile loads the full-size image as a separate
            // request.
            alice.Do("call avatar AvatarLoader.ShowFullImage");
            alice.WaitFor("FullImage: image 2");
            Assert.Contains("http GET avatar/4/2.png", server.Log); // the full size
        }
    }

    [Fact]
    public void FriendsAddEachOtherFromTheProfileAndRemovingDropsTheFriendFromTheList()
    {
        using (var server = new ServerProcess())
        using (var alice = new GameProcess(server))
        using (var bob = new GameProcess(server))
        {
            alice.SignUp("Alice");
            bob.SignUp("Bob");
            OpenProfile(alice, "Bob");
            // The same call sends a request, accepts one, or removes a friend, depending on the
            // current state, which the button text reflects.
            alice.Do("call Profile(Clone) Profile.AddRemoveFriend");
            bob.WaitFor("ALICE SENT YOU A FRIEND REQUEST.", 40);
            OpenProfile(bob, "Alice");
            bob.Do("call Profile(Clone) Profile.AddRemoveFriend");
            // The server log shows Bob's acceptance adding Alice as well, so both are friends.
            ServerProcess.Wait(() => server.Log.Contains("add_friend user 2 ok added_friend user 1"), 20);
            // The profile is hidden before the friends centre opens, and the centre is closed
            // again before the next profile is opened.
            bob.Do("call Profile(Clone) Profile.Hide");
            bob.Do("call MenuScene MenuSceneController.ShowFriendsCenter");
            bob.WaitFor("friendItemPrefab(Clone): \"ALICE\"");
            bob.Do("call Friends(Clone) Friends.Close");
            Assert.Contains("AddFriendText: \"Remove friend\"", OpenProfile(bob, "Alice"));
            bob.Do("call Profile(Clone) Profile.AddRemoveFriend");
            ServerProcess.Wait(() => server.Log.Contains("remove_friend user 2 ok"), 20);
            bob.Do("call Profile(Clone) Profile.Hide");
            bob.Do("call MenuScene MenuSceneController.ShowFriendsCenter");
            // After the removal, the friends centre lists no item for Alice, and Alice's view of
            // Bob's profile goes back to the add text.
            Assert.DoesNotContain("friendItemPrefab(Clone): \"ALICE\"", bob.WaitFor("Friends(Clone)"));
            Assert.Contains("AddFriendText: \"Add friend\"", OpenProfile(alice, "Bob"));
        }
    }

    [Fact]
    public void GoToTableFromAPlayingPlayersProfileOpensTheirTable()
    {
        using (var server = new ServerProcess())
        using (var alice = new GameProcess(server))
        using (var bob = new GameProcess(server))
        {
            alice.SignUp("Alice");
            bob.SignUp("Bob");
            // Bob starts a game through quick play with game type 0, and the test waits until his
            // game scene is loaded, so his profile can lead to his table.
            bob.Do("call MenuScene MenuSceneController.QuickPlay");
            bob.Do("call gameTypePopUp GameTypePopUp.SelectGameType 0");
            bob.WaitFor("GameSceneController");
            OpenProfile(alice, "Bob");
            alice.Do("call Profile(Clone) Profile.GoToTable");
            alice.WaitFor("GameSceneController");
            // The server logs the go-to-table request made for Alice, user 1.
            Assert.Contains("ws go_to_table user 1 room", server.Log);
        }
    }

    [Fact]
    public void ReportingAPlayerIsAcknowledged()
    {
        using (var server = new ServerProcess())
        using (var alice = new GameProcess(server))
        {
            alice.SignUp("Alice");
            // Bob exists only on the server, with no game running, and his profile can still be
            // opened from Alice's community list.
            server.Register("Bob");
            OpenProfile(alice, "Bob");
            alice.Do("call Profile(Clone) Profile.ShowReportPopup");
            alice.Do("call Profile(Clone) Profile.ReportUser");
            alice.WaitFor("MessageText: \"REPORT RECEIVED\"", 40);
            // The server logs the report from user 1 about user 2, with type 1, as accepted.
            Assert.Contains("ws report user 1 user 2 type 1 ok", server.Log);
        }
    }

    [Fact]
    public void PresetAvatarIsSavedAndOthersSeeIt()
    {
        using (var server = new ServerProcess())
        using (var alice = new GameProcess(server))
        using (var bob = new GameProcess(server))
        {
            alice.SignUp("Alice");
            bob.SignUp("Bob");
            OpenAvatarPanel(alice, "Alice");
            // The test waits until the preset images are listed before it picks one.
            alice.WaitFor("itemImage: image avatar_2");
            alice.Do("call avatarItemPrefab(Clone)#4 AvatarItem.OnClick"); // two blank items lead the list
            alice.Do("call AvatarPanel(Clone) AvatarPanel.SaveAvatar");
            alice.WaitFor("MessageText: \"PROFILE UPDATED\"", 40);
            // The choice is stored by the server, shown on Alice's own screen, and then seen by
            // Bob on her profile.
            Assert.Contains("ws set_avatar user 1 ok avatar_2", server.Log);
            alice.WaitFor("avatarImage: image avatar_2");
            OpenProfile(bob, "Alice");
            bob.WaitFor("avatarImage: image avatar_2");
        }
    }

    [Fact]
    public void UploadedPhotoBecomesTheAvatarOthersSee()
    {
        using (var server = new ServerProcess())
        using (var alice = new GameProcess(server))
        using (var bob = new GameProcess(server))
        {
            alice.SignUp("Alice");
            bob.SignUp("Bob");
            OpenAvatarPanel(bob, "Bob");
            // The server's next update_avatar request is made to fail, so the first save ends with
            // the change error.
            server.Type("fail update_avatar");                              // a failed upload may be tried again at once
            bob.Do("call AvatarPanel(Clone) AvatarPanel.ChoosePictureFromGallery");
            // The picked image replaces the preview before the save.
            bob.WaitFor("AvatarImage: image picked-image");
            bob.Do("call AvatarPanel(Clone) AvatarPanel.SaveAvatar");
            bob.WaitFor("AVATAR CHANGE ERROR", 40);
            bob.Do("call AvatarPanel(Clone) AvatarPanel.ChoosePictureFromGallery");
            // After the failure, no cooldown message appears, so the second pick and save go
            // through.
            Assert.DoesNotContain("You can change your avatar again", bob.Do("wait 1"));
            bob.Do("call AvatarPanel(Clone) AvatarPanel.SaveAvatar");
            bob.WaitFor("MessageText: \"PROFILE UPDATED\"", 40);
            Assert.DoesNotContain("AVATAR CANNOT BE CHANGED NOW", bob.Output);
            Assert.Contains("http POST update_avatar user 2", server.Log);
            // The uploaded photo is kept in the player's data directory under the user id, 2.
            Assert.True(File.Exists(Path.Combine(bob.DataDir, "2.jpg")));
            OpenProfile(alice, "Bob");
            // Alice then sees Bob's new photo on his profile.
            alice.WaitFor("avatarImage: image 2-1");
            bob.Do("call AvatarPanel(Clone) AvatarPanel.OnChangeNickNameButtonClick"); // a later save of the name alone
            bob.Do("type NickInputPrefab Bobby");
            bob.Do("call NickInputPrefab GuestInputPanel.didTapToContinue");
            bob.Do("call AvatarPanel(Clone) AvatarPanel.SaveAvatar");
            bob.WaitFor("nicknameText: \"BOBBY\"");
            // The log holds a single upload line for user 2, so the save of the nickname alone
            // sent no photo.
            Assert.Equal(1, server.Log.Split('\n').Count(l => l.Contains("POST update_avatar user 2")));
        }
    }

    [Fact]
    public void NewNicknameIsShownHereAndToOthers()
    {
        using (var server = new ServerProcess())
        using (var alice = new GameProcess(server))
        using (var bob = new GameProcess(server))
        {
            alice.SignUp("Alice");
            bob.SignUp("Bob");
            OpenAvatarPanel(alice, "Alice");
            // The new name is entered in the nickname input and confirmed, and it is sent with the
            // next SaveAvatar.
            alice.Do("call AvatarPanel(Clone) AvatarPanel.OnChangeNickNameButtonClick");
            alice.Do("type NickInputPrefab Alicia");
            alice.Do("call NickInputPrefab GuestInputPanel.didTapToContinue");
            alice.Do("call AvatarPanel(Clone) AvatarPanel.ChoosePictureFromGallery"); // a photo saved with it
            alice.WaitFor("AvatarImage: image picked-image");
            alice.Do("call AvatarPanel(Clone) AvatarPanel.SaveAvatar");
            string screen = alice.WaitFor("nicknameText: \"ALICIA\"");
            // The panel's nickname and the profile heading both show the new name in upper case,
            // and the server accepted it as ALICIA.
            Assert.Contains("    name: \"ALICIA\"", screen);
            Assert.Contains("ws set_nickname user 1 ALICIA ok", server.Log);
            // The photo goes out as its own HTTP request, which may arrive after the nickname, so
            // the test waits for it.
            ServerProcess.Wait(() => server.Log.Contains("http POST update_avatar user 1"), 20);
            alice.Do("wait 1");
            alice.Do("call PrivacyRow ToggleOnOff.onClick");                   // a later save sends only what changed since
            alice.Do("call AvatarPanel(Clone) AvatarPanel.SaveAvatar");
            ServerProcess.Wait(() => server.Log.Contains("ws set_private_status user 1 ok private"), 20);
            // The nickname was sent only once, so the second save carried only the privacy change.
            Assert.Equal(1, server.Log.Split('\n').Count(l => l.Contains("ws set_nickname user 1")));
            // Bob finding her under the new name shows that others see it.
            OpenProfile(bob, "Alicia");
        }
    }

    [Fact]
    public void PrivacySwitchIsSavedAndComesBackAfterARestart()
    {
        using (var server = new ServerProcess())
        {
            string dataDir;
            using (var alice = new GameProcess(server))
            {
                alice.SignUp("Alice");
                OpenAvatarPanel(alice, "Alice");
                alice.Do("call PrivacyRow ToggleOnOff.onClick");
                alice.Do("call AvatarPanel(Clone) AvatarPanel.SaveAvatar");
                ServerProcess.Wait(() => server.Log.Contains("ws set_private_status user 1 ok private"), 20);
                // The data directory is kept so that the second process starts as the same
                // signed-in player.
                dataDir = alice.DataDir;
            }
            using (var alice = new GameProcess(server, dataDir))
            {
                // The restarted game reaches the menu without signing up again.
                alice.WaitFor("MenuSceneController");
                OpenAvatarPanel(alice, "Alice");
                alice.Do("call PrivacyRow ToggleOnOff.onClick"); // on from the server's settings: a tap turns it off
                alice.Do("call AvatarPanel(Clone) AvatarPanel.SaveAvatar");
                // The server now logs public, so the switch had come back on from the server's
                // settings.
                ServerProcess.Wait(() => server.Log.Contains("ws set_private_status user 1 ok public"), 20);
            }
        }
    }

    [Fact]
    public void NicknameTooLongIsRefusedHereAndASecondChangeWithinThePeriodByTheServer()
    {
        using (var server = new ServerProcess())
        using (var alice = new GameProcess(server))
        {
            alice.SignUp("Alice");
            OpenAvatarPanel(alice, "Alice");
            alice.Do("call AvatarPanel(Clone) AvatarPanel.OnChangeNickNameButtonClick");
            // This name has 22 characters, over the limit of 15, and the game refuses it.
            alice.Do("type NickInputPrefab Alice-with-a-long-name");
            alice.Do("call NickInputPrefab GuestInputPanel.didTapToContinue");
            alice.WaitFor("A NICKNAME CAN HAVE AT MOST 15 CHARACTERS.", 40);
            alice.Do("type NickInputPrefab Alicia");
            alice.Do("call NickInputPrefab GuestInputPanel.didTapToContinue");
            alice.Do("call AvatarPanel(Clone) AvatarPanel.SaveAvatar");
            alice.WaitFor("MessageText: \"PROFILE UPDATED\"", 40); // (after the first message: a refusal of its kind waits for none)
            Assert.Contains("ws set_nickname user 1 ALICIA ok", server.Log);
            // The refused name never reaches the server; only ALICIA is sent.
            Assert.DoesNotContain("LONG-NAME", server.Log);

            alice.Do("call AvatarPanel(Clone) AvatarPanel.OnChangeNickNameButtonClick");
            // A second change right after the first shows the remaining wait, yet the name can
            // still be typed and saved.
            alice.WaitFor("You can change your nickname again in 23 hours.");
            alice.Do("type NickInputPrefab Ally");
            alice.Do("call NickInputPrefab GuestInputPanel.didTapToContinue");
            alice.Do("call AvatarPanel(Clone) AvatarPanel.SaveAvatar");
            string screen = alice.WaitFor("NICK CANNOT BE CHANGED NOW", 40);
            // The server refuses the name with nickname_period, and the screen keeps ALICIA.
            Assert.Contains("nicknameText: \"ALICIA\"", screen);
            Assert.Contains("ws set_nickname user 1 ALLY error nickname_period", server.Log);
        }
    }

    [Fact]
    public void PhotoUploadWithinThePeriodIsRefusedByTheGameAndByTheServerForAnotherDevice()
    {
        using (var server = new ServerProcess())
        using (var first = new GameProcess(server))
        {
            first.SignUp("Bob");
            // Copying the first game's data files into a new directory lets the second process
            // start as the same player on another device.
            string copy = GameProcess.NewDataDir();
            foreach (string file in Directory.GetFiles(first.DataDir))
                File.Copy(file, Path.Combine(copy, Path.GetFileName(file)));
            using (var second = new GameProcess(server, copy)) // the same player on another device
            {
                second.WaitFor("MenuSceneController");
                // Both edit panels are opened before either upload is made.
                OpenAvatarPanel(first, "Bob");
                OpenAvatarPanel(second, "Bob");
                second.Do("call AvatarPanel(Clone) AvatarPanel.ChoosePictureFromGallery");
                second.WaitFor("AvatarImage: image picked-image");
                second.Do("call AvatarPanel(Clone) AvatarPanel.SaveAvatar");
                second.WaitFor("MessageText: \"PROFILE UPDATED\"", 40);
                second.Do("call AvatarPanel(Clone) AvatarPanel.ChoosePictureFromGallery");
                // The device that uploaded now refuses another pick and shows the remaining wait.
                second.WaitFor("You can change your avatar again in 23 hours.");

                first.Do("call AvatarPanel(Clone) AvatarPanel.ChoosePictureFromGallery"); // it has not heard of that upload
                first.WaitFor("AvatarImage: image picked-image");
                first.Do("call AvatarPanel(Clone) AvatarPanel.SaveAvatar");
                first.WaitFor("AVATAR CANNOT BE CHANGED NOW", 40);
                // The server checks the period itself and refuses the other device's upload; Bob
                // is user 1 here, as the only player signed up.
                Assert.Contains("http POST update_avatar user 1 error upload_period", server.Log);
            }
        }
    }

    [Fact]
    public void ReportingTwiceOrPastTheDailyLimitIsRefused()
    {
        using (var server = new ServerProcess())
        using (var alice = new GameProcess(server))
        {
            alice.SignUp("Alice");
            // Registered after Alice, these players are users 2 to 5.
            foreach (string name in new[] { "Bob", "Cem", "Deniz", "Ece" })
                server.Register(name);
            // This counts every report line from Alice, accepted or refused; each turn of the loop
            // waits until the count grows, so the reports are handled one at a time.
            Func<int> reports = () => server.Log.Split('\n').Count(l => l.Contains("ws report user 1"));
            // The second report of Bob is refused as already reported; Bob, Cem and Deniz are
            // accepted, so Ece, the fourth distinct player, is refused by the limit.
            foreach (string name in new[] { "Bob", "Bob", "Cem", "Deniz", "Ece" })
            {
                int sent = reports();
                OpenProfile(alice, name);
                alice.Do("call Profile(Clone) Profile.ShowReportPopup");
                alice.Do("call Profile(Clone) Profile.ReportUser");
                ServerProcess.Wait(() => reports() > sent, 20);
            }
            Assert.Contains("ws report user 1 user 2 type 1 error already_reported", server.Log);
            Assert.Contains("ws report user 1 user 5 type 1 error report_limit_exceeded", server.Log);
            // The refusals show the report error message.
            alice.WaitFor("MessageText: \"REPORT ERROR\"", 40);
        }
    }
}
