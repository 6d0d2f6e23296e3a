/*
 * Shows an auction score board with one page per round and per-player bids, made tricks, round
 * points and totals, without bags. Show rebuilds all pages on each call and opens the last one.
 * Header avatars, VIP badges and names are filled only the first time. A clone stored by
 * CacheTable replaces the argument until ClearTableCache. Awake hides the board.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UI.Pagination;

using Managers;
using BaseClasses;

public class ScoreBoardPopUpAuction : BaseMonoBehaviour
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
	/// Once true, later Show calls keep the first header even for another table.
	/// </summary>
	private bool _avatarSet = false;

	/// <summary>
	/// Set by CacheTable and used by Show in place of its argument.
	/// </summary>
	private MTable _cachedTable;

	new void Awake()
	{
		base.Awake();
		// The board starts inactive, and Hide also posts RemoveBlackBackground.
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
		if (table == null)
			return;

		// Checked on the argument before the cache swap; with no rounds, nothing slides in.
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


		// The header order comes from the first round's sort, and the code expects four entries.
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

		// Clearing first keeps repeated Show calls from adding duplicate pages.
		pagination.RemoveAllPages(true);
		for(int i = 0; i < table.RoundScores.Count; i++)
		{
			Page page = Instantiate(pageTemplate);
			page.name = "Page" + i;
			pagination.AddPage(page);

			AuctionScorePage pageAuctionScore = page.gameObject.GetComponent<AuctionScorePage>();
			// Each round is sorted on its own, so the rows follow that round.
			sortedList = table.TableSeats.SortForTeam(table.RoundScores[i]);

			// A negative bid shows the localized "kPass" text instead of a number.
			pageAuctionScore.TXTP1Bid.text = sortedList[0].roundScore.bid < 0 ? Singleton<LocalizationManager>.instance.GetLocalizedValue("kPass") : sortedList[0].roundScore.bid.FormatTR();
			pageAuctionScore.TXTP2Bid.text = sortedList[1].roundScore.bid < 0 ? Singleton<LocalizationManager>.instance.GetLocalizedValue("kPass") : sortedList[1].roundScore.bid.FormatTR();
			pageAuctionScore.TXTP3Bid.text = sortedList[2].roundScore.bid < 0 ? Singleton<LocalizationManager>.instance.GetLocalizedValue("kPass") : sortedList[2].roundScore.bid.FormatTR();
			pageAuctionScore.TXTP4Bid.text = sortedList[3].roundScore.bid < 0 ? Singleton<LocalizationManager>.instance.GetLocalizedValue("kPass") : sortedList[3].roundScore.bid.FormatTR();


			pageAuctionScore.TXTP1Made.text = sortedList[0].roundScore.made.FormatTR();
			pageAuctionScore.TXTP2Made.text = sortedList[1].roundScore.made.FormatTR();
			pageAuctionScore.TXTP3Made.text = sortedList[2].roundScore.made.FormatTR();
			pageAuctionScore.TXTP4Made.text = sortedList[3].roundScore.made.FormatTR();

			// Unlike the team board, points are shown per player for all four positions.
			pageAuctionScore.TXTP1RoundPoints.text = sortedList[0].roundScore.roundScore.FormatTR();
			pageAuctionScore.TXTP2RoundPoints.text = sortedList[1].roundScore.roundScore.FormatTR();
			pageAuctionScore.TXTP3RoundPoints.text = sortedList[2].roundScore.roundScore.FormatTR();
			pageAuctionScore.TXTP4RoundPoints.text = sortedList[3].roundScore.roundScore.FormatTR();

			pageAuctionScore.TXTP1TotalPoints.text = sortedList[0].roundScore.totalScore.FormatTR();
			pageAuctionScore.TXTP2TotalPoints.text = sortedList[1].roundScore.totalScore.FormatTR();
			pageAuctionScore.TXTP3TotalPoints.text = sortedList[2].roundScore.totalScore.FormatTR();
			pageAuctionScore.TXTP4TotalPoints.text = sortedList[3].roundScore.totalScore.FormatTR();
		}
		// Opens on the latest round.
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
