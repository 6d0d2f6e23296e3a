/*
 * Pairs a player with a round score in one public-field holder; the empty constructor leaves both
 * fields null.
 */
using UnityEngine; 

public class MPlayerWithScores
{
    public MPlayer player;
    public MRoundScore roundScore;

    public MPlayerWithScores () {}
    public MPlayerWithScores (MPlayer player, MRoundScore roundScore)
    {
        this.player = player;
        this.roundScore = roundScore;
    }
}
