/*
 * Shows a spades team score board with one page per round. Each Show rebuilds every page from
 * RoundScores and then opens the last page, while avatars, VIP badges and names are filled only on
 * the first successful Show. CacheTable keeps a clone that Show uses in place of its argument
 * until ClearTableCache. Awake hides the board, and Hide posts RemoveBlackBackground, which also
 * happens during Awake. ScoreBoardModel pairs a profile with a round score.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UI.Pagination;

using Managers;
using BaseClasses;

public class ScoreBoardPopUp : BaseMonoBehaviour
{
	public PagedRect pagination;
	public Page pageTemplate;

	public AvatarLoader P1AvatarLoader;
	public AvatarLoader P2AvatarLoader;
	public AvatarLoader P3AvatarLoader;
	public AvatarLoader P4AvatarLoader;
	
	public Image p1VIPBadge;
	public Image p2VIPBadge;
	public Image p3VIPBadge;
	public Image p4VIPBadge;

	public Text TXTP1Name;
	public Text TXTP2Name;
	public Text TXTP3Name;
	public Text TXTP4Name;

	/// <summary>
	/// Once true, the header is never refreshed, even when a later Show is given a different table.
	/// </summary>
	private bool _avatarSet = false;

	private List<ScoreBoardModel> _cachedSortedSeats;
	private List<List<ScoreBoardModel>> _history;

	/// <summary>
	/// When set, Show uses this instead of the table passed in.
	/// </summary>
	private MTable _cachedTable;

	new void Awake()
	{
		base.Awake();
		_history = new List<List<ScoreBoardModel>>();
		// The board starts inactive.
		Hide();
	}

	public void CacheTable(MTable table)
	{
		_cachedTable = table.Clone();
	}

	public void ClearTableCache()
	{
		_cachedTable = null;
	}

	public void Show(MTable table)
	{
		// The null and empty-rounds checks look at the argument, not the cache, and return before
		// anything slides in.
		if (table == null)
			return;

		if (table.RoundScores.Count == 0)
		{
			return;
		}

		SlideIn();
		gameObject.SetActive(true);

		//If the table cache is here then use a copy of that
		if (_cachedTable != null)
		{
			table = _cachedTable;
		}


		// The header order comes from the first round's sort; the code indexes four entries and
		// expects them to be there.
		List<MPlayerWithScores> sortedList = table.TableSeats.SortForTeam(table.RoundScores[0]);

		// set the images and names once
		if (!_avatarSet)
		{
			P1AvatarLoader.SetProfile(sortedList[0].player.profile, true);
			P2AvatarLoader.SetProfile(sortedList[1].player.profile, true);
			P3AvatarLoader.SetProfile(sortedList[2].player.profile, true);
			P4AvatarLoader.SetProfile(sortedList[3].player.profile, true);

			p1VIPBadge.enabled = sortedList[0].player.profile.isVip;
			p2VIPBadge.enabled = sortedList[1].player.profile.isVip;
			p3VIPBadge.enabled = sortedList[2].player.profile.isVip;
			p4VIPBadge.enabled = sortedList[3].player.profile.isVip;

			// Show the name in the score board
			TXTP1Name.text = sortedList[0].player.profile.Name.ToUpperTR().Truncate(12);
			TXTP2Name.text = sortedList[1].player.profile.Name.ToUpperTR().Truncate(12);
			TXTP3Name.text = sortedList[2].player.profile.Name.ToUpperTR().Truncate(12);
			TXTP4Name.text = sortedList[3].player.profile.Name.ToUpperTR().Truncate(12);
			_avatarSet = true;
		}

		// Old pages are removed first so repeated Show calls do not pile up duplicates; pages are
		// named Page0, Page1 and so on by round.
		pagination.RemoveAllPages(true);
		for(int i = 0; i < table.RoundScores.Count; i++)
		{
			Page page = Instantiate(pageTemplate);
			page.name = "Page" + i;
			pagination.AddPage(page);

			SpadesTeamScores pageSpadesScore = page.gameObject.GetComponent<SpadesTeamScores>();
			// Sorted again for each round so the rows follow that round's scores.
			sortedList = table.TableSeats.SortForTeam(table.RoundScores[i]);

			// A negative bid is shown as "00".
			pageSpadesScore.TXTP1Bid.text = sortedList[0].roundScore.bid < 0 ? "00" : sortedList[0].roundScore.bid.FormatTR();
			pageSpadesScore.TXTP2Bid.text = sortedList[1].roundScore.bid < 0 ? "00" : sortedList[1].roundScore.bid.FormatTR();
			pageSpadesScore.TXTP3Bid.text = sortedList[2].roundScore.bid < 0 ? "00" : sortedList[2].roundScore.bid.FormatTR();
			pageSpadesScore.TXTP4Bid.text = sortedList[3].roundScore.bid < 0 ? "00" : sortedList[3].roundScore.bid.FormatTR();


			pageSpadesScore.TXTP1Made.text = sortedList[0].roundScore.made.FormatTR();
			pageSpadesScore.TXTP2Made.text = sortedList[1].roundScore.made.FormatTR();
			pageSpadesScore.TXTP3Made.text = sortedList[2].roundScore.made.FormatTR();
			pageSpadesScore.TXTP4Made.text = sortedList[3].roundScore.made.FormatTR();

			pageSpadesScore.TXTP1RoundBags.text = sortedList[0].roundScore.bag.FormatTR();
			pageSpadesScore.TXTP2RoundBags.text = sortedList[1].roundScore.bag.FormatTR();
			pageSpadesScore.TXTP3RoundBags.text = sortedList[2].roundScore.bag.FormatTR();
			pageSpadesScore.TXTP4RoundBags.text = sortedList[3].roundScore.bag.FormatTR();

			// Team rows read only positions 0 and 2, so those entries must carry the team's round
			// points, total bags and total points.
			pageSpadesScore.TXTT1RoundPoints.text = sortedList[0].roundScore.roundScore.FormatTR();
			pageSpadesScore.TXTT2RoundPoints.text = sortedList[2].roundScore.roundScore.FormatTR();

			pageSpadesScore.TXTT1TotalBags.text = sortedList[0].roundScore.totalBag.FormatTR();
			pageSpadesScore.TXTT2TotalBags.text = sortedList[2].roundScore.totalBag.FormatTR();

			pageSpadesScore.TXTT1TotalPoints.text = sortedList[0].roundScore.totalScore.FormatTR();
			pageSpadesScore.TXTT2TotalPoints.text = sortedList[2].roundScore.totalScore.FormatTR();
		}
		// Opens on the most recent round.
		pagination.ShowLastPage();
	}

	public void Hide()
	{
		SendToTopCenter();
		gameObject.SetActive(false);
		NotificationCenter.instance.PostNotification(this, SPConstants.NotificationType.RemoveBlackBackground);
	}

	public void SlideOut()
	{
		SlideOut(Hide);
	}
}

/// <summary>
/// Pairs one profile with one round score; the board's _history field holds lists of these.
/// </summary>
public class ScoreBoardModel
{
	public MProfile profile;
	public MRoundScore roundScore;

	public ScoreBoardModel(MProfile profile, MRoundScore roundScore)
	{
		this.profile = profile;
		this.roundScore = roundScore;
	}
}
