/*
 * Runs a pop-up that lists lobby rooms in one TableView and friends in another, acting as the data
 * source for both and telling them apart by the tags set in Start. Start creates two view models
 * whose callbacks both land in ViewModelUpdated or ViewModelDataError, which reload the matching
 * table. Show picks the game-type tab, slides in, starts fetching lobby and friends and starts
 * friend polling, while SlideOut, Hide and QuickPlay stop polling and lobby fetching. A chosen
 * room row feeds QuickPlay and RoomSelectionHandler, and tapping a playing friend asks for
 * GoToTable, whose notification loads the game scene. SceneActivityIndicator moves its object to
 * the end of its sibling list whenever it is enabled.
 */
using System.Collections.Generic;
using Tacticsoft;
using UnityEngine;
using UnityEngine.Events;

using Managers;
using APIs;
using BaseClasses;
using UI;

public class RoomSelectionPopUp : BaseMonoBehaviour, ITableViewDataSource
{
	public TableView TVMain;
	private RoomSelectionViewModel _roomSelectionViewModel;
	public RoomSelectionCell RoomSelectionCell;
	public UnityEngine.UI.Toggle classicToggle;
	public UnityEngine.UI.Toggle auctionToggle;
	public UnityEngine.UI.Text classicText;
	public UnityEngine.UI.Text auctionText;
	public UnityEngine.UI.Text bet;
	public UnityEngine.UI.Text endingPoints;
	public UnityEngine.UI.Text players;
	/// <summary>
	/// Row index into lobby.roomList, not a room id; -1 means nothing chosen, so QuickPlay returns
	/// early and SetSelectedRoomData leaves the labels alone until GetCellForRowInTableView or
	/// DidSelectCell sets it.
	/// </summary>
	private int _selectedRoomIndex = -1;
	
	private SPConstants.GameType _selectedGameType;

	public UnityAction<SPConstants.GameType, int> RoomSelectionHandler;
	/// <summary>
	/// Grey used for the label of the tab that is not selected; white marks the selected one.
	/// </summary>
	private UnityEngine.Color NON_SELECTED_TAB_COLOR = new UnityEngine.Color(0.4117647f, 0.4117647f, 0.4117647f, 255);

	public GameObject noFriendsPNL;
	/// <summary>
	/// LeanTween id that LockUI cancels.
	/// </summary>
	private int _delayedCallId;

	public TableView TVFriends;
	private RoomFriendsViewModel _roomFriendsViewModel;
	/// <summary>
	/// Room and table ids copied from a playing friend's game state just before GoToTable is
	/// requested.
	/// </summary>
	private int _friendRoomId;
	private int _friendTableId;
	public RoomFriendCell RoomFriendCell;
	public UnityAction<string> RoomFriendHandler;

	/// <summary>
	/// Tells ViewModelUpdated which of the two tables to reload.
	/// </summary>
	public enum RoomPopUpUpdateFor
	{
		RoomData,
		FriendData
	};

	new void Awake()
	{
		base.Awake();
		Debug.Log("RoomSelectionPopUp-Awake");
	}

	new void Start()
	{
		base.Start();
		Debug.Log("RoomSelectionPopUp-Start");

		// Every data-source method branches on these tag strings, so they must match the checks
		// exactly; Unity also rejects a tag that is not defined in the project.
		TVMain.dataSource = this;
		TVMain.tag = "TVMain";
		TVFriends.dataSource = this;
		TVFriends.tag = "TVFriends";

		// The view models are ScriptableObjects built at runtime, so OnDestroy destroys them
		// explicitly; both share the same two callbacks.
		_roomSelectionViewModel = ScriptableObject.CreateInstance<RoomSelectionViewModel>();
		_roomSelectionViewModel.ViewModelUpdated = ViewModelUpdated;
		_roomSelectionViewModel.ViewModelDataError = ViewModelDataError;

		_roomFriendsViewModel = ScriptableObject.CreateInstance<RoomFriendsViewModel>();
		_roomFriendsViewModel.ViewModelUpdated = ViewModelUpdated;
		_roomFriendsViewModel.ViewModelDataError = ViewModelDataError;

		SubscribeToNotificationWithSelector(SPConstants.NotificationType.GoToTable, GoToTableReceived);
		SubscribeToNotificationWithSelector(SPConstants.NotificationType.GoToTableError, GoToTableErrorReceived);

	}

	new void Update()
	{
		base.Update();
		// Escape closes the pop-up only while AmIOnTop returns true.
		if (Input.GetKeyDown(KeyCode.Escape) && AmIOnTop())
		{
			SlideOut();
		}
	}

	new void OnDestroy()
	{
		Destroy(_roomSelectionViewModel);
		Destroy(_roomFriendsViewModel);
		base.OnDestroy();
	}

	public void Show(SPConstants.GameType gameType)
	{
		Debug.Log("RoomSelectionPopUp-Show");
		_selectedGameType = gameType;
		// Any game type other than the two handled ones falls to the classic tab and also turns
		// the auction toggle off.
		switch (_selectedGameType)
		{
		case SPConstants.GameType.SpadesTeam:
			classicToggle.isOn = true;
			classicText.color = UnityEngine.Color.white;
			auctionText.color = NON_SELECTED_TAB_COLOR;
			break;
		case SPConstants.GameType.Auction:
			classicText.color = NON_SELECTED_TAB_COLOR;
			auctionToggle.isOn = true;
			auctionText.color = UnityEngine.Color.white;
			break;
		default:
			classicToggle.isOn = true;
			classicText.color = UnityEngine.Color.white;
			auctionToggle.isOn = false;
			auctionText.color = NON_SELECTED_TAB_COLOR;
			break;
		}
		SlideIn();

		// If Show runs before Start has created the view models, nothing is fetched.
		if (_roomSelectionViewModel != null)
		{
			_roomSelectionViewModel.GetLobby();
		}

		if (_roomFriendsViewModel != null)
		{
			_roomFriendsViewModel.GetFriends();
		}
		FriendManager.instance.StartPolling();

		// Registered by object name; SlideOut removes the same name.
		SceneManager.instance.AddToOpenViews(gameObject.name);
	}

	public void SelectClassic()
	{
		_selectedGameType = SPConstants.GameType.SpadesTeam;
		SetSelectedRoomData();
	}

	public void SelectAuction()
	{
		_selectedGameType = SPConstants.GameType.Auction;
		SetSelectedRoomData();
	}

	private void SetSelectedRoomData()
	{
		Debug.Log("RoomSelectionPopUp-SetSelectedRoomData");
		// Needs both a loaded lobby and a selection; for a game type outside the two cases, bet
		// and players update but endingPoints keeps its old text.
		if (_roomSelectionViewModel.isLoaded && _selectedRoomIndex >= 0)
		{
			MRoomData roomData = _roomSelectionViewModel.lobby.roomList[_selectedRoomIndex];
			bet.text = "" + roomData.maxBet;
			players.text = "" + roomData.userCount;
			switch (_selectedGameType)
			{
			case SPConstants.GameType.SpadesTeam:
				endingPoints.text = roomData.spadesTeamMinMaxEnding.ToString();
				classicText.color = UnityEngine.Color.white;
				auctionText.color = NON_SELECTED_TAB_COLOR;
				break;
			case SPConstants.GameType.Auction:
				endingPoints.text = roomData.auctionMinMaxEnding.ToString();
				classicText.color = NON_SELECTED_TAB_COLOR;
				auctionText.color = UnityEngine.Color.white;
				break;
			}
		}
	}

	private void LockUI()
	{
		LeanTween.cancel(_delayedCallId);
	}

	/// <summary>
	/// Stops friend polling and lobby fetching; the friends view model is not stopped here.
	/// </summary>
	public void Hide()
	{
		FriendManager.instance.StopPolling();
		LockUI();
		SendToTop();

		_roomSelectionViewModel.StopFetching();
	}

	/// <summary>
	/// Unregisters the view and posts RemoveBlackBackground before sliding out with Hide.
	/// </summary>
	public void SlideOut()
	{
		SceneManager.instance.RemoveFromOpenViews(gameObject.name);
		NotificationCenter.instance.PostNotification(this, SPConstants.NotificationType.RemoveBlackBackground);
		SlideOut(Hide);
	}

	public void QuickPlay()
	{
		if (_selectedRoomIndex < 0)
		{
			return;
		}
		FriendManager.instance.StopPolling();
		_roomSelectionViewModel.StopFetching();
		// Passes the room's roomId, looked up from the selected row, together with the current
		// game type.
		RoomSelectionHandler(_selectedGameType, _roomSelectionViewModel.lobby.roomList[_selectedRoomIndex].roomId);
		SlideOut(Hide);
	}

	// ##### TableView implementations - Start #####
	public int GetNumberOfRowsForTableView(TableView tableView)
	{
		if (tableView.tag == "TVMain")
		{
			if (_roomSelectionViewModel.isLoaded)
			{
				return _roomSelectionViewModel.lobby.roomList.Count;
			}
		}
		else if (tableView.tag == "TVFriends")
		{
			// As a side effect, noFriendsPNL is shown while friends are not loaded or the list is
			// empty, and hidden otherwise.
			if (_roomFriendsViewModel.isLoaded && _roomFriendsViewModel.friends.Count > 0)
			{
				noFriendsPNL.SetActive(false);
				return _roomFriendsViewModel.friends.Count;
			}
			else
			{
				noFriendsPNL.SetActive(true);
				return 0;
			}
		}
		return 0;
	}

	// for performance to set the height dynamically
	// current height set from the properties of each cell prefab
	public float GetHeightForRowInTableView(TableView tableView, int row)
	{
		// Fixed heights of 80 for rooms and 140 for friends, and 0 before the matching data has
		// loaded.
		if (tableView.tag == "TVMain")
		{
			if (_roomSelectionViewModel.isLoaded)
			{
				return 80;
			}
		}
		else if (tableView.tag == "TVFriends")
		{
			if (_roomFriendsViewModel.isLoaded)
			{
				return 140;
			}
		}
		return 0;
	}


	// setting values for the cells
	public TableViewCell GetCellForRowInTableView(TableView tableView, int row)
	{
		if (tableView.tag == "TVMain")
		{
			RoomSelectionCell cell = TVMain.GetReusableCell(RoomSelectionCell.reuseIdentifier) as RoomSelectionCell;
			if (cell == null)
			{
				cell = Instantiate<RoomSelectionCell>(RoomSelectionCell);
				// The selection callback is wired only on new instances, because reused cells keep
				// it.
				cell.DidSelectCell = DidSelectCell;
			}

			cell.SetData(_roomSelectionViewModel.lobby.roomList[row]);

			// Mark the first or selected cell as selected
			if ((row == 0 && _selectedRoomIndex < 0) || row == _selectedRoomIndex)
			{
				cell.Select();
				_selectedRoomIndex = _selectedRoomIndex < 0 ? 0 : _selectedRoomIndex; // To make sure the first listed room is really selected
			}
			else
			{
				cell.Deselect();
			}

			return cell;
		}
		else if (tableView.tag == "TVFriends")
		{
			RoomFriendCell cell = TVFriends.GetReusableCell(RoomFriendCell.reuseIdentifier) as RoomFriendCell;
			if (cell == null)
			{
				cell = Instantiate<RoomFriendCell>(RoomFriendCell);
			}

			cell.SetData(
					_roomFriendsViewModel.friends[row], 
					_roomFriendsViewModel.friends[row].GameState == null ? false : _roomFriendsViewModel.friends[row].GameState.IsPlaying
				);
			// The callback and row are set on every call because a reused cell may now stand for a
			// different row.
			cell.DidTapCell = DidTapFriendCell;
			cell.row = row;
			return cell;
		}

		return null;
	}


	// Events / Event handlers
	public void DidSelectCell(int selectedRow)
	{
		// The null check covers a previous index that has no cell at that moment.
		RoomSelectionCell prevSelectedCell = (RoomSelectionCell) TVMain.GetCellAtRow(_selectedRoomIndex);
		if (prevSelectedCell != null)
		{
			prevSelectedCell.Deselect();
		}

		_selectedRoomIndex = selectedRow;
		SetSelectedRoomData();
	}

	public void DidTapFriendCell(int friendSelectedRow, bool isInvitable)
	{
		MProfile profile = _roomFriendsViewModel.friends[friendSelectedRow];
		if (isInvitable)
		{
		}
		else
		{
			// Only a friend whose game state says playing is sent to a table; the reply arrives as
			// the GoToTable or GoToTableError notification subscribed in Start.
			if (profile != null && profile.GameState != null && profile.GameState.IsPlaying)
			{
				_friendRoomId = profile.GameState.RoomId;
				_friendTableId = profile.GameState.TableId;
				WSAPI.instance.GoToTable(_friendRoomId, _friendTableId);
			}
		}
	}
	// ##### TableView implementations - End #####



	// View Model implementations - Start
	public void ViewModelUpdated(RoomPopUpUpdateFor updateFor)
	{
		switch (updateFor)
		{
		case RoomPopUpUpdateFor.RoomData:
			TVMain.ReloadData();
			// Runs after the reload so the labels follow whatever selection index is current.
			SetSelectedRoomData();
			break;
		case RoomPopUpUpdateFor.FriendData:
			TVFriends.ReloadData();
			break;
		}
	}

	public void ViewModelDataError()
	{
		// Both tables reload, and the row counts fall back to 0 or the empty-friends panel while
		// isLoaded is false.
		TVMain.ReloadData();
		TVFriends.ReloadData();
	}
	// View Model implementations - End

	public void GoToTableReceived(Notification notification)
	{
		// Show friends table here no need to show options
		SlideOut();
		// The notification data must be an MTable; the game scene gets it with goLastSeat false
		// and an empty card list before loading.
		MTable table = (MTable)notification.Data;
		SceneManager.instance.SetParam(typeof(GameSceneController), "tableData", table);
		SceneManager.instance.SetParam(typeof(GameSceneController), "goLastSeat", false);
		SceneManager.instance.SetParam(typeof(GameSceneController), "availableCards", new List<MCard>());
		SceneManager.instance.GotoGameScene();
	}

	public void GoToTableErrorReceived(Notification notification)
	{

	}

}

/// <summary>
/// Each enable moves this object to the last sibling, which Unity UI draws above its siblings.
/// </summary>
public class SceneActivityIndicator : MonoBehaviour
{
	private void OnEnable()
	{
		transform.SetAsLastSibling();
	}

}
