/*
 * Fills a team score header with each team's total score and bag count, read from the last entry
 * of the table's round scores after every label is reset to zero.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BaseClasses;

public class SpadesTeamScoreHeader : BaseMonoBehaviour
{
    public Text t1Score;
    public Text t1Bag;
    public Text t2Score;
    public Text t2Bag;
    public void UpdateScore(MTable table)
    {
        // Resetting first means a null table, or one with no rounds yet, leaves all four labels at
        // zero.
        Reset();
        if (table == null)
        {
            return;
        }
        if (table.RoundScores.Count == 0)
        {
            return;
        }

        //score
        List<MPlayerWithScores> players = table.TableSeats.SortForTeam(table.RoundScores[table.RoundScores.Count-1]);
        // Positions 0 and 2 of the list from SortForTeam give the first and second team's totals,
        // so that list must hold at least three players.
        t1Score.text = (players[0].roundScore.totalScore).FormatTR();
        t2Score.text = (players[2].roundScore.totalScore).FormatTR();

        //bag
        t1Bag.text = "X " + (players[0].roundScore.totalBag).FormatTR();
        t2Bag.text = "X " + (players[2].roundScore.totalBag).FormatTR();
    }

    public void Reset()
    {
        t1Score.text = "0";
        t2Score.text = "0";
        t1Bag.text = "X 0";
        t2Bag.text = "X 0";
    }
}
