using System.Collections.Generic;
using CoreManagers;
using UnityEngine;
using UnityEngine.UI;

// The last trick page of the cards panel: the card each side played.
public class LastTrick : MonoBehaviour {
    public Image southCard;
    public Image westCard;
    public Image northCard;
    public Image eastCard;

    // lastTrickCards by side: 0 south (me), 1 west, 2 north, 3 east; null where no card was played
    public void SetData(List<MCard> lastTrickCards) {
        SetCard(southCard, lastTrickCards, 0);
        SetCard(westCard, lastTrickCards, 1);
        SetCard(northCard, lastTrickCards, 2);
        SetCard(eastCard, lastTrickCards, 3);
    }

    void SetCard(Image cardImage, List<MCard> cards, int side) {
        // A null list, or one shorter than four, hides the missing sides.
        MCard card = (cards != null && side < cards.Count) ? cards[side] : null;
        cardImage.gameObject.SetActive(card != null);
        if (card == null) return;
        // The sprite name is type number then value, e.g. type 3 value 12 gives "3_12".
        cardImage.sprite = AssetBundleManager.instance.GetSprite((int) card.type + "_" + card.value);
    }
}
