/*
 * Shows a slide-in panel that lists private chat sessions or the messages of one session in a
 * TableView, with this class as the table's data source. A PrivateChatSessionsManager created in
 * Awake holds sessions and messages and calls back into the panel; each callback acts only when
 * _viewState matches the list it updates. Requests go out through WSAPI, and results return
 * through those callbacks, which replace _dataSource and reload the table. SetParticipant, a
 * GetPrivateMessages notification from a session cell, SetupForMainScene or ShowChatSessions
 * choose the state, then UpdateUI resets the controls and requests fresh data. Update slides the
 * panel out on an outside click and pages in older messages when the list is scrolled near its
 * top.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using APIs;
using BaseClasses;
using CoreManagers;
using Tacticsoft;

public class PrivateChatPanel : BaseMonoBehaviour, ITableViewDataSource
{
	public GameObject emojiPanel;
	public GameObject chatInputPanel;
	public GameObject privateChatHeader;
	public GameObject firstSessionPanel;
	public InputFieldExtension inputText;
	public Text participantNameText;
	public TableView tableView;
	public RectTransform containerRT;
	public Toggle blockUserToggle;
	public Button deleteSessionButton;
	public List<Button> emojiButtons;
	public Text alertText;
	public ScrollRect scrollRect;
	public GameObject noMessageText;
	public VerticalLayoutGroup MessageLayout;

	public MessageCellTheir messageCellTheirs;
	public MessageCellMe messageCellMe;
	public EmojiCellTheir emojiCellTheirs;
	public EmojiCellMe emojiCellMe;
	public ChatSessionCell chatSessionCell;

	private PrivateChatSessionsManager _privateChatManager;
	private MProfile _participant;

	/// <summary>
	/// Rows shown by the table: MChatMsg items in message state, MChatSession items in sessions
	/// state; it is replaced as a whole, never edited in place.
	/// </summary>
	private IList _dataSource = new ArrayList();

	/// <summary>
	/// LeanTween ids of the slide-out and slide-in moves, kept so CancelTweens can stop one before
	/// the other starts.
	/// </summary>
	private int _tweenId1;
	private int _tweenId2;
	private RectTransform _rt;

	/// <summary>
	/// Every callback and every data-source method checks this before casting rows, so it must
	/// match what _dataSource holds.
	/// </summary>
	private SPConstants.GameChatPanelState _viewState;

	/// <summary>
	/// Saved when older messages are requested, applied once by the next messages reload, then
	/// reset to 0, the bottom of the list.
	/// </summary>
	private float _scrollPositionForOlderPrivateChatMessages;

	protected override void Awake()
	{
		base.Awake();

		if(noMessageText != null) noMessageText.SetActive(false);
		Hide();
		_rt = GetComponent<RectTransform>();

		// The manager is a ScriptableObject instance owned by this panel and destroyed in
		// OnDestroy.
		_privateChatManager = ScriptableObject.CreateInstance<PrivateChatSessionsManager>();
		_privateChatManager.OnPrivateChatMessagesUpdatedHandler = OnPrivateChatMessagesUpdatedHandler;
		_privateChatManager.OnPrivateChatSessionsUpdatedHandler = OnPrivateChatSessionsUpdatedHandler;
		_privateChatManager.OnUserBlockedHandler = OnUserBlockedHandler;
		_privateChatManager.OnUserUnblockedHandler = OnUserUnblockedHandler;
		_privateChatManager.ChatSessionInfoHandler = ChatSessionInfoHandler;
		_privateChatManager.ChatSessionDeletedHandler = ChatSessionDeletedHandler;
		_privateChatManager.WakeUp();

		tableView.dataSource = this;

		// Session cells post this notification to open their session here.
		SubscribeToNotificationWithSelector(SPConstants.NotificationType.GetPrivateMessages, GetPrivateMessagesHandler);
	}

	public void SetParticipant(MProfile participant)
	{
		_participant = participant;
		_privateChatManager.participant = _participant;

		// SetState maps by number, so this relies on the enum's underlying values matching its
		// cases 0 to 3.
		SetState((int)SPConstants.GameChatPanelState.PrivateChatMessages);
		UpdateUI();
	}

	public void SetupForMainScene()
	{
		_participant = null;
		_privateChatManager.participant = null;

		_viewState = SPConstants.GameChatPanelState.PrivateChatSessions;
		UpdateUI();
	}

	protected override void Start()
	{
		base.Start();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		Destroy(_privateChatManager);
	}
	
	protected override void Update()
	{
		base.Update();

		// A left click outside the panel's rect closes it, and is repeated on every such click
		// even while a slide is running.
		if(gameObject.activeInHierarchy && Input.GetMouseButtonDown(0) && !RectTransformUtility.RectangleContainsScreenPoint(_rt, Input.mousePosition))
		{
			SlideOut();
		}

		// Older messages are paged by the manager's beforeMessageId cursor; clearing
		// canLoadOlderMessages before the request stops Update from sending it again each frame.
		if(_viewState == SPConstants.GameChatPanelState.PrivateChatMessages && _privateChatManager != null && !string.IsNullOrEmpty(_privateChatManager.beforeMessageId) && _privateChatManager.participant != null && _privateChatManager.canLoadOlderMessages)
		{
			// For example, a position of 0.95 (near the top) triggers the request, and 0.95 is
			// restored after the reload.
			if(scrollRect.verticalNormalizedPosition > 0.9f)
			{
				_scrollPositionForOlderPrivateChatMessages = scrollRect.verticalNormalizedPosition;
				_privateChatManager.canLoadOlderMessages = false;
				WSAPI.instance.GetChatSessionMessages(_privateChatManager.participant.Id, _privateChatManager.beforeMessageId);
			}
		}
	}

	private void ChatSessionDeletedHandler()
	{
		ShowChatSessions();
	}

	/// <summary>
	/// Rows become the manager's messages, the saved paging position is restored, and later updates
	/// scroll to the bottom.
	/// </summary>
	private void OnPrivateChatMessagesUpdatedHandler(List<MChatMsg> messages)
	{
		if(_viewState == SPConstants.GameChatPanelState.PrivateChatMessages)
		{
			_dataSource = new ArrayList();
			_dataSource = _privateChatManager.GetMessages();

			ReloadData(_scrollPositionForOlderPrivateChatMessages);
			_scrollPositionForOlderPrivateChatMessages = 0f;
		}
	}

	/// <summary>
	/// Rows become the manager's sessions, the list is scrolled to the bottom, and the no-message
	/// text shows only when there are none.
	/// </summary>
	private void OnPrivateChatSessionsUpdatedHandler(List<MChatSession> sessions)
	{
		if(_viewState == SPConstants.GameChatPanelState.PrivateChatSessions)
		{
			_dataSource = new ArrayList();
			_dataSource = _privateChatManager.GetSessions();

			ReloadData(0);

			if(noMessageText != null)
			{
				noMessageText.SetActive(_dataSource.Count == 0);
			}
		}
	}

	/// <summary>
	/// Acts only for the current participant in message view, showing the toggle that
	/// BlockUnblockUser hid and matching its state.
	/// </summary>
	private void OnUserBlockedHandler(string userId)
	{
		if(_viewState == SPConstants.GameChatPanelState.PrivateChatMessages && _participant != null && _participant.Id == userId)
		{
			blockUserToggle.gameObject.SetActive(true);
			blockUserToggle.isOn = true;
		}
	}

	private void OnUserUnblockedHandler(string userId)
	{
		if(_viewState == SPConstants.GameChatPanelState.PrivateChatMessages && _participant != null && _participant.Id == userId)
		{
			blockUserToggle.gameObject.SetActive(true);
			blockUserToggle.isOn = false;
		}
	}

	/// <summary>
	/// With canChat "ok", the reason picks the input panel or the first-session accept/reject
	/// panel, with unknown reasons treated as an open session; newest messages then load with an
	/// empty cursor. With "error", input is hidden and an upper-case alert and info message are
	/// shown; only waiting_opponent_response, same_table and blocked still load the history, and
	/// unlisted reasons leave the alert empty. Any other canChat value does nothing.
	/// </summary>
	private void ChatSessionInfoHandler(MChatSessionInfo csi)
	{
		if(_viewState == SPConstants.GameChatPanelState.PrivateChatMessages)
		{
			if(csi.canChat == "ok")
			{
				switch(csi.reason)
				{
					case "new_session":
					case "existing_session":
					case "accepted_session":
						chatInputPanel.SetActive(true);
						firstSessionPanel.SetActive(false);
						EnableEmojiPanel();
					break;
					case "reply_to_continue":
						chatInputPanel.SetActive(false);
						firstSessionPanel.SetActive(true);
						DisableEmojiPanel();
					break;
					default:
						chatInputPanel.SetActive(true);
						firstSessionPanel.SetActive(false);
						EnableEmojiPanel();
					break;
				}

				WSAPI.instance.GetChatSessionMessages(_participant.Id, string.Empty);
			}
			else if(csi.canChat == "error")
			{
				chatInputPanel.SetActive(false);

				switch(csi.reason)
				{
					case "participant_not_found":
						alertText.text = LocalizationManager.instance.GetLocalizedValue("kChatErrorParticipantNotFound").ToUpper();
						InfoMessageManager.instance.DisplayInfoMessage(LocalizationManager.instance.GetLocalizedValue("kChatErrorParticipantNotFound"), SPConstants.InfoMessageType.PrivateChatError);
					break;
					case "waiting_opponent_response":
						alertText.text = LocalizationManager.instance.GetLocalizedValue("kChatErrorWaitingOpponentResponse").ToUpper();
						InfoMessageManager.instance.DisplayInfoMessage(LocalizationManager.instance.GetLocalizedValue("kChatErrorWaitingOpponentResponse"), SPConstants.InfoMessageType.PrivateChatError);
						WSAPI.instance.GetChatSessionMessages(_participant.Id, string.Empty);
					break;
					case "insufficient_xp":
						alertText.text = LocalizationManager.instance.GetLocalizedValue("kChatErrorInsufficientXp", ConfigManager.instance.minLevelForPrivateChat).ToUpper();
						InfoMessageManager.instance.DisplayInfoMessage(LocalizationManager.instance.GetLocalizedValue("kChatErrorInsufficientXp", ConfigManager.instance.minLevelForPrivateChat), SPConstants.InfoMessageType.PrivateChatError);
					break;
					case "same_table":
						alertText.text = LocalizationManager.instance.GetLocalizedValue("kChatErrorSameTable").ToUpper();
						InfoMessageManager.instance.DisplayInfoMessage(LocalizationManager.instance.GetLocalizedValue("kChatErrorSameTable"), SPConstants.InfoMessageType.PrivateChatError);
						WSAPI.instance.GetChatSessionMessages(_participant.Id, string.Empty);
					break;
					case "daily_active_session_limit_reached":
						alertText.text = LocalizationManager.instance.GetLocalizedValue("kChatErrorDailyActiveSessionLimitReached", ConfigManager.instance.dailyActiveSessionLimit).ToUpper();
						InfoMessageManager.instance.DisplayInfoMessage(LocalizationManager.instance.GetLocalizedValue("kChatErrorDailyActiveSessionLimitReached", ConfigManager.instance.dailyActiveSessionLimit), SPConstants.InfoMessageType.PrivateChatError);
					break;
					case "blocked":
						alertText.text = LocalizationManager.instance.GetLocalizedValue("kChatErrorBlocked").ToUpper();
						InfoMessageManager.instance.DisplayInfoMessage(LocalizationManager.instance.GetLocalizedValue("kChatErrorBlocked"), SPConstants.InfoMessageType.PrivateChatError);
						WSAPI.instance.GetChatSessionMessages(_participant.Id, string.Empty);
					break;
					case "not_vip":
						alertText.text = LocalizationManager.instance.GetLocalizedValue("kChatErrorNotVip").ToUpper();
						InfoMessageManager.instance.DisplayInfoMessage(LocalizationManager.instance.GetLocalizedValue("kChatErrorNotVip"), SPConstants.InfoMessageType.PrivateChatError);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Ignored outside message view.
	/// </summary>
	public void SendEmoji(int emojiId)
	{
		if(_viewState == SPConstants.GameChatPanelState.PrivateChatMessages)
		{
			WSAPI.instance.SendPrivateEmoji(_participant.Id, emojiId);
		}
	}

	/// <summary>
	/// Whitespace-only input is dropped and the field kept; otherwise the field is cleared before
	/// the state check, so text typed outside message view is lost.
	/// </summary>
	public void SendMessage()
	{
		var str = inputText.text.Trim();

		if(string.IsNullOrEmpty(str))
		{
			return;
		}

		inputText.text = string.Empty;

		if(_viewState == SPConstants.GameChatPanelState.PrivateChatMessages)
		{
			WSAPI.instance.SendPrivateMessage(_participant.Id, str);
		}
	}

	/// <summary>
	/// The choice follows ProfileViewModel's blocked list, not the toggle. The toggle is hidden
	/// while the request runs and shown again after 3 seconds whether or not a block callback
	/// arrived; the null checks skip this if the panel was destroyed meanwhile.
	/// </summary>
	public void BlockUnblockUser()
	{
		blockUserToggle.gameObject.SetActive(false);

		if(!ProfileViewModel.instance.blockedUsers.Contains(_participant.Id))
		{
			WSAPI.instance.BlockUser(_participant.Id);
		}
		else
		{
			WSAPI.instance.UnblockUser(_participant.Id);
		}

		LeanTween.delayedCall(3, () => {
			if((this == null) || (gameObject == null)) {
				return;
			}

			blockUserToggle.gameObject.SetActive(true);
		});
	}

	/// <summary>
	/// The server's deletion reaches ChatSessionDeletedHandler, which returns to the session list.
	/// </summary>
	public void DeleteSession()
	{
		WSAPI.instance.DeleteChatSession(_participant.Id);
	}

	public void ShowChatSessions()
	{
		SetState((int)SPConstants.GameChatPanelState.PrivateChatSessions);
		_participant = null;
		UpdateUI();
	}

	/// <summary>
	/// Panels switch at once, without waiting for a reply to the accept request.
	/// </summary>
	public void AcceptChatRequest()
	{
		WSAPI.instance.AcceptChatSession(_participant.Id);
		firstSessionPanel.SetActive(false);
		chatInputPanel.SetActive(true);
		EnableEmojiPanel();
	}

	/// <summary>
	/// Rejecting uses the same server delete as DeleteSession.
	/// </summary>
	public void RejectChatRequest()
	{
		WSAPI.instance.DeleteChatSession(_participant.Id);
	}

	public void Show()
	{
		SlideIn();
	}

	/// <summary>
	/// Maps 0 to 3 onto the four view states; any other value falls back to TableChat.
	/// </summary>
	private void SetState(int selectedIndex)
	{
		switch(selectedIndex)
		{
			case 0:
				_viewState = SPConstants.GameChatPanelState.TableChat;
			break;
			case 1:
				_viewState = SPConstants.GameChatPanelState.PrivateChatSessions;
			break;
			case 2:
				_viewState = SPConstants.GameChatPanelState.Spectators;
			break;
			case 3:
				_viewState = SPConstants.GameChatPanelState.PrivateChatMessages;
			break;
			default:
				_viewState = SPConstants.GameChatPanelState.TableChat;
			break;
		}
	}

	/// <summary>
	/// Everything is hidden and the emoji buttons dimmed first, then only what the state needs is
	/// shown; emoji buttons are enabled only for a VIP user in message view. Sessions use a
	/// container of 870 by 980 at y -105, messages 712 by 930 at y -173. Rows come from the
	/// manager's cached list until the requested data arrives through a callback. Message view
	/// needs a non-null _participant; TableChat and Spectators leave the table empty.
	/// </summary>
	private void UpdateUI()
	{
		emojiPanel.SetActive(false);
		chatInputPanel.SetActive(false);
		privateChatHeader.SetActive(false);
		firstSessionPanel.SetActive(false);

		if(noMessageText != null)
		{
			noMessageText.SetActive(false);
		}

		DisableEmojiPanel();

		alertText.text = string.Empty;

		emojiPanel.SetActive(_viewState == SPConstants.GameChatPanelState.PrivateChatMessages);

		if(_viewState == SPConstants.GameChatPanelState.PrivateChatMessages && ProfileViewModel.instance.myProfile.isVip)
		{
			EnableEmojiPanel();
		}

		privateChatHeader.SetActive(_viewState == SPConstants.GameChatPanelState.PrivateChatMessages);

		_dataSource = new ArrayList();

		containerRT.localPosition = new Vector2(containerRT.localPosition.x, -105);

		if(_viewState == SPConstants.GameChatPanelState.PrivateChatSessions)
		{
			WSAPI.instance.GetChatSessions();
			_dataSource = _privateChatManager.GetSessions();
			containerRT.sizeDelta = new Vector2(870, 980);
		}
		else if(_viewState == SPConstants.GameChatPanelState.PrivateChatMessages)
		{
			WSAPI.instance.GetChatSessionInfo(_participant.Id);
			_dataSource = _privateChatManager.GetMessages();
			containerRT.sizeDelta = new Vector2(712, 930);
			containerRT.localPosition = new Vector2(containerRT.localPosition.x, -173);
			participantNameText.text = _participant.Name.ToUpperTR();
			blockUserToggle.isOn = ProfileViewModel.instance.blockedUsers.Contains(_participant.Id);
		}

		ReloadData(-1);
	}

	/// <summary>
	/// CrossFadeAlpha fades to full opacity over 0.1 seconds, ignoring the time scale.
	/// </summary>
	private void EnableEmojiPanel()
	{
		foreach(var emojiButton in emojiButtons)
		{
			emojiButton.enabled = true;
			emojiButton.image.CrossFadeAlpha(1, 0.1f, true);
		}
	}

	/// <summary>
	/// Buttons stop taking clicks and fade to half opacity.
	/// </summary>
	private void DisableEmojiPanel()
	{
		foreach(var emojiButton in emojiButtons)
		{
			emojiButton.enabled = false;
			emojiButton.image.CrossFadeAlpha(0.5f, 0.1f, true);
		}
	}

	/// <summary>
	/// Each newline-split line counts 1, plus length / 22 in integer division when longer than 22;
	/// counts above 5 lose one, then 3 are taken off, floored at 0. Height is padding * 2 + perLine
	/// * lines * 2. A 100-character single line from the other side gives 1 + 4 = 5, then 2, so 240
	/// + 284 = 524; a 50-character line from me gives 3, then 0, so 220. Emoji and quick messages
	/// stay at 240 and sessions at 200.
	/// </summary>
	private float GetHeightOfRow(int row)
	{
		var lineCount = 0;
		var paddingSize = 120;
		var characterPerLine = 71;

		if(_viewState == SPConstants.GameChatPanelState.PrivateChatMessages)
		{
			var message = (MChatMsg)_dataSource[row];

			if(message.type == SPConstants.MessageType.Message)
			{
				if(message.fromMe)
				{
					characterPerLine = 61;
					paddingSize = 110;
				}

				var lines = message.body.Split('\n');

				if(lines.Length > 0)
				{
					for(var line = 0; line < lines.Length; line++)
					{
						lineCount++;
						if(lines[line].Length > 22)
						{
							lineCount += Mathf.FloorToInt((lines[line].Length / 22));
						}
					}
				}
				else
				{
					lineCount = Mathf.FloorToInt((message.body.Length / 22));
				}

				if(lineCount > 5)
				{
					lineCount--;
				}

				lineCount -= 3;
				
				if(lineCount < 0)
				{
					lineCount = 0;
				}
			}
		}
		else if(_viewState == SPConstants.GameChatPanelState.PrivateChatSessions)
		{
			paddingSize = 100;
		}

		return (paddingSize * 2) + (characterPerLine * lineCount * 2);
	}

	/// <summary>
	/// Quick messages share the text cells; message types other than text, quick message and emoji
	/// give null.
	/// </summary>
	private TableViewCell GetPrefabByRow(int row)
	{
		if(_viewState == SPConstants.GameChatPanelState.PrivateChatSessions)
		{
			return chatSessionCell;
		}
		else
		{
			var message = (MChatMsg)_dataSource[row];

			if(message.type == SPConstants.MessageType.Message || message.type == SPConstants.MessageType.QuickMessage)
			{
				if(message.fromMe)
				{
					return messageCellMe;
				}
				else
				{
					return messageCellTheirs;
				}
			}
			else if(message.type == SPConstants.MessageType.Emoji)
			{
				if(message.fromMe)
				{
					return emojiCellMe;
				}
				else
				{
					return emojiCellTheirs;
				}
			}
			else
			{
				return null;
			}
		}
	}

	private void CancelTweens()
	{
		LeanTween.cancel(_tweenId1);
		LeanTween.cancel(_tweenId2);
	}

	/// <summary>
	/// Parks the panel at the screen's top-right corner and deactivates it.
	/// </summary>
	private void Hide()
	{
		transform.position = new Vector3(Screen.width, Screen.height);
		gameObject.SetActive(false);
	}

	/// <summary>
	/// The target x is Screen.width minus the rect width times scale times Screen.width / 1920,
	/// minus 5; with width 900, scale 1 and a 1280-pixel screen that is 1280 - 605 = 675.
	/// </summary>
	private void SlideIn()
	{
		CancelTweens();

		gameObject.SetActive(true);
		_tweenId2 = LeanTween.move(gameObject, new Vector2(Screen.width - (((_rt.sizeDelta.x * _rt.localScale.x) * (Screen.width / 1920f)) + 5), Screen.height - 5), 0.3f).setEaseInQuad().id;
	}

	/// <summary>
	/// Moves the panel to x = Screen.width, then hides it when the tween completes unless the panel
	/// was destroyed.
	/// </summary>
	public void SlideOut()
	{
		CancelTweens();

		_tweenId1 = LeanTween.move(gameObject, new Vector2(Screen.width, Screen.height - 5), 0.3f).setEaseOutQuad().setOnComplete(() => {
			if((this == null) || (gameObject == null)) {
				return;
			}
			
			Hide();
		}).id;
	}
	
	#region ITableViewDataSource Implementation
	public int GetNumberOfRowsForTableView(TableView tableView)
	{
		return _dataSource.Count;
	}
	
	public float GetHeightForRowInTableView(TableView tableView, int row)
	{
		return GetHeightOfRow(row);
	}
	
	/// <summary>
	/// A cell is reused by the prefab's reuseIdentifier or else instantiated, then given the row
	/// cast to the type of the current state.
	/// </summary>
	public TableViewCell GetCellForRowInTableView(TableView tableView, int row)
	{
		var prefab = GetPrefabByRow(row);

		var cell = tableView.GetReusableCell(prefab.reuseIdentifier);
		if(cell == null)
		{
			cell = Instantiate(prefab);
		}

		if(_viewState == SPConstants.GameChatPanelState.PrivateChatMessages)
		{
			cell.SetData((MChatMsg)_dataSource[row]);
		}
		else if(_viewState == SPConstants.GameChatPanelState.PrivateChatSessions)
		{
			cell.SetData((MChatSession)_dataSource[row]);
		}

		return cell;
	}
	#endregion

	/// <summary>
	/// Notifications whose sender is not under this panel's transform are ignored. A session
	/// without a participant is skipped; an unread one is marked read up to its last message both
	/// on the server and in the manager.
	/// </summary>
	private void GetPrivateMessagesHandler(Managers.Notification n)
	{
		if(!((Component)n.Sender).transform.IsChildOf(transform)) return; // a cell of another chat panel
		var cs = (MChatSession)n.Data;
		var participant = cs.participant;
		
		if(participant == null)
		{
			return;
		}

		_participant = participant;

		_privateChatManager.participant = _participant;
		
		SetState((int)SPConstants.GameChatPanelState.PrivateChatMessages);
		UpdateUI();

		if(!cs.isRead)
		{
			WSAPI.instance.SetLastReadMessageId(_participant.Id, cs.lastMessage.id);
			_privateChatManager.SetLastReadMessageId(_participant.Id, cs.lastMessage.id);
		}
	}
	
	/// <summary>
	/// Callers pass 0 for the bottom, a saved paging position, or -1. The scroll is nudged by half
	/// a unit, and 0.01 seconds later it is restored and the normalized position applied, unless
	/// the panel was destroyed meanwhile.
	/// </summary>
	private void ReloadData(float scrollPos, float oldHeight = 0)
	{
		tableView.ReloadData();

		if(oldHeight > 0)
		{
			var cHeight = MessageLayout.gameObject.GetHeight();
			tableView.GetComponent<ScrollRect>().verticalNormalizedPosition = oldHeight / cHeight;
		}
		else
		{
			var height = MessageLayout.gameObject.GetHeight();
			var curScroll = tableView.scrollY;
			tableView.scrollY -= 0.5f;

			LeanTween.delayedCall(0.01f, () => {
				if((this == null) || (gameObject == null)) {
					return;
				}

				tableView.scrollY = curScroll;
				tableView.GetComponent<ScrollRect>().verticalNormalizedPosition = scrollPos;
			});
		}
	}
}
