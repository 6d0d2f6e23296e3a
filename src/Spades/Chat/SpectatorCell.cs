/*
 * Fills a table-view cell from a profile, a chat session or a single chat message, setting avatar,
 * name, message body and a sent-time label. Both message overloads hide the text first and show it
 * again only for quick or normal messages, while emoji messages swap the image sprite instead.
 * Quick messages map an id to a localization key, and sent times become a relative label shifted
 * by a settings offset. A click passes the participant stored by the session overload to the
 * assigned handler.
 */
using System.Collections.Generic;
using Tacticsoft;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using BaseClasses;
using Managers;

public class SpectatorCell : TableViewCell
{
    public Text messageText;
    public Text infoText;
    public AvatarLoader avatarLoader;
    public Image emojiImage;
    public List<Sprite> emojiList;
    public Text nameText;
    public UnityAction<MProfile> OnCellClickedHandler;
    /// <summary>
    /// Set only by the session overload and read by OnCellClicked.
    /// </summary>
    MProfile _participant;
    public Image unreadIcon;
    public Image vipBadge;

    public override void SetData(MProfile profile)
    {
        avatarLoader.SetProfile(profile, true);
        nameText.text = profile.Name;
        vipBadge.enabled = profile.isVip;
    }

    public override void SetData(MChatSession session)
    {
        MChatMsg message = session.lastMessage;
        unreadIcon.enabled = !session.isRead;
        _participant = session.participant;
        // clear
        messageText.gameObject.SetActive(false);

        if (message.type == SPConstants.MessageType.Emoji)
        {
            // emojiId indexes emojiList directly, so it must lie within the list's range.
            emojiImage.overrideSprite = emojiList[message.emojiId];
            emojiImage.SetNativeSize();
        }
        else if (message.type == SPConstants.MessageType.QuickMessage)
        {
            messageText.text = GetQuickMessageById(message.msgId);
            messageText.gameObject.SetActive(true);
        }
        else if (message.type == SPConstants.MessageType.Normal)
        {
            messageText.text = message.body;
            messageText.gameObject.SetActive(true);
        }

        string userName = message.profile.Name;
        string sentTime = GetSentTime(message.createdAt);
        avatarLoader.SetProfile(message.profile, true);
        infoText.text = sentTime;
        nameText.text = userName;
    }

    public override void SetData(MChatMsg message)
    {
        messageText.gameObject.SetActive(false);

        //message text
        if (message.type == SPConstants.MessageType.Emoji)
        {
            emojiImage.overrideSprite = emojiList[message.emojiId];
            emojiImage.SetNativeSize();
        }
        else if (message.type == SPConstants.MessageType.QuickMessage)
        {
            messageText.text = GetQuickMessageById(message.msgId);
            messageText.gameObject.SetActive(true);
        }
        else if (message.type == SPConstants.MessageType.Normal)
        {
            messageText.text = message.body;
            messageText.gameObject.SetActive(true);
        }

        //sender infos
        string userName = string.Empty;
        string sentTime = GetSentTime(message.createdAt);

        // System messages keep an empty name and leave the avatar unchanged, and messages from the
        // local user show the name but do not reload the avatar.
        if (message.fromSystem == false)
        {
            userName = message.profile.Name;
            if (message.fromMe == false)
            {
                avatarLoader.SetProfile(message.profile, true);
            }
        }
        
        // Rich-text size tags draw the name at 48 and the time at 46 inside the one label.
        infoText.text = "<size=48>" + userName + "</size> <size=46>" + sentTime + "</size>";
    }

    string GetQuickMessageById(int messageId)
    {
            string[] QuickMessages = new string[6] { 
            "kCongrats",
            "kHi",
            "kThanks",
            "kQuickPlease",
            "kGoodLuck",
            "kWellPlayed" };

            // messageId indexes the six keys, so only 0 to 5 are valid, and the chosen key is then
            // localized.
            return LocalizationManager.instance.GetLocalizedValue(QuickMessages[messageId]);
    }

    public string GetSentTime(long unixTime)
    {
        System.DateTime dateTime = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
        // The settings delta is added before the message time, shifting the epoch-based result by
        // that many seconds.
        dateTime = dateTime.AddSeconds(SettingsManager.instance.timestampDelta);
        dateTime = dateTime.AddSeconds(unixTime);

        System.DateTime now = System.DateTime.Now;
        System.TimeSpan span = now - dateTime;

        string timeString = string.Empty;

        // For example, a 20-hour span has Days 0 and shows only the time of day, while 3 days 5
        // hours has Days 3 and takes the days-ago text.
        if (span.Days < 1)
        {
            timeString = dateTime.ToShortTimeString();
        }
        else if (span.Days == 1)
        {
            timeString = LocalizationManager.instance.GetLocalizedValue("kYesterday") + " " + dateTime.ToShortTimeString();
        }
        else if (span.Days < 7)
        {
            timeString = LocalizationManager.instance.GetLocalizedValue("kDaysAgo", span.Days);
        }
        else if (span.Days == 7)
        {
            timeString = LocalizationManager.instance.GetLocalizedValue("kAWeekAgo");
        }
        else
        {
            timeString = dateTime.ToShortDateString();
        }
        
        return timeString;
    }

    public void OnCellClicked()
    {
        // The handler must be assigned before a click, because it is invoked directly.
        OnCellClickedHandler(_participant);
    }
}
