/*
 * Fills a chat row for a text from another player, using the quick message lookup of
 * MessageCellMe, the sender's avatar, and the name and elapsed time in one rich-text line.
 */
using Tacticsoft;
using UnityEngine;
using UnityEngine.UI;

public class MessageCellTheir : TableViewCell
{
    public Text messageText;
    public Text infoText;
    public AvatarLoader avatarLoader;

    public override void SetData(MChatMsg message)
    {
        if (message.type == SPConstants.MessageType.QuickMessage)
        {
            messageText.text = MessageCellMe.GetQuickMessageById(message.msgId);
        }
        else
        {
            messageText.text = message.body;
        }

        string userName = string.Empty;
        if (message.profile != null)
        {
            userName = message.profile.Name;
            avatarLoader.SetProfile(message.profile, true);
        }
        else
        {
            // Unlike EmojiCellTheir, a message without a profile still updates the avatar, passing
            // null.
            avatarLoader.SetProfile(null, true);
        }

        infoText.text = "<size=48>" + userName + "</size> <size=46>" + message.createdAt.ElapsedTime() + "</size>";
    }
}
