/*
 * Seven-day bonus popup. Show stores the server's data, picks today's index and builds one text
 * item per day, and Claim sends a single claim request. The answer arrives as a
 * SevenDaysBonusClaimResult notification, subscribed in Awake; its handler records the result,
 * redraws the days with today marked claimed and shows the reward. The reward appears either at
 * once or after the pot slot panel spins for the seventh day's mystic box. Close unregisters the
 * view, asks for the black background to be removed, slides out, destroys the popup and then
 * invokes the community rules callback.
 */
using System.Collections.Generic;
using APIs;
using BaseClasses;
using Managers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SevenDayPopup : BaseMonoBehaviour
{
    public Text dayItemPrefab;
    public Transform daysContainer;
    public Button claimButton;
    public PotSlotPanel potSlotPanel;
    public GameObject rewardPanel;
    public Text rewardText;

    public UnityAction TryToShowCommunityRulesPopup;

    private SevenDayData _data;
    private SevenDayRewardResult _result;
    private int _dayIndex;
    private bool _isClaimSent;

    void Awake()
    {
        base.Awake();

        potSlotPanel.gameObject.SetActive(false);
        rewardPanel.SetActive(false);

        SubscribeToNotificationWithSelector(SPConstants.NotificationType.SevenDaysBonusClaimResult, ClaimResultRecieved);
    }

    void Start()
    {
        base.Start();

        SendToTop();
        SlideIn();

        SceneManager.instance.AddToOpenViews(gameObject.name);
    }

    void Update()
    {
        base.Update();

        if (Input.GetKeyDown(KeyCode.Escape) && AmIOnTop())
        {
            Close();
        }
    }

    public void Show(SevenDayData data)
    {
        _data = data;
        // dlb_state is clamped into the reward list: with 7 rewards a state of 9 gives index 6 and
        // -1 gives 0, and an empty list gives 0.
        _dayIndex = Mathf.Clamp(data.dlb_state, 0, Mathf.Max(data.states_data.state_rewards.Count - 1, 0));

        // Days before today's index are drawn as claimed; with index 3 the first three days are
        // dimmed.
        SetupDays(_dayIndex);
        claimButton.interactable = data.can_claim;
        SoundManager.instance.PlayDailyBonusPopupSound();
    }

    public void Claim()
    {
        if (_data == null || !_data.can_claim || _isClaimSent)
        {
            return;
        }

        // This flag is set before the request and nothing here resets it, so repeated taps send
        // one request per popup.
        _isClaimSent = true;
        claimButton.interactable = false;
        WSAPI.instance.Claim7DayBonus();
    }

    public void ShowReward()
    {
        if (this == null || gameObject == null || _result == null)
        {
            return;
        }

        rewardText.text = GetRewardText(_result.reward);
        rewardPanel.SetActive(true);
    }

    public void Close()
    {
        SceneManager.instance.RemoveFromOpenViews(gameObject.name);
        NotificationCenter.instance.PostNotification(this, SPConstants.NotificationType.RemoveBlackBackground);

        SlideOut(() =>
        {
            if (this == null || gameObject == null) return;
            Destroy(gameObject);
        });

        if (TryToShowCommunityRulesPopup != null)
        {
            TryToShowCommunityRulesPopup();
        }
    }

    void ClaimResultRecieved(Managers.Notification notification)
    {
        // A result that arrives before Show has no day list to update and is ignored.
        if (_data == null) return;

        _result = (SevenDayRewardResult)notification.Data;

        List<SevenDayReward> rewards = _data.states_data.state_rewards;
        _data.can_claim = false;
        _data.dlb_state = _result.dlb_state;

        // Counting one past today marks today as claimed too; since can_claim is already false, no
        // day is left claimable.
        SetupDays(_dayIndex + 1);

        // the 7th day is a mystic box: the slot spins over its possibilities and then calls ShowReward
        int mysticIndex = _result.reward.mystic_index;
        if (_dayIndex == 6 && mysticIndex >= 0 && mysticIndex < rewards[_dayIndex].item_possibilities.Count)
        {
            potSlotPanel.gameObject.SetActive(true);
            potSlotPanel.ActivateSlot(mysticIndex, this);
        }
        else
        {
            ShowReward();
        }
    }

    void SetupDays(int claimedCount)
    {
        foreach (Transform child in daysContainer)
        {
            Destroy(child.gameObject);
        }

        List<SevenDayReward> rewards = _data.states_data.state_rewards;
        for (int i = 0; i < rewards.Count; i++)
        {
            SevenDayReward reward = rewards[i];
            reward.Claimed = i < claimedCount;
            reward.CanClaim = i == _dayIndex && _data.can_claim;

            Text day = Instantiate(dayItemPrefab, daysContainer, false);
            // A day with item possibilities shows "?" instead of its reward, for example "7\n?"
            // for a mystic seventh day.
            day.text = (i + 1) + "\n" + (reward.item_possibilities.Count > 0 ? "?" : GetRewardText(reward));
            day.color = reward.Claimed ? new Color(1f, 1f, 1f, 0.5f) : Color.white;
        }
    }

    string GetRewardText(SevenDayReward reward)
    {
        if (reward.type == "coin")
        {
            return LocalizationManager.instance.GetLocalizedValue("kXCoins", reward.amount.FormatTR());
        }
        else if (reward.type == "gem")
        {
            return LocalizationManager.instance.GetLocalizedValue("kXGems", reward.amount.FormatTR());
        }
        else if (reward.type == "item" && reward.item != null)
        {
            // For example, item id 5 with count 2 reads the kItem5 text followed by " x 2"; any
            // other type gives an empty string.
            return LocalizationManager.instance.GetLocalizedValue("kItem" + reward.item.id) + " x " + reward.count;
        }

        return string.Empty;
    }
}
