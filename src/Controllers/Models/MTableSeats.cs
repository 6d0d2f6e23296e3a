/*
 * Holds the four players at a table, filled from a JSON object whose keys "0" to "3" name the
 * seats, and answers seat questions about the local player. Lookups scan the seats from 0 to 3 and
 * use IsMe to find the local player. SortForTeam and SortForAuction turn the seats into display
 * orders that start from the local player or from the winning side; in the team case each seat is
 * paired with its entry from a list of round scores. SortForTeam keeps the last list it built and
 * returns it when it meets an empty seat before finding the local player.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

[System.Serializable]
public class MTableSeats : BaseModel
{
    public MPlayer Seat0;
    public MPlayer Seat1;
    public MPlayer Seat2;
    public MPlayer Seat3;

    /// <summary>
    /// Holds the last list built by SortForTeam. It stays null until a list has been built, and a
    /// returned cached list still carries the round scores passed to the call that built it.
    /// </summary>
    private List<MPlayerWithScores> _cachedSortedList;

    public MTableSeats()
    {
    }

    public MTableSeats(JToken seatsDataJT)
    {
        Map(seatsDataJT);
    }

    /// <summary>
    /// Refreshes this same instance through Map, so all four seat fields are overwritten on each
    /// update.
    /// </summary>
    public override void SetData(JToken seatsDataJT)
    {
        Map(seatsDataJT);
    }

    public void Map(JToken seatsDataJT)
    {
        // Each seat is read by its string key, so the JSON must be an object keyed "0" to "3".
        // Whatever TransformUndefinedToBaseModel returns for a key is stored as it is.
        JObject jo = seatsDataJT.Value<JObject>();
        Seat0 = jo.Value<JToken>("0").TransformUndefinedToBaseModel<MPlayer>();
        Seat1 = jo.Value<JToken>("1").TransformUndefinedToBaseModel<MPlayer>();
        Seat2 = jo.Value<JToken>("2").TransformUndefinedToBaseModel<MPlayer>();
        Seat3 = jo.Value<JToken>("3").TransformUndefinedToBaseModel<MPlayer>();
    }

    /// <summary>
    /// Compares userId with the id of each occupied seat and skips empty seats, so a null userId
    /// matches only an occupied seat whose id is also null.
    /// </summary>
    public bool HasSeat(string userId)
    {
        if (Seat0 != null && Seat0.id == userId)
        {
            return true;
        }
        if (Seat1 != null && Seat1.id == userId)
        {
            return true;
        }
        if (Seat2 != null && Seat2.id == userId)
        {
            return true;
        }
        if (Seat3 != null && Seat3.id == userId)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the first seat, in order 0 to 3, whose player reports IsMe, or null when no seat
    /// does.
    /// </summary>
    public MPlayer GetMySeat()
    {
        if (Seat0 != null && Seat0.IsMe())
        {
            return Seat0;
        }
        else if (Seat1 != null && Seat1.IsMe())
        {
            return Seat1;
        }
        else if (Seat2 != null && Seat2.IsMe())
        {
            return Seat2;
        }
        else if (Seat3 != null && Seat3.IsMe())
        {
            return Seat3;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Looks up the seat's score first and then attaches the player. A seat number outside 0 to 3
    /// leaves player null but still carries any score found for that number.
    /// </summary>
    public MPlayerWithScores GetPlayerBySeat(int seat, List<MRoundScore> roundScores)
    {
        MPlayerWithScores playerWithScore = new MPlayerWithScores();
        playerWithScore.roundScore = GetScores(seat, roundScores);
        if (seat == 0)
        {
            playerWithScore.player = Seat0;
        }
        else if (seat == 1)
        {
            playerWithScore.player = Seat1;
        }
        else if (seat == 2)
        {
            playerWithScore.player = Seat2;
        }
        else if (seat == 3)
        {
            playerWithScore.player = Seat3;
        }
        return playerWithScore;
    }

    /// <summary>
    /// Scans the list and returns the first score whose seat matches, so later duplicates are
    /// ignored. Returns null when the seat has no entry.
    /// </summary>
    private MRoundScore GetScores(int seat, List<MRoundScore> roundScores)
    {
        for (int i = 0; i < roundScores.Count; i++)
        {
            if (roundScores[i].seat == seat)
            {
                return roundScores[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Orders the table as the local player, then the partner across the table (seat + 2 mod 4),
    /// then the other pair; for example, my seat 1 gives 1, 3, 0, 2. Seats are checked in order,
    /// and an empty seat met before the local player is found returns the cached list instead.
    /// </summary>
    public List<MPlayerWithScores> SortForTeam(List<MRoundScore> roundScores)
    {
        List<MPlayerWithScores> newList = new List<MPlayerWithScores>();
        if (Seat0 != null && Seat0.IsMe())
        {
            newList.Add(GetPlayerBySeat(0, roundScores));
            newList.Add(GetPlayerBySeat(2, roundScores));
            newList.Add(GetPlayerBySeat(1, roundScores));
            newList.Add(GetPlayerBySeat(3, roundScores));
            _cachedSortedList = newList;
            return newList;
        }
        else if (Seat0 == null)
        {
            return _cachedSortedList;
        }
        else if (Seat1 != null && Seat1.IsMe())
        {
            newList.Add(GetPlayerBySeat(1, roundScores));
            newList.Add(GetPlayerBySeat(3, roundScores));
            newList.Add(GetPlayerBySeat(0, roundScores));
            newList.Add(GetPlayerBySeat(2, roundScores));
            _cachedSortedList = newList;
            return newList;
        }
        else if (Seat1 == null)
        {
            return _cachedSortedList;
        }
        else if (Seat2 != null && Seat2.IsMe())
        {
            newList.Add(GetPlayerBySeat(2, roundScores));
            newList.Add(GetPlayerBySeat(0, roundScores));
            newList.Add(GetPlayerBySeat(1, roundScores));
            newList.Add(GetPlayerBySeat(3, roundScores));
            _cachedSortedList = newList;
            return newList;
        }
        else if (Seat2 == null)
        {
            return _cachedSortedList;
        }
        else if (Seat3 != null && Seat3.IsMe())
        {
            newList.Add(GetPlayerBySeat(3, roundScores));
            newList.Add(GetPlayerBySeat(1, roundScores));
            newList.Add(GetPlayerBySeat(0, roundScores));
            newList.Add(GetPlayerBySeat(2, roundScores));
            _cachedSortedList = newList;
            return newList;
        }
        else if (Seat3 == null)
        {
            return _cachedSortedList;
        }
        else
        {
            // All four seats are filled but none is the local player, so seat 0's view is used and
            // cached.
            newList.Add(GetPlayerBySeat(0, roundScores));
            newList.Add(GetPlayerBySeat(2, roundScores));
            newList.Add(GetPlayerBySeat(1, roundScores));
            newList.Add(GetPlayerBySeat(3, roundScores));
            _cachedSortedList = newList;
            return newList;
        }
    }

    /// <summary>
    /// Puts the winning side's seat first. If the local player is the winner, the rest follow in
    /// rising seat order from the winner, wrapping after 3. Otherwise the local player comes second
    /// and the remaining two follow on from the local seat, skipping the winner; for example,
    /// winner 1 with my seat 3 gives 1, 3, 0, 2. A WinnerSide outside 0 to 3 matches no case and
    /// leaves the list empty.
    /// </summary>
    public List<MPlayer> SortForAuction(MGameOverData god)
    {
        List<MPlayer> newList = new List<MPlayer>();

        switch (god.WinnerSide)
        {
            case 0:
                if (Seat0.IsMe())
                {
                    newList.Add(Seat0);
                    newList.Add(Seat1);
                    newList.Add(Seat2);
                    newList.Add(Seat3);
                }
                else
                {
                    newList.Add(Seat0);
                    if (Seat1.IsMe())
                    {
                        newList.Add(Seat1);
                        newList.Add(Seat2);
                        newList.Add(Seat3);
                    }
                    else if (Seat2.IsMe())
                    {
                        newList.Add(Seat2);
                        newList.Add(Seat3);
                        newList.Add(Seat1);
                    }
                    else
                    {
                        // Reached when neither Seat1 nor Seat2 reports IsMe, so Seat3 is placed as
                        // the local player without checking it.
                        newList.Add(Seat3);
                        newList.Add(Seat1);
                        newList.Add(Seat2);
                    }
                }
                break;
            case 1:
                if (Seat1.IsMe())
                {
                    newList.Add(Seat1);
                    newList.Add(Seat2);
                    newList.Add(Seat3);
                    newList.Add(Seat0);
                }
                else
                {
                    newList.Add(Seat1);
                    if (Seat2.IsMe())
                    {
                        newList.Add(Seat2);
                        newList.Add(Seat3);
                        newList.Add(Seat0);
                    }
                    else if (Seat3.IsMe())
                    {
                        newList.Add(Seat3);
                        newList.Add(Seat0);
                        newList.Add(Seat2);
                    }
                    else
                    {
                        newList.Add(Seat0);
                        newList.Add(Seat2);
                        newList.Add(Seat3);
                    }
                }
                break;
            case 2:
                if (Seat2.IsMe())
                {
                    newList.Add(Seat2);
                    newList.Add(Seat3);
                    newList.Add(Seat0);
                    newList.Add(Seat1);
                }
                else
                {
                    newList.Add(Seat2);
                    if (Seat3.IsMe())
                    {
                        newList.Add(Seat3);
                        newList.Add(Seat0);
                        newList.Add(Seat1);
                    }
                    else if (Seat0.IsMe())
                    {
                        newList.Add(Seat0);
                        newList.Add(Seat1);
                        newList.Add(Seat3);
                    }
                    else
                    {
                        newList.Add(Seat1);
                        newList.Add(Seat3);
                        newList.Add(Seat0);
                    }
                }
                break;
            case 3:
                if (Seat3.IsMe())
                {
                    newList.Add(Seat3);
                    newList.Add(Seat0);
                    newList.Add(Seat1);
                    newList.Add(Seat2);
                }
                else
                {
                    newList.Add(Seat3);
                    if (Seat0.IsMe())
                    {
                        newList.Add(Seat0);
                        newList.Add(Seat1);
                        newList.Add(Seat2);
                    }
                    else if (Seat1.IsMe())
                    {
                        newList.Add(Seat1);
                        newList.Add(Seat2);
                        newList.Add(Seat0);
                    }
                    else
                    {
                        newList.Add(Seat2);
                        newList.Add(Seat0);
                        newList.Add(Seat1);
                    }
                }
                break;
        }

        return newList;
    }
}
