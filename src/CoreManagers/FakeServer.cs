/*
 * Returns game data built locally rather than fetched: a random 13-card deck, turn 0 and spades as
 * trump.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using BaseClasses;
using SimpleJSON;

namespace CoreManagers {
  // This class is used to simulate the backend responses !

  public class FakeServer : Singleton<FakeServer> {
    public FakeServer() {
    }

    public MDeck CreateDeck()
    {
      MDeck deck= new MDeck();
      for (var i = 0; i < 13; ++i) {
                  // Random.Range with int arguments excludes its upper bound, so suit values run
                  // 1–4 and ranks 2–14. Each card is drawn independently, so the deck can hold
                  // duplicates.
                  deck.AddCard((SPConstants.CardType)UnityEngine.Random.Range(1, 5), UnityEngine.Random.Range(2, 15));
              }
              return deck;
    }
    public int GetTurn()
    {
      return 0;
    }

    public SPConstants.CardType GetTrumpType()
    {
      return SPConstants.CardType.Spades;
    }

  }
}
