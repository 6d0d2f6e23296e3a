/*
 * Fills a chat row for an emoji the player sent: the sprite at emojiId, at its native size, and
 * the elapsed time.
 */
using System.Collections.Generic;
using Tacticsoft;
using UnityEngine;
using UnityEngine.UI;

public class EmojiCellMe : TableViewCell
{
    public Image emojiImage;
    public List<Sprite> emojiList;
    public Text infoText;

    public override void SetData(MChatMsg message)
    {
        // An id outside the list leaves the image's sprite unchanged.
        if (message.emojiId >= 0 && message.emojiId < emojiList.Count)
        {
            emojiImage.overrideSprite = emojiList[message.emojiId];
            emojiImage.SetNativeSize();
        }

        infoText.text = message.createdAt.ElapsedTime();
    }
}
