/*
 * Fills a system message row with the message body and the time elapsed since it was created.
 */
using Tacticsoft;
using UnityEngine;
using UnityEngine.UI;

public class MessageCellSystem : TableViewCell
{
    public Text messageText;
    public Text infoText;

    public override void SetData(MChatMsg message)
    {
        messageText.text = message.body;
        infoText.text = message.createdAt.ElapsedTime();
    }
}
