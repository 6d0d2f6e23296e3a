/*
 * Gives a room selection popup the list of playing friends taken from FriendManager and reports
 * each load through ViewModelUpdated. GetFriends reads the list at once if the manager is ready,
 * or else waits for its ready notification, and also reloads on later data updates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BaseClasses;
using APIs;
using Managers;
using Newtonsoft.Json.Linq;
using UnityEngine.Events;

public class RoomFriendsViewModel : BaseScriptableObject
{
    public bool isLoaded;

    public UnityAction<RoomSelectionPopUp.RoomPopUpUpdateFor> ViewModelUpdated;
    public UnityAction ViewModelDataError;

    public List<MProfile> friends;

    private bool _isFriendsGetterCoroutineExecuting;


	public RoomFriendsViewModel()
	{
	}

	void Awake()
    {
    }

    public void OnDestroy()
    {
        base.OnDestroy();
	}
    
    public void GetFriends()
    {
        if (FriendManager.instance.isFriendsLoaded)
        {
            FriendsManagerReady(null);
        }
        else
        {
            SubscribeToNotificationWithSelector(SPConstants.NotificationType.FriendManagerReady, FriendsManagerReady);
        }
        // Registered in both branches, so each later friends data update reloads the list.
        SubscribeToNotificationWithSelector(SPConstants.NotificationType.FriendsDataUpdated, FriendsManagerReady);
    }

	/// <summary>
	/// The notification argument is never read, which lets GetFriends call this with null.
	/// </summary>
	public void FriendsManagerReady(Notification notification)
    {
        Debug.Log("GetFriends-6");
        isLoaded = true;
        friends = FriendManager.instance.GetPlayingFriends();
        Debug.Log("GetFriends COUNT : " + friends.Count);
        // Called with no null check, and GetFriends can reach it right away, so a listener must be
        // attached before GetFriends is called.
        ViewModelUpdated(RoomSelectionPopUp.RoomPopUpUpdateFor.FriendData);
    }
}
