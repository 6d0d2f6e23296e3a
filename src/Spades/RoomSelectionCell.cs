/*
 * Shows one room name in a selectable table cell. Select and Deselect switch font size, text
 * colour and background. A tap selects an unselected cell and reports the room's index through
 * DidSelectCell. Because the cell never deselects itself, its owner must call Deselect on the
 * previously chosen cell.
 */
using UnityEngine;
using UnityEngine.UI;
using BaseClasses;
using CoreManagers;
using Tacticsoft;

public class RoomSelectionCell : TableViewCell {

    private MRoomData _roomData;

	public Text roomName;

	public UnityEngine.Events.UnityAction<int> DidSelectCell;
	
	private static int _nonSelectedFontSize = 44;
	private static int _selectedFontSize = 50;

	private bool _isSelected;
	


	public void SetData(MRoomData roomData) {
		_roomData = roomData;
		
		roomName.text = Singleton<LocalizationManager>.instance.GetLocalizedValue(roomData.roomName);
    }

	public void Deselect() {
		_isSelected = false;
		roomName.fontSize = _nonSelectedFontSize;
		roomName.color = Color.white;
        // Unselected cells get a solid black background; selected ones get a dark grey (29, 29,
        // 27).
        GetComponent<Image>().color = new Color32(0, 0, 0, 255);
	}
	
	public void Select()
	{
		_isSelected = true;
		roomName.fontSize = _selectedFontSize;
		roomName.color = new Color(0.8745098f, 0.5882353f, 0.18039216f, 255f);
		GetComponent<Image> ().color = new Color32 (29, 29, 27, 255);
	}

	public void DidTapCell() {
		// Tapping the cell that is already selected raises no event.
		if(_isSelected) return;
        
		Select ();

		DidSelectCell.Invoke(_roomData.index);
	}
}
