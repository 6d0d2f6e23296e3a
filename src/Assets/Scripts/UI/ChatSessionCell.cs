/*
 * Fills one reusable table cell from a profile, a chat session summary or a single chat message.
 * Each SetData overload fills the cell's text, emoji image, avatar and badges, and message
 * formatting is shared between the session and message views. GetSentTime turns a server timestamp
 * into a relative label, and a click posts the stored session as a notification payload.
 */
using System.Collections.Generic;
using Managers;
using UnityEngine;
using UnityEngine.UI;

public class ChatSessionCell : Tacticsoft.TableViewCell
{

	public Text messageText;
	public Text infoText;
	public AvatarLoader avatarLoader;
	public Image emojiImage;
	public Text nameText;
	public Image unreadIcon;
	public Image vipBadge;
	public List<Sprite> emojiList;

	private MProfile _participant;
	private MChatSession _session;

	/// <summary>
	/// Profile mode fills only the avatar and name and leaves the message widgets untouched.
	/// </summary>
	public override void SetData(MProfile profile)
	{
		avatarLoader.SetProfile(profile, true);
		nameText.text = profile.Name;
	}

	/// <summary>
	/// Session summary mode keeps the session so that OnCellClicked can send it later. The unread
	/// dot shows whenever the session is not read.
	/// </summary>
	public override void SetData(MChatSession session)
	{
		_session = session;
		var message = session.lastMessage;
		unreadIcon.enabled = !session.isRead;
		_participant = session.participant;
		emojiImage.gameObject.SetActive(message.type == SPConstants.MessageType.Emoji);
		messageText.gameObject.SetActive(false);
		// Only one of the emoji image or the text is visible. Text is set only for quick and plain
		// messages; any other type leaves both hidden.
		if (message.type == SPConstants.MessageType.Emoji)
		{
			emojiImage.overrideSprite = emojiList[message.emojiId];
		}
		else if (message.type == SPConstants.MessageType.QuickMessage)
		{
			messageText.text = GetQuickMessageById(message.msgId);
			messageText.gameObject.SetActive(true);
		}
		else if (message.type == SPConstants.MessageType.Text)
		{
			messageText.text = message.body;
			messageText.gameObject.SetActive(true);
		}

		string fullname = _session.participant.Name.ToUpperTR();
		string info = GetSentTime(message.createdAt);
		avatarLoader.SetProfile(_session.participant, true);
		vipBadge.enabled = _session.participant.isVip;
		infoText.text = info;
		nameText.text = fullname;
		// Preview is cut to 30 characters plus an ellipsis, so a 45-character message shows as 33
		// characters.
		messageText.text = messageText.text.Length > 30 ? messageText.text.Substring(0, 30) + "..." : messageText.text;
	}

	/// <summary>
	/// Message mode also sizes the emoji sprite to its native size, unlike the session preview.
	/// </summary>
	public override void SetData(MChatMsg message)
	{
		messageText.gameObject.SetActive(false);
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
		else if (message.type == SPConstants.MessageType.Text)
		{
			messageText.text = message.body;
			messageText.gameObject.SetActive(true);
		}
		string fullname = string.Empty;
		string info = GetSentTime(message.createdAt);
		// System messages get an empty name. The avatar is loaded only for messages from other
		// users.
		if (!message.fromSystem)
		{
			fullname = message.profile.Name;
			if (!message.fromMe)
			{
				avatarLoader.SetProfile(message.profile, true);
			}
		}
		// The name and time are packed into one label with rich-text size tags.
		infoText.text = "<size=48>" + fullname + "</size> <size=46>" + info + "</size>";
	}

	/// <summary>
	/// The id indexes a fixed table of six keys, so valid ids run from 0 to 5; any other id throws
	/// IndexOutOfRangeException.
	/// </summary>
	private string GetQuickMessageById(int messageId)
	{
		string[] msgKeys = {"kCongrats", "kHi", "kThanks", "kQuickPlease", "kGoodLuck", "kWellPlayed"};
		return LocalizationManager.instance.GetLocalizedValue(msgKeys[messageId]);
	}

	/// <summary>
	/// Seconds are counted from the Unix epoch, shifted by the settings delta and then compared
	/// with the current time. A difference under one whole day gives a clock time, exactly one day
	/// gives "yesterday" plus the time, 2 to 6 days give a count, 7 days gives "a week ago", and
	/// anything older gives a short date.
	/// </summary>
	public string GetSentTime(long unixTime)
	{
		System.DateTime startTime = new System.DateTime(1970, 01, 01, 0, 0, 0, System.DateTimeKind.Utc);
		startTime = startTime.AddSeconds(SettingsManager.instance.timestampDelta);
		startTime = startTime.AddSeconds(unixTime);
		System.DateTime now = System.DateTime.Now;
		System.TimeSpan diff = now - startTime;
		string ret = string.Empty;
		if (diff.Days < 1)
		{
			ret = startTime.ToShortTimeString();
		}
		else if (diff.Days == 1)
		{
			ret = LocalizationManager.instance.GetLocalizedValue("kYesterday") + " " + startTime.ToShortTimeString();
		}
		else if (diff.Days < 7)
		{
			ret = LocalizationManager.instance.GetLocalizedValue("kDaysAgo", diff.Days);
		}
		else if (diff.Days == 7)
		{
			ret = LocalizationManager.instance.GetLocalizedValue("kAWeekAgo");
		}
		else
		{
			ret = startTime.ToShortDateString();
		}

		return ret;
	}

	public void OnCellClicked()
	{
		// The session stays null for cells filled through the other overloads.
		NotificationCenter.instance.PostNotification(this, SPConstants.NotificationType.GetPrivateMessages, _session);
	}
}
