/*
 * A menu panel that slides in from the right, asks WSAPI for one of three rankings (league,
 * friends or top 100) and fills the top-three names and avatars and a list of rows when the
 * matching notification comes back. _selectedTab joins the two halves: TabChanged sets it and
 * sends the request, and each notification handler drops answers for a tab other than the current
 * one. While the league tab is shown, Update turns the league's end time into a countdown each
 * frame. Hide slides the panel out and destroys it.
 */
using System;
using BaseClasses;
using Managers;
using UnityEngine;
using APIs;
using UnityEngine.UI;

public class Leaderboard : BaseMonoBehaviour
{
    public Text leagueText;
    public Text remainingTimeText;
    public Text[] tabTexts;
    public AvatarLoader[] topThreeAvatars;
    public Text[] topThreeNames;
    public Text rowPrefab;
    public Transform content;
    public GameObject activityIndicator;

    /// <summary>
    /// Unix epoch, so DateTime.Now can be turned into whole seconds and compared with _endsAt.
    /// </summary>
    private DateTime EPOCH_DATE = new DateTime(1970, 1, 1);
    /// <summary>
    /// 0 is league, 1 is friends and any other value is top 100, as TabChanged maps it.
    /// </summary>
    private int _selectedTab;
    /// <summary>
    /// League end in seconds since 1970, taken from the league reply; while it is 0 Update shows no
    /// countdown.
    /// </summary>
    private long _endsAt;

    /// <summary>
    /// The four subscriptions come before TabChanged(0), so the handlers exist when the answer to
    /// the first request is posted.
    /// </summary>
    void Start()
    {
        base.Start();

        SubscribeToNotificationWithSelector(SPConstants.NotificationType.LeaderboardDataReceived, LeaderboardDataReceived);
        SubscribeToNotificationWithSelector(SPConstants.NotificationType.FriendsLeaderboardReceived, FriendsLeaderboardReceived);
        SubscribeToNotificationWithSelector(SPConstants.NotificationType.Top100Received, Top100Received);
        SubscribeToNotificationWithSelector(SPConstants.NotificationType.LeaderboardError, LeaderboardError);

        // Starts two screen widths to the right and slides to x = 0 in half a second with an
        // overshooting ease.
        transform.localPosition = new Vector3(Screen.width * 2, 0);
        LeanTween.moveLocalX(gameObject, 0, 0.5f).setEaseOutBack();

        // Hide removes the same name, so both rely on gameObject.name staying unchanged.
        SceneManager.instance.AddToOpenViews(gameObject.name);

        TabChanged(0);
    }

    void Update()
    {
        base.Update();

        // Escape closes only this panel when AmIOnTop() says it is the topmost view.
        if (Input.GetKeyDown(KeyCode.Escape) && AmIOnTop())
        {
            Hide();
        }

        if (_selectedTab == 0 && _endsAt > 0)
        {
            // Worked example: _endsAt 1,000,000, now 996,400 seconds and timestampDelta 0 give
            // 3,600 seconds, which GetRemainingTimeText shows as one hour.
            double remeaningTime = _endsAt - Math.Floor((DateTime.Now - EPOCH_DATE).TotalSeconds) + SettingsManager.instance.timestampDelta;
            remainingTimeText.text = GetRemainingTimeText(remeaningTime);
        }
    }

    /// <summary>
    /// Empties the list and texts and shows the indicator before sending the request; the answer
    /// arrives through one of the handlers below, which call SetData.
    /// </summary>
    public void TabChanged(int selectedTab)
    {
        _selectedTab = selectedTab;

        for (int i = 0; i < tabTexts.Length; i++)
        {
            // The selected tab is white; the others are grey (122, 117, 117).
            tabTexts[i].color = i == _selectedTab ? Color.white : new Color(122f / 255f, 117f / 255f, 117f / 255f);
        }

        ClearList();
        leagueText.text = string.Empty;
        remainingTimeText.text = string.Empty;
        activityIndicator.SetActive(true);

        if (_selectedTab == 0)
        {
            WSAPI.instance.GetLeaderboard();
        }
        else if (_selectedTab == 1)
        {
            WSAPI.instance.GetFriendsLeaderboard();
        }
        else
        {
            WSAPI.instance.GetTop100();
        }
    }

    public void Hide()
    {
        SceneManager.instance.RemoveFromOpenViews(gameObject.name);
        LeanTween.moveLocalX(gameObject, Screen.width * 2, 0.5f).setEaseInBack().setOnComplete(() =>
        {
            // The tween can finish after the object was destroyed elsewhere; Unity's overloaded ==
            // makes this check true for a destroyed object.
            if (this == null || gameObject == null) return;
            Destroy(gameObject);
        });
    }

    /// <summary>
    /// League answer: only this handler sets _endsAt and the league title.
    /// </summary>
    void LeaderboardDataReceived(Managers.Notification notification)
    {
        if (_selectedTab != 0) return;

        MLeaderboard data = (MLeaderboard)notification.Data;
        _endsAt = data.endsAt;
        leagueText.text = LocalizationManager.instance.GetLocalizedValue("kNthLeague", data.league);
        SetData(data.leagueData, data.top3);
    }

    void FriendsLeaderboardReceived(Managers.Notification notification)
    {
        if (_selectedTab != 1) return;

        MFriendsLeaderboard data = (MFriendsLeaderboard)notification.Data;
        SetData(data.leagueData, data.top3);
    }

    void Top100Received(Managers.Notification notification)
    {
        if (_selectedTab != 2) return;

        MTop100 data = (MTop100)notification.Data;
        SetData(data.leagueData, data.top3);
    }

    /// <summary>
    /// Errors are shown in leagueText only while the league tab is selected.
    /// </summary>
    void LeaderboardError(Managers.Notification notification)
    {
        if (_selectedTab != 0) return;

        activityIndicator.SetActive(false);
        leagueText.text = (string)notification.Data;
    }

    /// <summary>
    /// Shared by all three tabs. It fills the top-three slots, then adds one row per ranked cell.
    /// </summary>
    void SetData(MLeaderboardCell[] cells, MLeaderboardCell[] topThree)
    {
        activityIndicator.SetActive(false);
        ClearList();

        // Runs over every name slot. A null or short topThree array, a null cell or a missing
        // profile gives an empty name and a null profile; for example, two top entries with three
        // slots leave the third blank.
        for (int i = 0; i < topThreeNames.Length; i++)
        {
            MLeaderboardCell cell = topThree != null && i < topThree.Length ? topThree[i] : null;
            topThreeNames[i].text = cell != null && cell.profile != null ? cell.profile.Name.ToUpperTR() : string.Empty;
            // The avatar array may be shorter than the name array, so it is checked separately.
            if (i < topThreeAvatars.Length)
            {
                topThreeAvatars[i].SetProfile(cell != null ? cell.profile : null, true);
            }
        }

        for (int i = 0; i < cells.Length; i++)
        {
            MLeaderboardCell cell = cells[i];
            // Cells without a profile get no row, so the shown rank numbers can skip values.
            if (cell == null || cell.profile == null) continue;

            Text row = Instantiate(rowPrefab, content, false);
            row.text = cell.rank + ". " + cell.profile.Name.ToUpperTR();
            // The signed-in player's own row is gold (1, 0.84, 0).
            row.color = cell.profile.Id == ProfileViewModel.instance.myProfile.Id ? new Color(1f, 0.84f, 0f) : Color.white;

            // The avatar is optional in the row prefab.
            AvatarLoader avatar = row.GetComponentInChildren<AvatarLoader>();
            if (avatar != null)
            {
                avatar.SetProfile(cell.profile, true);
            }
        }
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, so enumerating content while destroying its
    /// children does not change the collection during the loop.
    /// </summary>
    void ClearList()
    {
        foreach (Transform child in content)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Picks the largest unit that is at least one: 90,000 s gives one day ("kADay"), 7,200 s gives
    /// two hours, 119 s gives one minute, and under 60 s gives "kMinutes" with 0. Zero or negative
    /// time gives an empty string.
    /// </summary>
    string GetRemainingTimeText(double remeaningTime)
    {
        if (remeaningTime <= 0)
        {
            return string.Empty;
        }

        int days = (int)(remeaningTime / 86400);
        if (days > 0)
        {
            return LocalizationManager.instance.GetLocalizedValue(days == 1 ? "kADay" : "kDays", days);
        }

        int hours = (int)(remeaningTime / 3600);
        if (hours > 0)
        {
            return LocalizationManager.instance.GetLocalizedValue(hours == 1 ? "kHour" : "kHours", hours);
        }

        int minutes = (int)(remeaningTime / 60);
        return LocalizationManager.instance.GetLocalizedValue(minutes == 1 ? "kMinute" : "kMinutes", minutes);
    }
}
