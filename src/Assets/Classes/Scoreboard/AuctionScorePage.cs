using UnityEngine;
using UnityEngine.UI;

// One round's page of the Auction score board: each player's bid, tricks made, round points and total points.
public class AuctionScorePage : MonoBehaviour
{
	/// <summary>
	/// Assigned in the Inspector. There are four players, and each has the same four texts in the
	/// same order.
	/// </summary>
	public Text TXTP1Bid;
	public Text TXTP1Made;
	public Text TXTP1RoundPoints;
	public Text TXTP1TotalPoints;
	public Text TXTP2Bid;
	public Text TXTP2Made;
	public Text TXTP2RoundPoints;
	public Text TXTP2TotalPoints;
	public Text TXTP3Bid;
	public Text TXTP3Made;
	public Text TXTP3RoundPoints;
	public Text TXTP3TotalPoints;
	public Text TXTP4Bid;
	public Text TXTP4Made;
	public Text TXTP4RoundPoints;
	public Text TXTP4TotalPoints;
}
