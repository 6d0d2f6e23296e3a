/*
 * Holds references to score texts for players P1–P4 (bid, made, round bags) and teams T1–T2 (round
 * points, total bags, total points). Nothing here writes to them.
 */
using UnityEngine;
using UnityEngine.UI;
using BaseClasses;

public class SpadesTeamScores : MonoBehaviour
{
	public Text TXTP1Bid;
	public Text TXTP1Made;
	public Text TXTP1RoundBags;
	public Text TXTP2Bid;
	public Text TXTP2Made;
	public Text TXTP2RoundBags;
	public Text TXTP3Bid;
	public Text TXTP3Made;
	public Text TXTP3RoundBags;
	public Text TXTP4Bid;
	public Text TXTP4Made;
	public Text TXTP4RoundBags;
	public Text TXTT1RoundPoints;
	public Text TXTT1TotalBags;
	public Text TXTT1TotalPoints;
	public Text TXTT2RoundPoints;
	public Text TXTT2TotalBags;
	public Text TXTT2TotalPoints;

	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{

	}
}
