/*
 * Fills a row of profile cells from a list: every cell is hidden first, then each non-null profile
 * shows the cell at its index.
 */
using System.Collections.Generic;
using UnityEngine;

using Tacticsoft;

public class CommunityCell : TableViewCell
{

	public CommunitySingleCell[] cells;

	public override void SetData(List<MProfile> profiles)
	{
		Clear();
		gameObject.SetActive(true);
		for (int i = 0; i < profiles.Count; i++)
		{
			if (profiles[i] != null)
			{
				cells[i].SetData(profiles[i]);
			}
		}
	}

	private void Clear()
	{
		foreach (CommunitySingleCell cell in cells)
		{
			cell.gameObject.SetActive(false);
		}
	}

}
