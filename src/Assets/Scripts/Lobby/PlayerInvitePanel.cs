/*
 * Asks the server for players that can be invited, and rebuilds the list when the answer arrives
 * as a TableInviteListReceived notification. _players and _rows are filled together, so row i
 * always belongs to player i. Inviting marks the player as selected and disables its button before
 * the request goes out; InviteTableOk only reports success. Close slides the panel out and
 * destroys it.
 */
using System.Collections.Generic;
using APIs;
using BaseClasses;
using Managers;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

// Invites players to the table: asks the server for the friends and other players who can be invited, lists them
// (one row made from rowTemplate per player, showing the name), and a row's button (or Invite(row)) invites that player.
public class PlayerInvitePanel : BaseMonoBehaviour
{
    public Transform listContainer;
    public Text rowTemplate;

    private List<MPlayerInviteData> _players = new List<MPlayerInviteData> ();
    private List<Text> _rows = new List<Text> ();

    private new void Awake () {
        base.Awake ();
        // The template stays hidden; only its clones are shown.
        rowTemplate.gameObject.SetActive (false);
        SubscribeToNotificationWithSelector (SPConstants.NotificationType.TableInviteListReceived, TableInviteListReceived);
        SubscribeToNotificationWithSelector (SPConstants.NotificationType.InviteTableOk, InviteTableOk);
    }

    private new void Start () {
        base.Start ();
        SendToTopCenter ();
        SlideIn ();
        // The request carries the installed friends' ids, as an empty array when FriendManager has
        // no friend list yet.
        WSAPI.instance.GetTableInviteList (GetInstalledFriends ());
    }

    // the facebook ids of my friends who play the game
    private JArray GetInstalledFriends () {
        var installedFriends = new JArray ();
        var friends = FriendManager.instance.Friends;
        if (friends != null) {
            foreach (var friend in friends) {
                if (friend != null && !string.IsNullOrEmpty (friend.FBId)) {
                    installedFriends.Add (friend.FBId);
                }
            }
        }
        return installedFriends;
    }

    private void TableInviteListReceived (Notification n) {
        var inviteList = (TableInviteList) n.Data;
        // Replaces the list outright; ShowPlayers discards the earlier rows.
        _players = inviteList.Data;
        ShowPlayers ();
    }

    private void ShowPlayers () {
        // Old rows go first, so a second reply does not append a duplicate list.
        foreach (var row in _rows) {
            Destroy (row.gameObject);
        }
        _rows.Clear ();
        for (var i = 0; i < _players.Count; i++) {
            // A per-iteration copy, so each button invites its own row; capturing i would give
            // every button the final value _players.Count, which Invite rejects.
            var index = i;
            var row = Instantiate (rowTemplate, listContainer, false);
            row.text = _players[i].profile.Name.ToUpperTR ();
            row.gameObject.SetActive (true);
            var inviteButton = row.GetComponent<Button> ();
            if (inviteButton != null) {
                // Players already marked selected in the reply cannot be invited again.
                inviteButton.interactable = !_players[i].isSelected;
                inviteButton.onClick.AddListener (() => Invite (index));
            }
            _rows.Add (row);
        }
    }

    // invites the player of the given row (from 0)
    public void Invite (int row) {
        if (row < 0 || row >= _players.Count) {
            return;
        }
        var player = _players[row];
        // A second tap, or a call for an already invited player, sends nothing.
        if (player.isSelected) {
            return;
        }
        player.isSelected = true;
        var inviteButton = _rows[row].GetComponent<Button> ();
        if (inviteButton != null) {
            inviteButton.interactable = false;
        }
        // The server call takes an array of ids; here it always holds one.
        WSAPI.instance.InviteTable (new JArray (player.profile.Id));
    }

    private void InviteTableOk (Notification n) {
        InfoMessageManager.instance.DisplayPositiveMessage (LocalizationManager.instance.GetLocalizedValue ("kInvitationSent"), SPConstants.InfoMessageType.Invitation);
    }

    public void Close () {
        NotificationCenter.instance.PostNotification (this, SPConstants.NotificationType.RemoveBlackBackground);
        SlideOut (() => {
            // The object may be destroyed while sliding out.
            if (this == null || gameObject == null) {
                return;
            }
            Destroy (gameObject);
        });
    }
}
