/*
 * Loads the Facebook friends that can still be invited and tracks which of them the user has
 * selected. Awake makes sure the Facebook SDK is initialized and asks WSAPI for friends already
 * invited. The reply arrives as an InvitedFriendsReceived notification, and its handler asks
 * HTTPAPI for the invitable list. The full list lives in FbInvitableList.data, while PresentedData
 * is what the view shows: either that same array or a search result. Selections are stored as
 * indexes into the full list, so the getters and InviteSuccessful read them against
 * FbInvitableList.data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using Managers;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;
using APIs;
using BaseClasses;

public class FriendsInviteViewModel : BaseScriptableObject
{
	/// <summary>
	/// Raised with true while a non-empty search is filtering PresentedData, and with false
	/// otherwise; none of the listeners are null-checked.
	/// </summary>
	public UnityAction<bool> ViewModelUpdated;
	/// <summary>
	/// Receives the selected count and the size of the full list, not the size of the filtered
	/// view.
	/// </summary>
	public UnityAction<int,int> SelectedIndexesCountChanged;
	public UnityAction ViewModelSearchDidComplete;
	public UnityAction ViewModelUpdatedAfterInvite;
	public UnityAction<string> ViewModelDataError;

	public bool isLoaded;

	MFacebookInvitableFriendsData FbInvitableList;
	public MFacebookInvitableFriend[] PresentedData;
	bool isSearchActive;

	/// <summary>
	/// Indexes into FbInvitableList.data; List.Remove drops only the first matching entry.
	/// </summary>
	List<int> selectedIndexes;

	private void Awake()
	{
		isLoaded = false;
		selectedIndexes = new List<int>();

        SubscribeToNotificationWithSelector(SPConstants.NotificationType.InvitedFriendsReceived, HandleInvitedFriends);

        if(!FB.IsInitialized)
        {
            FB.Init(FBInitilized);
        }
        else
        {
            FBInitilized();
        }
	}

    void Update()
    {
    }

	public void OnDestroy()
	{
		base.OnDestroy ();
	}

    public void HandleInvitedFriends(Notification notification)
    {
        JArray facebookFriends = (JArray)notification.Data;
        // Builds a bracketed list of quoted ids for the HTTP call: ids 11 and 22 give ['11','22'],
        // and an empty array gives [].
        string parsedJObjects = "[";

        for (int i = 0; i < facebookFriends.Count; i++)
        {
            string faceBookID = facebookFriends[i].ToString();
            parsedJObjects = parsedJObjects + "'" + faceBookID + "'";
            if (i < facebookFriends.Count - 1)
            {
                parsedJObjects += ",";
            }

        }

        parsedJObjects += "]";

        // The error callback does nothing, so on failure isLoaded stays false and both search and
        // select-all keep returning early.
        Singleton<HTTPAPI>.instance.GetInvitableFriends(AccessToken.CurrentAccessToken.TokenString, parsedJObjects, (result) => {
            JArray data = result.Value<JArray>("data");
            FbInvitableList = new MFacebookInvitableFriendsData(data);

            isLoaded = true;
            // Here PresentedData is the same array as FbInvitableList.data, so the in-place sort
            // below also orders the full list, and view indexes equal full-list indexes until a
            // search runs.
            PresentedData = FbInvitableList.data;
            SelectedIndexesCountChanged(0, PresentedData.Count());
            SortPresentedData();
            ViewModelUpdated(false);
        }, (err) => {
        }
        );
    }

    void FBInitilized()
    {
        Singleton<WSAPI>.instance.GetInvitedFriends();
    }

	void SortPresentedData()
	{
		Array.Sort(PresentedData,delegate(MFacebookInvitableFriend f1, MFacebookInvitableFriend f2) { 
			return String.Compare(f1.Name,f2.Name); });
	}

	public void SearchForFriend(string friendName)
	{
		if (!isLoaded) {
			return;
		}
		isSearchActive = !string.IsNullOrEmpty (friendName);
		// FindAll returns a new array, so from here on PresentedData indexes no longer match the
		// full list; an empty search term matches every friend.
		PresentedData = Array.FindAll(FbInvitableList.data, (Friend) => {
			return Friend.Name.ToLowerTR().Contains(friendName.ToLowerTR());
		});
		SortPresentedData();
		ViewModelUpdated (isSearchActive);
	}

	public void SelectFriendAtIndex(bool isSelected,int index)
	{
		MFacebookInvitableFriend objectAtIndex = PresentedData[index];

		objectAtIndex.isSelected = isSelected;

		// Without a search the view index is already a full-list index; during a search it is
		// mapped back by FBId.
		if (!isSearchActive) {
			if (isSelected) {
				selectedIndexes.Add (index);
			} else {
				selectedIndexes.Remove (index);
			}
		} else {
			// Single throws if no entry, or more than one entry, has this FBId.
			int indexInInvitableList = FbInvitableList.data.ToList ().IndexOf (FbInvitableList.data.Single (x => x.FBId == objectAtIndex.FBId));
			if (isSelected) {
				selectedIndexes.Add (indexInInvitableList);
			} else {
				selectedIndexes.Remove (indexInInvitableList);
			}
		}
		SelectedIndexesCountChanged (selectedIndexes.Count,FbInvitableList.data.Count<MFacebookInvitableFriend>());
	}

	public void SelectAll(bool isSelectAll)
	{
		if (!isLoaded) {
			return;
		}
		if (isSelectAll) {
			// Caps selection at 50: with 120 friends it selects 50, with 30 friends it selects all
			// 30.
			int limit = (FbInvitableList.data.Count<MFacebookInvitableFriend>() >= 50 ? 50 : FbInvitableList.data.Count<MFacebookInvitableFriend>());
			// Earlier selections count toward the cap and already selected rows are skipped; each
			// call raises SelectedIndexesCountChanged.
			for (int i = 0; i < PresentedData.Length && selectedIndexes.Count < limit; i++)
			{
				if (!PresentedData[i].isSelected) 
				{
					SelectFriendAtIndex(true, i);
				}
			}
		} else {
			selectedIndexes.Clear ();
			DeselectAllItems ();
			SelectedIndexesCountChanged (0,FbInvitableList.data.Count<MFacebookInvitableFriend>());
		}
		ViewModelUpdated (false);
	}

	void DeselectAllItems()
	{
		if (!isLoaded) {
			return;
		}
		foreach (MFacebookInvitableFriend info in FbInvitableList.data)
		{
			info.isSelected = false;
		}
	}

	public int GetSelectedIndexesCount()
	{
		return selectedIndexes.Count<int>();
	}

	public JArray GetSelectedFriendsAsJArray()
	{

		JArray facebookFriends = new JArray ();

		foreach (var index in selectedIndexes) {
            facebookFriends.Add (FbInvitableList.data [index].FBId);
		}

		return facebookFriends;
	}

	public List<string> GetSelectedFriendsAsList()
	{

		List<string> facebookFriends = new List<string> ();

		foreach (var index in selectedIndexes) {
			facebookFriends.Add (FbInvitableList.data [index].FBId);
		}

		return facebookFriends;
	}
		

	public void InviteSuccessful()
	{
		// Drops the invited friends by their full-list position, so this must run before the
		// indexes are cleared.
		FbInvitableList.data = FbInvitableList.data.Where((source, index) => !selectedIndexes.Contains(index)).ToArray();
		selectedIndexes.Clear ();
		// Resets the view to the full list, dropping any search filter.
		PresentedData = FbInvitableList.data;
		SortPresentedData();
		isSearchActive = false;
		SelectedIndexesCountChanged (0,FbInvitableList.data.Count<MFacebookInvitableFriend>());
		ViewModelUpdatedAfterInvite ();
	}
}
