/*
 * Fills a chat row for an emoji from another player: the emoji sprite, the sender's avatar, and a
 * line with the name and elapsed time.
 */
using System.Collections.Generic;
using Tacticsoft;
using UnityEngine;
using UnityEngine.UI;

public class EmojiCellTheir : TableViewCell
{
    public Image emojiImage;
    public List<Sprite> emojiList;
    public Text infoText;
    public AvatarLoader avatarLoader;

    public override void SetData(MChatMsg message)
    {
        if (message.emojiId >= 0 && message.emojiId < emojiList.Count)
        {
            emojiImage.overrideSprite = emojiList[message.emojiId];
            emojiImage.SetNativeSize();
        }

        string userName = string.Empty;
        // Without a profile the name stays empty and the avatar is not updated.
        if (message.profile != null)
        {
            userName = message.profile.Name;
            avatarLoader.SetProfile(message.profile, true);
        }

        // Rich text: the name at size 48, then the time at size 46.
        infoText.text = "<size=48>" + userName + "</size> <size=46>" + message.createdAt.ElapsedTime() + "</size>";
    }
}
