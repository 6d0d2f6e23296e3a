/*
 * Fills a chat row for a text the player sent. A quick message is looked up by id and localized,
 * anything else shows its body, and the info line shows the elapsed time.
 */
using Tacticsoft;
using UnityEngine;
using UnityEngine.UI;

public class MessageCellMe : TableViewCell
{
    public Text messageText;
    public Text infoText;

    public override void SetData(MChatMsg message)
    {
        if (message.type == SPConstants.MessageType.QuickMessage)
        {
            messageText.text = GetQuickMessageById(message.msgId);
        }
        else
        {
            messageText.text = message.body;
        }

        infoText.text = message.createdAt.ElapsedTime();
    }

    // the quick message's text; MessageCellTheir shows the same
    internal static string GetQuickMessageById(int messageId)
    {
        // The index is the msgId: 0 gives kCongrats, 5 gives kWellPlayed.
        string[] QuickMessages = new string[6] {
            "kCongrats",
            "kHi",
            "kThanks",
            "kQuickPlease",
            "kGoodLuck",
            "kWellPlayed" };

        if (messageId < 0 || messageId >= QuickMessages.Length)
        {
            // Ids outside 0 to 5 give an empty text.
            return string.Empty;
        }

        return LocalizationManager.instance.GetLocalizedValue(QuickMessages[messageId]);
    }
}
