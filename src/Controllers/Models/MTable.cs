/*
 * Mirrors the full state of a card table as a mutable model that Map fills from a JSON object,
 * either through the constructor or again through SetData when fresh data arrives. Scalars come
 * straight from the token or through SharedTransformers. Nested values become MPot, MCard,
 * MTableSeats and MProfile objects, plus lists for rounds, tricks, used cards, deck and users.
 * Each map builds new lists, so references taken from an earlier map are not updated. The
 * remaining methods look up or edit entries in Users by profile Id.
 */
using static SPConstants;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

[System.Serializable]
public class MTable : BaseModel
{
    public MTable()
    {
    }

    public MTable(JToken tableDataJT)
    {
        Map(tableDataJT);
    }

    public int Id { get; set; }
    public int RoomId { get; set; }
    public int Bet { get; set; }
    public MPot Pot { get; set; }
    public MPot LastPot { get; set; }
    public int Status { get; set; }
    public string Owner { get; set; }
    public int Dealer { get; set; }
    public int Turn { get; set; }
    public int Vault { get; set; }
    public MCard Sign { get; set; }
    public GameType GameType;
    public MTableSeats TableSeats { get; set; }
    public List<MCard> Deck { get; set; }
    public List<MProfile> Users { get; set; }
    public int DeckCardCount { get; set; }
    public long UpdatedAt { get; set; }
    public int XPFactor { get; set; }
    public bool IsVip { get; set; }
    public int Trick { get; set; }
    public List<MCard> TrickCards { get; set; }
    public List<MCard> UsedCards { get; set; }
    public List<List<MRoundScore>> RoundScores { get; set; }
    public bool IsSpadesBroken { get; set; }
    public int Trump { get; set; }
    public int MaxBid { get; set; }
    public int Round { get; set; }
    public int MinEnding { get; set; }
    public int MaxEnding { get; set; }

    /// <summary>
    /// MemberwiseClone copies fields shallowly, so the clone shares its lists, pot, seats and card
    /// objects with the original. Removing a user from one through RemoveUser therefore also
    /// removes it from the other.
    /// </summary>
    public MTable Clone()
    {
        return (MTable)MemberwiseClone();
    }

    public override void SetData(JToken tableDataJT)
    {
        Map(tableDataJT);
    }

    public void Map(JToken tableDataJT)
    {
        JObject jo = tableDataJT.Value<JObject>();
        Id = jo.Value<int>("id");
        XPFactor = jo.Value<int>("xp_factor");
        RoomId = jo.Value<int>("room_id");
        Bet = jo.Value<int>("bet");
        MaxBid = jo.Value<int>("max_bid");
        Pot = new MPot(jo.Value<JToken>("pot"));
        LastPot = jo.Value<JToken>("last_pot").TransformUndefinedToBaseModel<MPot>();
        Status = SharedTransformers.TransformStatus(jo.Value<string>("status"));
        RoomId = jo.Value<int>("room_id");
        Owner = SharedTransformers.TransformString(jo.Value<string>("owner"));
        Dealer = jo.Value<int>("dealer");
        Sign = jo.Value<JToken>("sign").TransformUndefinedToBaseModel<MCard>();
        Turn = jo.Value<int>("turn");
        Round = jo.Value<int>("round");
        Trump = jo.Value<int>("trump");
        Vault = jo.Value<int>("vault");
        DeckCardCount = jo.Value<int>("deck_card_count");
        UpdatedAt = SharedTransformers.TransformLong(jo.Value<JValue>("updated_at"));
        IsVip = jo.Value<bool>("is_vip");
        IsSpadesBroken = jo.Value<bool>("spades_broken");
        Trick = jo.Value<int>("trick");
        GameType = SharedTransformers.TransformGameType(jo.Value<string>("game_type"));
        MinEnding = jo.Value<int>("min_ending");
        MaxEnding = jo.Value<int>("max_ending");
        // Each row of round_scores becomes one inner list. The inner loop reads indices 0 to 3, so
        // every row must hold at least four entries, and only the first four are kept. For
        // example, two rows give a RoundScores.Count of 2, with four scores in each.
        RoundScores = new List<List<MRoundScore>>();
        JArray jarray = jo.Value<JArray>("round_scores");
        for (int i = 0; i < jarray.Count; i++)
        {
            List<MRoundScore> scores = new List<MRoundScore>();
            for (int j = 0; j < 4; j++)
            {
                scores.Add(jarray[i][j].Value<JToken>().TransformUndefinedToBaseModel<MRoundScore>());
            }
            RoundScores.Add(scores);
        }

        // Trick cards and used cards are kept in the order received, with one entry per array
        // element.
        TrickCards = new List<MCard>();
        JArray tarray = jo.Value<JArray>("trick_cards");
        for (int i = 0; i < tarray.Count; i++)
        {
            TrickCards.Add(tarray[i].Value<JToken>().TransformUndefinedToBaseModel<MCard>());
        }
        UsedCards = new List<MCard>();
        JArray jarray_used = jo.Value<JArray>("used_cards");
        for (int i = 0; i < jarray_used.Count; i++)
        {
            UsedCards.Add(jarray_used[i].Value<JToken>().TransformUndefinedToBaseModel<MCard>());
        }

        // Seats are replaced only when the key is present. If it is missing on a later SetData,
        // TableSeats keeps the value from the previous map.
        if (jo.Value<JObject>("seats") != null)
        {
            TableSeats = new MTableSeats(jo.Value<JObject>("seats"));
        }
        // A missing deck or users array yields an empty list rather than null, so after Map,
        // callers such as GetUsers can iterate without a null check.
        var deckRes = jo.Value<JArray>("deck");
        if (deckRes == null)
        {
            Deck = new List<MCard>();
        }
        else
        {
            Deck = new List<MCard>();
            for (int i = 0; i < deckRes.Count; i++)
            {
                Deck.Add(new MCard(deckRes[i]));
            }
        }
        var usersRes = jo.Value<JArray>("users");
        if (usersRes == null) {
            Users = new List<MProfile>();
        } else {
            Users = new List<MProfile>(usersRes.Count);
            for (int i = 0; i < usersRes.Count; i++) {
                Users.Add(new MProfile(usersRes[i]));
            }
        }
    }

    /// <summary>
    /// Returns a new list holding the same elements as Users, so adding or removing entries in the
    /// result leaves Users unchanged.
    /// </summary>
    public List<MProfile> GetUsers()
    {
        List<MProfile> users = new List<MProfile>();
        foreach (var user in Users)
        {
            users.Add(user);
        }
        return users;
    }

    /// <summary>
    /// Removes only the first profile whose Id matches; an unknown id leaves Users unchanged.
    /// </summary>
    public void RemoveUser(string userId)
    {
        for (int i = 0; i < Users.Count; i++)
        {
            if (Users[i].Id == userId)
            {
                Users.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// Sets Coin on the first matching profile only; if nothing matches, nothing changes.
    /// </summary>
    public void UpdateCoinInUsers(string userId, int coin)
    {
        for (int i = 0; i < Users.Count; i++)
        {
            if (Users[i].Id == userId)
            {
                Users[i].Coin = coin;
                break;
            }
        }
    }

    public void UpdateSelectedItemInUsers(string userId, MItem item)
    {
        for (int i = 0; i < Users.Count; i++)
        {
            if (Users[i].Id == userId)
            {
                // Items in the Card category go to the profile's Card slot; every other category
                // replaces SelectedItem.
                switch (item.category)
                {
                    case ItemCategory.Card:
                        Users[i].Card = item;
                        break;
                    default:
                        Users[i].SelectedItem = item;
                        break;
                }
                break;
            }
        }
    }
}
