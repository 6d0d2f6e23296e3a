/*
 * Shows one chat message in a balloon and then removes it. SetData hides both the text and the
 * emoji child, shows the one that matches the message type, activates the balloon and schedules
 * its own destruction showTime seconds later. The two flip methods mirror only the background, so
 * the balloon can point toward a seat on either side.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// A table chat message shown for a while over its sender's seat: the text, the quick message or the emoji.
public class PlayerChatBalloon : MonoBehaviour
{
    public Transform balloonBackground;
    public Text messageText;
    public Image emojiImage;
    public List<Sprite> emojiList;
    public float showTime = 3f;

    /// <summary>
    /// Id of the pending destroy call, kept so OnDestroy can cancel it.
    /// </summary>
    private int _delayedCallId;

    /// <summary>
    /// Indexed by the message's msgId, with the same keys in the same order as MessageCellMe uses,
    /// so id 1 shows kHi in both places.
    /// </summary>
    private static readonly string[] QuickMessages = new string[6] {
        "kCongrats",
        "kHi",
        "kThanks",
        "kQuickPlease",
        "kGoodLuck",
        "kWellPlayed"
    };

    private void OnDestroy () {
        // Stops the scheduled Destroy from running on a balloon that is already gone.
        LeanTween.cancel (_delayedCallId);
    }

    public void SetData (MChatMsg message) {
        messageText.gameObject.SetActive (false);
        emojiImage.gameObject.SetActive (false);

        if (message.type == SPConstants.MessageType.Emoji) {
            // An id outside emojiList shows nothing, but the balloon still appears and times out.
            if (message.emojiId >= 0 && message.emojiId < emojiList.Count) {
                emojiImage.overrideSprite = emojiList[message.emojiId];
                emojiImage.SetNativeSize ();
                emojiImage.gameObject.SetActive (true);
            }
        } else if (message.type == SPConstants.MessageType.QuickMessage) {
            if (message.msgId >= 0 && message.msgId < QuickMessages.Length) {
                messageText.text = LocalizationManager.instance.GetLocalizedValue (QuickMessages[message.msgId]);
                messageText.gameObject.SetActive (true);
            }
        } else {
            messageText.text = message.body;
            messageText.gameObject.SetActive (true);
        }

        gameObject.SetActive (true);
        _delayedCallId = LeanTween.delayedCall (showTime, () => {
            // The balloon may have been destroyed before the delay ends.
            if (this == null || gameObject == null) {
                return;
            }
            Destroy (gameObject);
        }).id;
    }

    // the balloon's tail points the other way; the text stays readable
    public void FlipHorizontal () {
        var scale = balloonBackground.localScale;
        // A second call negates the scale back and undoes the flip.
        balloonBackground.localScale = new Vector3 (-scale.x, scale.y, scale.z);
    }

    public void FlipVertical () {
        var scale = balloonBackground.localScale;
        balloonBackground.localScale = new Vector3 (scale.x, -scale.y, scale.z);
    }
}
