using System.Collections.Generic;
using CoreManagers;
using UnityEngine;
using UnityEngine.UI;

// The remaining cards page of the cards panel: the 52 cards by suit (1 clubs, 2 diamonds, 3 hearts, 4 spades) and
// value (2 to 14, the ace), made from cardTemplate; the cards already played are dimmed.
public class PlayedCards : MonoBehaviour {
    public Image cardTemplate;
    public Transform cardsContainer;
    public Color playedColor = new Color(1f, 1f, 1f, 0.3f);

    private Dictionary<string, Image> _cardImages;

    public void Reset() {
        CreateCards();
        foreach (Image image in _cardImages.Values) {
            image.color = Color.white;
        }
    }

    /// <summary>
    /// Only dims cards; cards dimmed earlier stay dimmed until Reset. Null entries and names with
    /// no image are skipped.
    /// </summary>
    public void MarkCardsAsPlayed(List<MCard> usedCards) {
        CreateCards();
        if (usedCards == null) return;
        for (int i = 0; i < usedCards.Count; i++) {
            if (usedCards[i] == null) continue;
            Image image;
            if (_cardImages.TryGetValue(CardName((int) usedCards[i].type, usedCards[i].value), out image)) {
                image.color = playedColor;
            }
        }
    }

    /// <summary>
    /// Builds the 52 images once. Later calls return at once, so Reset and MarkCardsAsPlayed can
    /// both call it first.
    /// </summary>
    void CreateCards() {
        if (_cardImages != null) return;
        _cardImages = new Dictionary<string, Image>();
        // The template stays hidden so only its clones show.
        cardTemplate.gameObject.SetActive(false);
        for (int type = (int) SPConstants.CardType.Clubs; type <= (int) SPConstants.CardType.Spades; type++) {
            for (int value = 2; value <= 14; value++) {
                string cardName = CardName(type, value);
                Image image = Instantiate(cardTemplate, cardsContainer, false);
                image.sprite = AssetBundleManager.instance.GetSprite(cardName);
                image.gameObject.name = cardName;
                image.gameObject.SetActive(true);
                _cardImages[cardName] = image;
            }
        }
    }

    // the name of the card's sprite, as Card uses it
    static string CardName(int type, int value) {
        return type + "_" + value;
    }
}
