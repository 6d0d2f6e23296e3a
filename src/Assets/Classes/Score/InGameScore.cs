using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using BaseClasses;

// The Spades team score during a round: each player's bid and tricks made so far, and the teams' total points and
// bags after the rounds played. P1 is me, P2 my partner, P3 and P4 the other team (as on the score board).
public class InGameScore : BaseMonoBehaviour
{
	public Text TXTP1Name;
	public Text TXTP2Name;
	public Text TXTP3Name;
	public Text TXTP4Name;

	public Text TXTP1Bid;
	public Text TXTP2Bid;
	public Text TXTP3Bid;
	public Text TXTP4Bid;

	public Text TXTP1Made;
	public Text TXTP2Made;
	public Text TXTP3Made;
	public Text TXTP4Made;

	public Text TXTT1TotalPoints;
	public Text TXTT1TotalBags;
	public Text TXTT2TotalPoints;
	public Text TXTT2TotalBags;

	new void Awake()
	{
		base.Awake();
		Hide();
	}

	public void Show(MTable table)
	{
		if (table == null || table.TableSeats == null)
			return;

		List<MRoundScore> lastScores = table.RoundScores.Count > 0 ? table.RoundScores[table.RoundScores.Count - 1] : new List<MRoundScore>();
		List<MPlayerWithScores> sortedList = table.TableSeats.SortForTeam(lastScores);
		if (sortedList == null)
			return;

		SetPlayer(sortedList[0], TXTP1Name, TXTP1Bid, TXTP1Made);
		SetPlayer(sortedList[1], TXTP2Name, TXTP2Bid, TXTP2Made);
		SetPlayer(sortedList[2], TXTP3Name, TXTP3Bid, TXTP3Made);
		SetPlayer(sortedList[3], TXTP4Name, TXTP4Bid, TXTP4Made);

		TXTT1TotalPoints.text = sortedList[0].roundScore == null ? "0" : sortedList[0].roundScore.totalScore.FormatTR();
		TXTT1TotalBags.text = sortedList[0].roundScore == null ? "0" : sortedList[0].roundScore.totalBag.FormatTR();
		TXTT2TotalPoints.text = sortedList[2].roundScore == null ? "0" : sortedList[2].roundScore.totalScore.FormatTR();
		TXTT2TotalBags.text = sortedList[2].roundScore == null ? "0" : sortedList[2].roundScore.totalBag.FormatTR();

		SlideIn();
		gameObject.SetActive(true);
	}

	void SetPlayer(MPlayerWithScores playerWithScores, Text nameText, Text bidText, Text madeText)
	{
		MPlayer player = playerWithScores.player;
		if (player == null)
		{
			nameText.text = string.Empty;
			bidText.text = "-";
			madeText.text = "-";
			return;
		}

		nameText.text = player.profile.Name.ToUpperTR().Truncate(12);
		// -10: no bid yet this round, below 0: blind nil
		bidText.text = player.bid == -10 ? "-" : player.bid < 0 ? "00" : player.bid.FormatTR();
		madeText.text = player.made.FormatTR();
	}

	public void Hide()
	{
		SendToTopCenter();
		gameObject.SetActive(false);
	}

	public void SlideOut()
	{
		SlideOut(Hide);
	}
}
