/*
 * Keeps the player's friend list in memory, ordered and up to date, driven by notifications.
 * WakeUp chooses the source of the list. For a Facebook login it reads the player's Facebook
 * friend ids through the Graph API into fbFriendsIdList and sends them to GetFriendsData; any
 * other login sends an empty id array. The FriendsDataReceived reply reaches setFriendsData, which
 * fills Friends, starts listening for friend logins and asks for invited friends. The request,
 * accept, reject, removal and login handlers then patch Friends, and most of them call
 * SortFriendList, which reorders the list, marks Facebook friends and posts FriendsDataUpdated.
 * StartPolling rebinds FriendsDataReceived to HandlePolling, which refreshes the list and
 * schedules another request 20 seconds later.
 */
using Managers;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Collections.Generic;

public class FriendManager : BaseClasses.Singleton<FriendManager>
{
    /// <summary>
    /// Set to true in setFriendsData once the first full list arrives; nothing here sets it back to
    /// false.
    /// </summary>
    public bool isFriendsLoaded;
    /// <summary>
    /// Replaced by setFriendsData and HandlePolling and edited in place by the handlers;
    /// SortFriendList swaps in a new list, so a reference a caller kept earlier no longer tracks
    /// later changes.
    /// </summary>
    public List<MProfile> Friends;
    MFacebookInvitableFriendsData FBInvitableList;
    MFacebookInvitableFriend[] FBInvitableFriends;
    /// <summary>
    /// Facebook ids of the player's friends; null until handleFriends succeeds, then used by
    /// SortFriendList to set IsFacebookFriend and resent by PollingCall.
    /// </summary>
    JArray fbFriendsIdList;

    /// <summary>
    /// Filled from the InvitedFriendsReceived notification and null until then.
    /// </summary>
    public List<string> invitedFriends;

    private FriendManager()
    {
    }

    /// <summary>
    /// Subscribes to the change notifications here; FriendsDataReceived is bound later, in WakeUp
    /// or StartPolling.
    /// </summary>
    private void Awake()
    {
        base.Awake();

        SubscribeToNotificationWithSelector(SPConstants.NotificationType.FriendRequestsReceived, this.handleFriendRequests);
        SubscribeToNotificationWithSelector(SPConstants.NotificationType.FriendRequestReceived, this.handleFriendRequest);
        SubscribeToNotificationWithSelector(SPConstants.NotificationType.FriendRequestSent, this.friendRequestSent);
        SubscribeToNotificationWithSelector(SPConstants.NotificationType.FriendRequestAccepted, this.handleAccept);
        SubscribeToNotificationWithSelector(SPConstants.NotificationType.FriendRequestRejected, this.handleReject);
        SubscribeToNotificationWithSelector(SPConstants.NotificationType.FriendRemoved, this.friendRemoved);

        SubscribeToNotificationWithSelector(SPConstants.NotificationType.InvitedFriendsReceived, this.handleInvitedFriends);
    }

    public void WakeUp()
    {
        // Clearing first makes FriendsDataReceived go to setFriendsData, replacing HandlePolling
        // if StartPolling bound it earlier.
        UnSubscribe(SPConstants.NotificationType.FriendsDataReceived);
        SubscribeToNotificationWithSelector(SPConstants.NotificationType.FriendsDataReceived, this.setFriendsData);


        // Facebook logins gather Facebook friend ids first, and the server request is sent from
        // handleFriends.
        if (CoreManagers.UserManager.instance.Credentials.LoginType == SPConstants.LoginType.Facebook)
        {
            if (!Facebook.Unity.FB.IsInitialized)
            {
                // Initialize the Facebook SDK
                Facebook.Unity.FB.Init(FBInitilized);
            }
            else
            {
                FBInitilized();
            }

        }
        else
        {
            APIs.WSAPI.instance.GetFriendsData(new JArray());
        }
    }

    /// <summary>
    /// RemoveAll drops every entry with that Id, duplicates included; the list is not resorted.
    /// </summary>
    void friendRemoved(Managers.Notification obj)
    {
        var friend = (MProfile)obj.Data;
        this.Friends.RemoveAll(f => f.Id == friend.Id);
    }

    /// <summary>
    /// The accepted entry stays in the list, but it stops being a pending request, so the sort
    /// moves it out of the top group.
    /// </summary>
    void handleAccept(Managers.Notification notification)
    {
        var acceptedFriend = (MProfile)notification.Data;

        MProfile userFriend = this.Friends.Find(friend => friend.Id.Equals(acceptedFriend.Id));
        userFriend.IsFriendRequest = false;

        SortFriendList();
    }

    void handleReject(Managers.Notification notification)
    {
        var rejectFriend = (MProfile)notification.Data;
        MProfile userFriend = this.Friends.Find(friend => friend.Id.Equals(rejectFriend.Id));
        this.Friends.Remove(userFriend);

        SortFriendList();
    }

    /// <summary>
    /// The returned profile is stored only for these two statuses; the earlier entry is removed
    /// first so the profile is replaced rather than listed twice.
    /// </summary>
    void friendRequestSent(Managers.Notification obj)
    {
        var req = (MFriendRequest)obj.Data;
        if (req.Status == "already_friend" || req.Status == "added_friend")
        {
            Friends.RemoveAll(f => f.Id == req.Friend.Id);
            Friends.Add(req.Friend);
        }
    }

    /* PUBLIC INSTANCE METHODS */
    public bool IsFriend(string userId)
    {
        // Null entries are skipped; true when any remaining profile has the given Id.
        return Friends.Where(p => p != null && p.Id == userId).ToList().Count > 0 ? true : false;
    }

    /* PRIVATE INSTANCE METHODS */
    void FBInitilized()
    {
        // Asks for up to 500 friend ids; the reply goes to handleFriends.
        Facebook.Unity.FB.API("me/friends?fields=id&limit=500", Facebook.Unity.HttpMethod.GET, this.handleFriends);
    }

    /// <summary>
    /// OrderBy on a bool puts false before true, so the negated keys place pending requests first,
    /// then friends playing a game, then online friends, then the rest. The sort is stable, so ties
    /// keep their earlier order. For example, an offline request A, a playing friend B and an
    /// online friend C sort as A, B, C. Each profile's IsFacebookFriend is then recomputed, and
    /// listeners are told through FriendsDataUpdated.
    /// </summary>
    void SortFriendList()
    {
        var fullFriendList = new List<MProfile>(Friends);
        fullFriendList = fullFriendList.OrderBy(p => !p.IsFriendRequest).ThenBy(p => !(p.GameState != null && p.GameState.IsPlaying)).ThenBy(p => !p.isOnline).ToList();
        System.Array.ForEach(fullFriendList.ToArray(), (x) =>
        {
            // The flag is false when the profile has no FBId or when no Facebook ids have been
            // loaded.
            x.IsFacebookFriend = x.FBId != null && fbFriendsIdList != null ? fbFriendsIdList.Values<string>().Contains(x.FBId) : false;
        });
        Friends = fullFriendList.ToList();
        PostFriendsNeedAttentionNotification(null);
    }

    void handleFriends(Facebook.Unity.IResult result)
    {
        // When the Graph call reports an error, no friends data request is sent from here.
        if (result.Error == null)
        {
            JObject response = JObject.Parse(result.RawResult.ToString());

            JArray data = response.Value<JArray>("data");

            // A new array on each reply, so ids from an earlier reply are dropped.
            fbFriendsIdList = new JArray();

            for (int i = 0; i < data.Count; i++)
            {
                // Each entry is parsed again and only its "id" field is kept.
                JObject userObject = JObject.Parse(data[i].ToString());
                fbFriendsIdList.Add(userObject["id"]);
            }

            APIs.WSAPI.instance.GetFriendsData(fbFriendsIdList);


        }
    }

    /// <summary>
    /// Adds pending friend requests to the current list. It then drops its own
    /// FriendRequestsReceived subscription and the FriendsDataReceived one, so this handler runs
    /// only once, and later friends data is ignored until WakeUp or StartPolling binds it again.
    /// </summary>
    void handleFriendRequests(Managers.Notification notification)
    {
        MFriendRequests data = (MFriendRequests)notification.Data;

        if (data.Data.Length > 0)
        {
            Friends.AddRange(data.Data);
        }

        // The unsubscribes are queued through UnityThreadHelper's dispatcher instead of running
        // inline.
        UnityThreadHelper.Dispatcher.Dispatch(() =>
        {
            UnSubscribe(SPConstants.NotificationType.FriendRequestsReceived);
            UnSubscribe(SPConstants.NotificationType.FriendsDataReceived);
        });

        SortFriendList();
    }

    /// <summary>
    /// Replaces the list without sorting it; the order is set by the next handler that calls
    /// SortFriendList, such as handleInvitedFriends.
    /// </summary>
    void setFriendsData(Managers.Notification notification)
    {
        var data = (MFriendsData)notification.Data;
        Friends = new List<MProfile>(data.Friends);
        // Friend logins are handled only from here on, because handleFriendLoggedIn looks the user
        // up in Friends.
        SubscribeToNotificationWithSelector(SPConstants.NotificationType.FriendLoggedIn, handleFriendLoggedIn);

        isFriendsLoaded = true;
        APIs.WSAPI.instance.GetInvitedFriends();
    }

    /// <summary>
    /// When the data is null, a generic message is shown instead of the named one, and the list is
    /// still resorted and FriendManagerReady is still posted.
    /// </summary>
    void handleFriendRequest(Managers.Notification not)
    {
        var f = (MProfile)not.Data;
        if (f != null)
        {
            this.Friends.Add(f);
            InfoMessageManager.instance.DisplayInfoMessage(string.Format(LocalizationManager.instance.GetLocalizedValue("kFriendInviteReceived"), f.Name), SPConstants.InfoMessageType.InGameWarning);
        }
        else
        {
            InfoMessageManager.instance.DisplayInfoMessage(LocalizationManager.instance.GetLocalizedValue("kcFriendInvitation"), SPConstants.InfoMessageType.InGameWarning);
        }
        SortFriendList();
        NotificationCenter.instance.PostNotification(this, SPConstants.NotificationType.FriendManagerReady);
    }

    /// <summary>
    /// Updates the online flag and coin count of a matching friend; an unknown id changes nothing,
    /// but the list is still resorted.
    /// </summary>
    void handleFriendLoggedIn(Managers.Notification not)
    {
        var onlineUser = (MProfile)not.Data;

        var f = FindFriendWithId(onlineUser.Id);
        if (f != null)
        {
            f.isOnline = true;
            f.Coin = onlineUser.Coin;
        }
        SortFriendList();
    }

    void handleInvitedFriends(Managers.Notification notification)
    {
        JArray data = (JArray)notification.Data;

        // Converts the JSON array to plain strings.
        invitedFriends = data.ToObject<List<string>>();
        SortFriendList();
    }

    void PostFriendsNeedAttentionNotification(Managers.Notification not)
    {
        NotificationCenter.instance.PostNotification(this, SPConstants.NotificationType.FriendsDataUpdated);
    }

    /// <summary>
    /// Posts FriendsDataUpdated when at least one pending request or online friend exists; a null
    /// or empty list posts nothing.
    /// </summary>
    public void DoesNeedAttention()
    {
        if (Friends == null || Friends.Count == 0)
        {
            return;
        }

        int friendRequests = Friends.Where(p => p.IsFriendRequest).Count();
        int onlineFriends = Friends.Where(p => p.isOnline == true).Count();

        if (friendRequests > 0 || onlineFriends > 0)
        {
            PostFriendsNeedAttentionNotification(null);
        }
    }

    /// <summary>
    /// Leaves out pending requests and logs the request flag of every entry.
    /// </summary>
    public List<MProfile> GetPlayingFriends()
    {
        List<MProfile> playingFriends = new List<MProfile>();
        foreach(MProfile p in Friends)
        {
            UnityEngine.Debug.Log("friendLast FR : " + p.IsFriendRequest);
            if (!p.IsFriendRequest && p.GameState != null && p.GameState.IsPlaying)
                playingFriends.Add(p);
        }

        return playingFriends;
    }

    /// <summary>
    /// Matches substrings with ToLowerTR on both sides, so an empty query returns every friend.
    /// Results use the same order as SortFriendList, but Friends is not changed and
    /// IsFacebookFriend is not recomputed.
    /// </summary>
    public List<MProfile> SearchForFriends(string friendName)
    {
        var results = Friends.FindAll(friend => friend.Name.ToLowerTR().Contains(friendName.ToLowerTR()));

        return results.OrderBy(p => !p.IsFriendRequest).ThenBy(p => !(p.GameState != null && p.GameState.IsPlaying)).ThenBy(p => !p.isOnline).ToList();
    }

    /// <summary>
    /// Linear scan that returns the first match, or null when no Id matches.
    /// </summary>
    public MProfile FindFriendWithId(string id)
    {
        MProfile f = null;
        for (int i = 0; i < Friends.Count; ++i)
        {
            if (Friends[i].Id == id)
            {
                f = Friends[i];
                break;
            }
        }
        return f;
    }

    #region  new polling methods

    /// <summary>
    /// LeanTween id of the pending delayed PollingCall; it is cancelled before each reschedule and
    /// in StopPolling.
    /// </summary>
    int _pollingCallId;

    /// <summary>
    /// The first request goes out now, and each later round is scheduled by HandlePolling after a
    /// reply arrives.
    /// </summary>
    public void StartPolling()
    {
        UnSubscribe(SPConstants.NotificationType.FriendsDataReceived);
        SubscribeToNotificationWithSelector(SPConstants.NotificationType.FriendsDataReceived, HandlePolling);
        PollingCall();
    }

    public void StopPolling()
    {
        // Unbinding after the cancel also means a reply still in flight does not schedule another
        // round.
        LeanTween.cancel(_pollingCallId);
        UnSubscribe(SPConstants.NotificationType.FriendsDataReceived);
    }

    public void PollingCall()
    {
        if (CoreManagers.UserManager.instance.Credentials.LoginType == SPConstants.LoginType.Facebook)
        {
            APIs.WSAPI.instance.GetFriendsData(fbFriendsIdList);
        }
        else
        {
            APIs.WSAPI.instance.GetFriendsData(new JArray());
        }
    }

    /// <summary>
    /// The next poll runs 20 seconds after this reply arrives, not after the request was sent.
    /// Cancelling first leaves only one pending timer.
    /// </summary>
    public void HandlePolling(Managers.Notification notification)
    {
        MFriendsData data = (MFriendsData)notification.Data;
        Friends = new List<MProfile>(data.Friends);
        SortFriendList();

        LeanTween.cancel(_pollingCallId);
        _pollingCallId = LeanTween.delayedCall(20f, PollingCall).id;
    }

    #endregion
}
