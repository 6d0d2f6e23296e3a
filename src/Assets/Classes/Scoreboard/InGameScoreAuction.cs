/*
 * Fills the Auction score panel's four rows from a table. The seats are ordered by SortForTeam
 * against the latest round's scores, and each row gets that player's name, bid, tricks made and
 * own total points; unlike the Spades panel, there are no team totals. Show slides the panel in
 * and activates it, and Hide moves it to the top center and deactivates it. Awake calls Hide, so
 * the panel stays hidden until the first Show.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using BaseClasses;

// The Auction score during a round: each player's bid and tricks made so far, and their total points after the
// rounds played. P1 is me, then the others in the order of the score board.
public class InGameScoreAuction : BaseMonoBehaviour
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

	public Text TXTP1TotalPoints;
	public Text TXTP2TotalPoints;
	public Text TXTP3TotalPoints;
	public Text TXTP4TotalPoints;

	new void Awake()
	{
		base.Awake();
		Hide();
	}

	public void Show(MTable table)
	{
		if (table == null || table.TableSeats == null)
			return;

		// With no round played yet an empty list is passed, so every roundScore is null and each
		// total reads "0".
		List<MRoundScore> lastScores = table.RoundScores.Count > 0 ? table.RoundScores[table.RoundScores.Count - 1] : new List<MRoundScore>();
		List<MPlayerWithScores> sortedList = table.TableSeats.SortForTeam(lastScores);
		if (sortedList == null)
			return;

		SetPlayer(sortedList[0], TXTP1Name, TXTP1Bid, TXTP1Made, TXTP1TotalPoints);
		SetPlayer(sortedList[1], TXTP2Name, TXTP2Bid, TXTP2Made, TXTP2TotalPoints);
		SetPlayer(sortedList[2], TXTP3Name, TXTP3Bid, TXTP3Made, TXTP3TotalPoints);
		SetPlayer(sortedList[3], TXTP4Name, TXTP4Bid, TXTP4Made, TXTP4TotalPoints);

		SlideIn();
		gameObject.SetActive(true);
	}

	void SetPlayer(MPlayerWithScores playerWithScores, Text nameText, Text bidText, Text madeText, Text totalPointsText)
	{
		// The total is written before the empty-seat check, so a seat without a player still shows
		// its score or "0".
		totalPointsText.text = playerWithScores.roundScore == null ? "0" : playerWithScores.roundScore.totalScore.FormatTR();

		MPlayer player = playerWithScores.player;
		if (player == null)
		{
			nameText.text = string.Empty;
			bidText.text = "-";
			madeText.text = "-";
			return;
		}

		nameText.text = player.profile.Name.ToUpperTR().Truncate(12);
		// -10: no bid yet this round, below 0: pass
		bidText.text = player.bid == -10 ? "-" : player.bid < 0 ? Singleton<LocalizationManager>.instance.GetLocalizedValue("kPass") : player.bid.FormatTR();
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
