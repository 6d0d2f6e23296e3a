/*
 * Runs the friend center. It slides in from the right, lists friends from FriendManager, asks the
 * server for incoming friend requests, and for Facebook logins keeps a FriendsInviteViewModel of
 * Facebook friends to invite. Each list is rebuilt from scratch whenever its data changes, by
 * destroying all row objects and cloning a prefab per entry. Request rows call AcceptFriendRequest
 * or RejectFriendRequest with their index into _requests. Hide posts FriendCenterClosed, telling
 * listeners whether the user chose to connect with Facebook, then slides out and destroys the
 * view.
 */
using System.Collections.Generic;
using System.Linq;
using BaseClasses;
using Managers;
using UnityEngine;
using APIs;
using CoreManagers;
using UnityEngine.UI;

public class Friends : BaseMonoBehaviour
{
    public Text friendItemPrefab;
    public Transform friendsContent;
    public Text requestItemPrefab;
    public Transform requestsContent;
    public GameObject noFriendsText;
    public GameObject facebookButton;
    public GameObject activityIndicator;
    public Text invitableItemPrefab;
    public Transform invitableContent;
    public Text inviteCountText;

    private List<MProfile> _friends = new List<MProfile>();
    private List<MProfile> _requests = new List<MProfile>();
    /// <summary>
    /// Null unless the login is Facebook; every invite method returns early in that case.
    /// </summary>
    private FriendsInviteViewModel _inviteViewModel;

    void Start()
    {
        base.Start();

        SubscribeToNotificationWithSelector(SPConstants.NotificationType.FriendsDataUpdated, FriendsDataUpdated);
        SubscribeToNotificationWithSelector(SPConstants.NotificationType.FriendRequestsReceived, FriendRequestsReceived);

        Credentials credentials = UserManager.instance.Credentials;
        // Only guest logins are offered the Facebook button.
        facebookButton.SetActive(credentials != null && credentials.LoginType == SPConstants.LoginType.Guest);

        // Facebook friends who don't play yet, to invite
        if (credentials != null && credentials.LoginType == SPConstants.LoginType.Facebook)
        {
            _inviteViewModel = ScriptableObject.CreateInstance<FriendsInviteViewModel>();
            // The search flag is ignored; any view model update redraws the list.
            _inviteViewModel.ViewModelUpdated = (isSearchActive) => ShowInvitableFriends();
            _inviteViewModel.ViewModelUpdatedAfterInvite = ShowInvitableFriends;
            // Shows the selected count over the total, such as "3 / 10".
            _inviteViewModel.SelectedIndexesCountChanged = (selectedCount, count) => inviteCountText.text = selectedCount + " / " + count;
        }

        transform.localPosition = new Vector3(Screen.width * 2, 0);
        LeanTween.moveLocalX(gameObject, 0, 0.5f).setEaseOutBack();

        SceneManager.instance.AddToOpenViews(gameObject.name);

        ShowFriends();
        ShowRequests();

        // Stays on until FriendRequestsReceived arrives.
        activityIndicator.SetActive(true);
        WSAPI.instance.GetFriendRequests();
    }

    void Update()
    {
        base.Update();

        if (Input.GetKeyDown(KeyCode.Escape) && AmIOnTop())
        {
            Close();
        }
    }

    void OnDestroy()
    {
        if (_inviteViewModel != null)
        {
            // A ScriptableObject from CreateInstance is not freed with this GameObject, so it is
            // destroyed here.
            Destroy(_inviteViewModel);
        }
        base.OnDestroy();
    }

    public void AcceptFriendRequest(int index)
    {
        if (index < 0 || index >= _requests.Count) return;

        MProfile profile = _requests[index];
        // Removed locally before the server answers, so the row disappears at once.
        _requests.RemoveAt(index);
        WSAPI.instance.AcceptFriendRequest(profile.Id);

        // FriendManager moves the accepted request into the friend list and posts FriendsDataUpdated
        if (FriendManager.instance.Friends != null)
        {
            // Adds the profile only if FriendManager does not already hold it, so it is not listed
            // twice.
            if (FriendManager.instance.FindFriendWithId(profile.Id) == null)
            {
                FriendManager.instance.Friends.Add(profile);
            }
            NotificationCenter.instance.PostNotification(this, SPConstants.NotificationType.FriendRequestAccepted, profile);
        }

        // Rebuilding is needed because each row's button captured its index: after accepting index
        // 0 of [A, B, C], B's row must now send 0, not 1.
        ShowRequests();
    }

    public void RejectFriendRequest(int index)
    {
        if (index < 0 || index >= _requests.Count) return;

        MProfile profile = _requests[index];
        _requests.RemoveAt(index);
        WSAPI.instance.RejectFriendRequest(profile.Id);

        // The notification goes out only once FriendManager has a friend list.
        if (FriendManager.instance.Friends != null)
        {
            NotificationCenter.instance.PostNotification(this, SPConstants.NotificationType.FriendRequestRejected, profile);
        }

        ShowRequests();
    }

    public void SelectFriendToInvite(int index)
    {
        if (_inviteViewModel == null || !_inviteViewModel.isLoaded || index < 0 || index >= _inviteViewModel.PresentedData.Length) return;

        // Flips the friend's selection and redraws to show the new state.
        _inviteViewModel.SelectFriendAtIndex(!_inviteViewModel.PresentedData[index].isSelected, index);
        ShowInvitableFriends();
    }

    public void SelectAllToInvite(bool isSelectAll)
    {
        if (_inviteViewModel == null) return;

        _inviteViewModel.SelectAll(isSelectAll);
    }

    // the Facebook invite dialog, then the server is told whom it was sent to
    public void InviteFriends()
    {
        if (_inviteViewModel == null || !_inviteViewModel.isLoaded) return;

        FacebookManager.instance.InviteFriends((isSent, invitedFriends) =>
        {
            if (isSent)
            {
                // Runs only when the dialog reports it was sent; a cancelled dialog changes
                // nothing.
                WSAPI.instance.InviteFriends(invitedFriends);
                _inviteViewModel.InviteSuccessful();
            }
        });
    }

    public void ConnectWithFacebook()
    {
        Hide(true);
    }

    public void Close()
    {
        Hide(false);
    }

    void Hide(bool connectWithFacebook)
    {
        SceneManager.instance.RemoveFromOpenViews(gameObject.name);
        // Posted at once, before the slide-out ends.
        NotificationCenter.instance.PostNotification(this, SPConstants.NotificationType.FriendCenterClosed, connectWithFacebook);

        LeanTween.moveLocalX(gameObject, Screen.width * 2, 0.5f).setEaseInBack().setOnComplete(() =>
        {
            // The object may be destroyed while sliding out.
            if (this == null || gameObject == null) return;
            Destroy(gameObject);
        });
    }

    void FriendsDataUpdated(Managers.Notification notification)
    {
        ShowFriends();
    }

    void FriendRequestsReceived(Managers.Notification notification)
    {
        MFriendRequests data = (MFriendRequests)notification.Data;
        // A copy, so the RemoveAt calls in Accept and Reject touch only this view's list.
        _requests = new List<MProfile>(data.Data);

        activityIndicator.SetActive(false);
        ShowRequests();
    }

    void ShowFriends()
    {
        // Destroy is deferred to the end of the frame, so destroying children inside this loop
        // does not disturb it.
        foreach (Transform child in friendsContent)
        {
            Destroy(child.gameObject);
        }

        List<MProfile> friends = FriendManager.instance.Friends;
        // Nulls and entries still flagged as friend requests are left out; with no friend list
        // yet, the list is empty.
        _friends = friends == null ? new List<MProfile>() : friends.Where(p => p != null && !p.IsFriendRequest).ToList();

        for (int i = 0; i < _friends.Count; i++)
        {
            MProfile friend = _friends[i];
            bool isPlaying = friend.GameState != null && friend.GameState.IsPlaying;

            Text row = Instantiate(friendItemPrefab, friendsContent, false);
            row.text = friend.Name.ToUpperTR() + (isPlaying ? " - " + LocalizationManager.instance.GetLocalizedValue("kInGame") : string.Empty);
            // Offline friends are drawn at half opacity.
            row.color = friend.isOnline ? Color.white : new Color(1f, 1f, 1f, 0.5f);

            AvatarLoader avatar = row.GetComponentInChildren<AvatarLoader>();
            if (avatar != null)
            {
                avatar.SetProfile(friend, true);
            }
        }

        noFriendsText.SetActive(_friends.Count == 0);
    }

    void ShowInvitableFriends()
    {
        foreach (Transform child in invitableContent)
        {
            Destroy(child.gameObject);
        }

        // Called only through the view model's callbacks or after the null check in
        // SelectFriendToInvite, so the model exists here.
        MFacebookInvitableFriend[] invitable = _inviteViewModel.PresentedData;
        for (int i = 0; i < invitable.Length; i++)
        {
            Text row = Instantiate(invitableItemPrefab, invitableContent, false);
            row.text = invitable[i].Name.ToUpperTR();
            // Selected friends are drawn in full white, the others at half opacity.
            row.color = invitable[i].isSelected ? Color.white : new Color(1f, 1f, 1f, 0.5f);
        }
    }

    void ShowRequests()
    {
        foreach (Transform child in requestsContent)
        {
            Destroy(child.gameObject);
        }

        for (int i = 0; i < _requests.Count; i++)
        {
            // A per-iteration copy for the closures; capturing i would give every button
            // _requests.Count.
            int index = i;
            Text row = Instantiate(requestItemPrefab, requestsContent, false);
            row.text = _requests[i].Name.ToUpperTR();

            AvatarLoader avatar = row.GetComponentInChildren<AvatarLoader>();
            if (avatar != null)
            {
                avatar.SetProfile(_requests[i], true);
            }

            // the row's first button accepts, the second rejects (an avatar's own hit area is not one of them)
            Button[] buttons = row.GetComponentsInChildren<Button>().Where(b => b.GetComponents<AvatarLoader>().Length == 0).ToArray();
            // A row with fewer than two such buttons gets no handlers.
            if (buttons.Length > 1)
            {
                buttons[0].onClick.AddListener(() => AcceptFriendRequest(index));
                buttons[1].onClick.AddListener(() => RejectFriendRequest(index));
            }
        }
    }
}
