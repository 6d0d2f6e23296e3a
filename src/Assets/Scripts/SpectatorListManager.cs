/*
 * Keeps the list of table users who are neither the local player nor seated. WakeUp builds the
 * starting list from the table and subscribes to join, leave, sit and stand notifications, and
 * each handler then edits the list in place. Join, leave and sit always pass the list to
 * SpectatorListUpdatedHandler afterward, while stand does so only when it adds someone.
 */
using System.Collections.Generic;
using BaseClasses;
using Managers;
using UnityEngine;
using UnityEngine.Events;

public class SpectatorListManager : BaseScriptableObject
{
    public List<MProfile> spectators;
    public UnityAction<List<MProfile>> SpectatorListUpdatedHandler;

    /// <summary>
    /// Returns a new list holding the same profile objects. Adding to or removing from the result
    /// leaves spectators unchanged, but edits to a profile are shared.
    /// </summary>
    public List<MProfile> GetSpectators()
    {
        // Clone  the list
        List<MProfile> clonedSpectatorList = new List<MProfile>();

        foreach (MProfile profile in spectators)
        {
            clonedSpectatorList.Add(profile);
        }

        return clonedSpectatorList;
    }

    void OnDestroy()
    {
        base.OnDestroy();

        SpectatorListUpdatedHandler = null;
    }

    public void WakeUp(MTable table)
    {
        spectators = table.GetUsers();

        for (int i = 0; i < spectators.Count; i++)
        {
            MProfile profile = spectators[i];
            if (profile.Id == ProfileViewModel.instance.myProfile.Id || table.TableSeats.HasSeat(profile.Id))
            {
                spectators.Remove(profile);
                // After a removal the later items shift down one place. Setting i to -1 makes the
                // loop's i++ restart the scan at index 0, so the item that moved into slot i is
                // not skipped.
                i = -1;
            }  
        }

        SubscribeToNotificationWithSelector(SPConstants.NotificationType.PlayerJoined, PlayerJoined);
        SubscribeToNotificationWithSelector(SPConstants.NotificationType.PlayerLeft, PlayerLeft);
        SubscribeToNotificationWithSelector(SPConstants.NotificationType.PlayerSit, PlayerSit);
        SubscribeToNotificationWithSelector(SPConstants.NotificationType.PlayerStand, PlayerStand);
    }

    private void PlayerJoined(Notification n)
    {
        MProfile profile = (MProfile)n.Data;

        spectators.Add(profile);

        SpectatorListUpdatedHandler(this.spectators);
    }

    private void PlayerLeft(Notification n)
    {
        string profileId = (string)n.Data;

        foreach (MProfile profile in spectators)
        {
            if (profile.Id == profileId)
            {
                spectators.Remove(profile);
                break;
            }
        }

        SpectatorListUpdatedHandler(this.spectators);
    }

    private void PlayerSit(Notification n)
    {
        MPlayer player = (MPlayer)n.Data;

        foreach (MProfile profile in spectators)
        {
            if(profile.Id == player.profile.Id)
            {
                spectators.Remove(profile);
                break;
            }
        }

        SpectatorListUpdatedHandler(this.spectators);
    }

    private void PlayerStand(Notification n)
    {
        MPlayer player = (MPlayer)n.Data;

        bool exists = false;

        foreach (MProfile profile in spectators)
        {
            if (profile.Id == player.profile.Id)
            {
                exists = true;
            }
        }

        // Bots never become spectators, and a profile already listed is not added twice.
        if (!exists && !player.isBot)
        {
            spectators.Add(player.profile);

            SpectatorListUpdatedHandler(this.spectators);
        }
    }
}
