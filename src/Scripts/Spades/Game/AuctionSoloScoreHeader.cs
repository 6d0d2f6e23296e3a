using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BaseClasses;

// The Auction's total points of each player after the rounds played: p1 is me, then the others in the order of
// the score board.
public class AuctionSoloScoreHeader : BaseMonoBehaviour
{
    public Text p1Score;
    public Text p2Score;
    public Text p3Score;
    public Text p4Score;

    public void UpdateScore(MTable table)
    {
        // Reset first, so every early return leaves all four scores at "0".
        Reset();
        if (table == null)
        {
            return;
        }
        if (table.RoundScores.Count == 0)
        {
            return;
        }

        // Uses the last round's scores.
        List<MPlayerWithScores> players = table.TableSeats.SortForTeam(table.RoundScores[table.RoundScores.Count-1]);
        if (players == null)
        {
            return;
        }
        // Expects at least four players; fewer would throw here.
        p1Score.text = TotalScore(players[0]);
        p2Score.text = TotalScore(players[1]);
        p3Score.text = TotalScore(players[2]);
        p4Score.text = TotalScore(players[3]);
    }

    string TotalScore(MPlayerWithScores player)
    {
        return player.roundScore == null ? "0" : (player.roundScore.totalScore).FormatTR();
    }

    public void Reset()
    {
        p1Score.text = "0";
        p2Score.text = "0";
        p3Score.text = "0";
        p4Score.text = "0";
    }
}
