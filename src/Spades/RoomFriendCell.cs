/*
 * Fills one table cell with a friend's details. Online friends show an avatar, name, coins and
 * bet; offline friends show only an invite button. Tapping the cell and pressing invite both raise
 * DidTapCell with the same row and false, so the listener cannot tell them apart.
 */
using UnityEngine;
using UnityEngine.UI;
using Tacticsoft;

public class RoomFriendCell: TableViewCell {
    public UnityEngine.Events.UnityAction<int, bool> DidTapCell;
    public int row;

	public AvatarLoader avatarLoader;
    public Text friendName;
    public Text coin;
    public Text betValue;
    public GameObject PNLInGameOnly;
	public Button BTNInvite;

	public void SetData(MProfile friendProfile, bool isOnline) {
	    PNLInGameOnly.SetActive(true);
	    
	    
	    PNLInGameOnly.SetActive(isOnline);
		BTNInvite.gameObject.SetActive(!isOnline);
	    
	    // For offline friends the texts keep earlier values, hidden with the panel.
	    if(isOnline) {
		    avatarLoader.SetProfile(friendProfile, true);
			friendName.text = friendProfile.Name;
			coin.text = friendProfile.Coin.FormatTR();
			betValue.text = friendProfile.GameState.Bet.FormatTR();
	    }
    }
    
    public void TapCell() {	
		// DidTapCell must be assigned first, or this throws.
		DidTapCell.Invoke(row,false);
    }
    public void Invite()
    {
	    DidTapCell.Invoke(row,false); 
    }
}
