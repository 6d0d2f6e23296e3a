/*
 * Ordered list of cards built with AddCard. GetCards returns the internal list itself, so changes
 * made by callers alter the deck.
 */
using System.Collections.Generic;
using UnityEngine;

public class MDeck 
{
    #region Private Variables
    private List<MCard> _mCards = new List<MCard>();
    #endregion

    #region Properties
    public int totalCardCount
    {
        get { return _mCards.Count; }
    }



    #endregion
    #region Public Methods
    public void AddCard(SPConstants.CardType type, int value)
    {
        _mCards.Add(new MCard(type, value));
    }

    public MCard GetCardByIndex(int index)
    {
        return _mCards[index];
    }

    public List<MCard> GetCards()
    {
        return _mCards;
    }

    public List<MCard> GetRandomSubDeck()
    {
        List<MCard> _resultsMCards = new List<MCard>();
        // The int Random.Range excludes the maximum, so with 5 cards the length is 1 to 4. The
        // result clones the first cards in order rather than picking them at random.
        int _length = Random.Range(1, _mCards.Count);

        for (int i = 0; i < _length; i++)
        {
            _resultsMCards.Add(_mCards[i].Clone());
        }
        return _resultsMCards;
    }
    #endregion
}
