/*
 * A chat panel for a game table that slides in from the right and feeds one TableView from four
 * views: table chat, private chat sessions, one private conversation, and the spectator list.
 * Initialize creates three ScriptableObject managers and wires their callbacks. Each callback
 * replaces the shared _dataSource only when _viewState matches its view, then reloads the table.
 * Tab changes and the GetPrivateMessages notification go through SetState and then UpdateUI, which
 * resets the panels, requests fresh data over WSAPI and resizes the container. The TableView pulls
 * row counts, heights and cells back through ITableViewDataSource, so _dataSource and _viewState
 * must agree whenever it reloads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Tacticsoft;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Managers;
using BaseClasses;
using APIs;
using CoreManagers;

/// <summary>
/// Acts as the TableView's data source; every row query is answered from _dataSource according to
/// _viewState.
/// </summary>
public class ChatPanelGame : BaseMonoBehaviour, ITableViewDataSource
{
    public Tabbar tabbar;
    public GameObject emojiPanel;
    public GameObject chatInputPanel;
    public GameObject quickMessagePanel;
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
    public VerticalLayoutGroup MessageLayout;
    public GameObject allowTableChatMenu;

    public MessageCellTheir messageCellTheirs;
    public MessageCellMe messageCellMe;
    public MessageCellSystem messageCellSystem;
    public EmojiCellTheir emojiCellTheirs;
    public EmojiCellMe emojiCellMe;
    public ChatSessionCell chatSessionCell;
    public SpectatorCell spectatorCell;

    /// <summary>
    /// Selects which managers' updates are applied, how _dataSource rows are cast, which prefab
    /// each row uses and how tall it is.
    /// </summary>
    private SPConstants.GameChatPanelState _viewState;
    
    private TableMessagesManager _tableMessagesManager;
    private PrivateChatSessionsManager _privateChatManager;
    private SpectatorListManager _spectatorListManager;
    /// <summary>
    /// Holds MChatMsg, MChatSession or MProfile items depending on _viewState; handlers replace it
    /// instead of editing it.
    /// </summary>
    private IList _dataSource = new ArrayList();
    /// <summary>
    /// The other side of the open private conversation, set by GetPrivateMessagesHandler and
    /// cleared by ShowChatSessions; every use of _participant.Id assumes it is set.
    /// </summary>
    private MProfile _participant;

    /// <summary>
    /// Kept so CancelTweens can stop a running slide before another starts, keeping SlideIn and
    /// SlideOut from fighting.
    /// </summary>
    private int _tweenId1;
    private int _tweenId2;
    private RectTransform _rt;

    /// <summary>
    /// Normalized scroll position saved when older private messages are requested; the next private
    /// message update scrolls back to it and resets it to 0.
    /// </summary>
    private float _scrollPositionForOlderPrivateChatMessages;

    /// <summary>
    /// Gates both sending to the table and applying incoming table updates; it is also passed to
    /// the table manager.
    /// </summary>
    private bool _canTableChat = true;

    protected void Start() 
    {
        base.Start();
        _rt = GetComponent<RectTransform>();
        // Starts closed: Hide parks the panel at the top-right screen corner and deactivates it
        // until Show.
        Hide();
    }

    protected void OnDestroy()
    {
        base.OnDestroy();
        // The managers come from ScriptableObject.CreateInstance, so they are destroyed here
        // together with the panel.
        Destroy(_tableMessagesManager);
        Destroy(_privateChatManager);
        Destroy(_spectatorListManager);
        Destroy(tabbar);
    }

    protected void Update()
    {
        base.Update();

        // Any left click whose screen point falls outside the panel's own rect slides it out.
        if (gameObject.activeInHierarchy && Input.GetMouseButtonDown(0) && !RectTransformUtility.RectangleContainsScreenPoint(_rt, Input.mousePosition))
        {
            SlideOut();
        }

        // Paging for private history: while a conversation is open and the scroll is near the top
        // (above 0.9 normalized), it requests the page before beforeMessageId.
        if (_viewState == SPConstants.GameChatPanelState.PrivateChatMessages && 
            _privateChatManager != null &&
            !string.IsNullOrEmpty(_privateChatManager.beforeMessageId) && 
            _privateChatManager.participant != null &&
            _privateChatManager.canLoadOlderMessages &&
            scrollRect.verticalNormalizedPosition > 0.9f)
        {
            _scrollPositionForOlderPrivateChatMessages = scrollRect.verticalNormalizedPosition;
            // Cleared first so the request is not repeated every frame while the view stays near
            // the top, until something sets it back.
            _privateChatManager.canLoadOlderMessages = false;
            WSAPI.instance.GetChatSessionMessages(_privateChatManager.participant.Id, _privateChatManager.beforeMessageId);
        }
    }

    public void Initialize(MTable table)
    {
        _viewState = SPConstants.GameChatPanelState.TableChat;

        _spectatorListManager = ScriptableObject.CreateInstance<SpectatorListManager>();
        _spectatorListManager.SpectatorListUpdatedHandler = SpectatorListUpdatedHandler;
        // Each manager reports back through the delegates assigned before WakeUp.
        _spectatorListManager.WakeUp(table);

        _tableMessagesManager = ScriptableObject.CreateInstance<TableMessagesManager>();
        _tableMessagesManager.OnTableMessagesUpdatedHandler = OnTableMessagesUpdatedHandler;
        _tableMessagesManager.WakeUp();
        // Passes the current table chat permission, which starts as true.
        _tableMessagesManager.SetCanReceiveMessage(_canTableChat);

        _privateChatManager = ScriptableObject.CreateInstance<PrivateChatSessionsManager>();
        _privateChatManager.OnPrivateChatMessagesUpdatedHandler = OnPrivateChatMessagesUpdatedHandler;
        _privateChatManager.OnPrivateChatSessionsUpdatedHandler = OnPrivateChatSessionsUpdatedHandler;
        _privateChatManager.OnUserBlockedHandler = OnUserBlockedHandler;
        _privateChatManager.OnUserUnblockedHandler = OnUserUnblockedHandler;
        _privateChatManager.ChatSessionInfoHandler = ChatSessionInfoHandler;
        _privateChatManager.ChatSessionDeletedHandler = ChatSessionDeletedHandler; 
        _privateChatManager.WakeUp();        

        // The data source is set before the tab is selected, so the first reload reached through
        // OnValueChangedHandler can query this panel.
        tableView.dataSource = this;
		tabbar.OnValueChangedHandler = OnValueChangedHandler;
		tabbar.SelectIndex(0);

        // GetPrivateMessagesHandler opens a conversation when a session cell posts this
        // notification.
        SubscribeToNotificationWithSelector(SPConstants.NotificationType.GetPrivateMessages, GetPrivateMessagesHandler);
    }

    /// <summary>
    /// Tab index follows SetState: 0 table chat, 1 sessions, 2 spectators.
    /// </summary>
    private void OnValueChangedHandler(int selectedIndex)
    {
        SetState(selectedIndex);
        UpdateUI();
    }

    /// <summary>
    /// Ignored outside the spectator view; the list is reread from the manager rather than taken
    /// from the argument.
    /// </summary>
    private void SpectatorListUpdatedHandler(List<MProfile> spectators)
    {
        if (_viewState == SPConstants.GameChatPanelState.Spectators)
        {
            _dataSource = new ArrayList();
            _dataSource = _spectatorListManager.GetSpectators();
            ReloadData(0f);
        }
    }

public bool GetCanTableChat()
    {
        return _canTableChat;
    }    

    /// <summary>
    /// Applied only in table chat with chat allowed; otherwise the manager keeps the messages and
    /// UpdateUI reads them the next time the table tab opens.
    /// </summary>
    private void OnTableMessagesUpdatedHandler(List<MChatMsg> messages)
    {
        if (_viewState == SPConstants.GameChatPanelState.TableChat && _canTableChat)
        {
            _dataSource = new ArrayList();
            _dataSource = _tableMessagesManager.GetMessages();

            ReloadData(0f);
        }
    }

    /// <summary>
    /// Once a session is deleted, the panel returns to the session list.
    /// </summary>
    private void ChatSessionDeletedHandler()
    {
        ShowChatSessions();
    }

    /// <summary>
    /// Reloads at the saved position. After an older page was requested at 0.95, the view goes back
    /// to 0.95; an ordinary update passes 0, which is the bottom.
    /// </summary>
    private void OnPrivateChatMessagesUpdatedHandler(List<MChatMsg> messages)
    {
        if (_viewState == SPConstants.GameChatPanelState.PrivateChatMessages)
        {
            _dataSource = new ArrayList();
            _dataSource = _privateChatManager.GetMessages();

            ReloadData(_scrollPositionForOlderPrivateChatMessages);
            _scrollPositionForOlderPrivateChatMessages = 0f;
        }
    }

    private void OnPrivateChatSessionsUpdatedHandler(List<MChatSession> sessions)
    {
        if (_viewState == SPConstants.GameChatPanelState.PrivateChatSessions)
        {
            _dataSource = new ArrayList();
            _dataSource = _privateChatManager.GetSessions();

            ReloadData(0f);
        }
    }

    /// <summary>
    /// BlockUnblockUser hides the toggle while its request is pending; a block event for the open
    /// participant shows it again and turns it on.
    /// </summary>
    private void OnUserBlockedHandler(string userId)
    {
        if (_viewState == SPConstants.GameChatPanelState.PrivateChatMessages && _participant != null && _participant.Id == userId)
        {
            blockUserToggle.gameObject.SetActive(true);
            blockUserToggle.isOn = true;
        }
    }

    /// <summary>
    /// The matching unblock event shows the toggle again and turns it off.
    /// </summary>
    private void OnUserUnblockedHandler(string userId)
    {
        if (_viewState == SPConstants.GameChatPanelState.PrivateChatMessages && _participant != null && _participant.Id == userId)
        {
            blockUserToggle.gameObject.SetActive(true);
            blockUserToggle.isOn = false;
        }
    }

    /// <summary>
    /// Handles the reply to the GetChatSessionInfo request in UpdateUI. It acts only while a
    /// conversation is open and drives the input panels from canChat and reason.
    /// </summary>
    private void ChatSessionInfoHandler(MChatSessionInfo csi)
    {
        if (_viewState == SPConstants.GameChatPanelState.PrivateChatMessages) 
        {
            if (csi.canChat == "ok")
            {
                
                // reply_to_continue shows the accept/reject panel and dims the emojis until
                // AcceptChatRequest. Every other reason, including unknown ones, opens the input.
                switch (csi.reason)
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

                // After any ok reason the conversation's messages are requested.
                WSAPI.instance.GetChatSessionMessages(_participant.Id, string.Empty);
            }
            else if (csi.canChat == "error")
            {
                // Each error shows its text both in alertText (upper case) and as an info message.
                // Only waiting_opponent_response, same_table and blocked still load the history;
                // an unknown reason changes nothing.
                switch (csi.reason)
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
                        // The localized text is formatted with the configured minimum level, as
                        // the daily limit case below uses dailyActiveSessionLimit.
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
    /// Sends to the table when in table chat and allowed, or to the participant when in a
    /// conversation. Table chat while disallowed shows a warning; other views do nothing.
    /// </summary>
    public void SendEmoji(int emojiId)
    {
        if (_viewState == SPConstants.GameChatPanelState.TableChat && _canTableChat)
        {
            WSAPI.instance.SendTableEmoji(emojiId);
        }
        else if (_viewState == SPConstants.GameChatPanelState.PrivateChatMessages)
        {
            WSAPI.instance.SendPrivateEmoji(_participant.Id, emojiId);
        }
        else if (_viewState == SPConstants.GameChatPanelState.TableChat && !_canTableChat)
        {
            InfoMessageManager.instance.DisplayNegativeMessage(LocalizationManager.instance.GetLocalizedValue("kTableChatOnToSendMessage"), SPConstants.InfoMessageType.PrivateChatError); 
        }
    }

    /// <summary>
    /// Quick messages exist only for table chat; in any other view the call does nothing.
    /// </summary>
    public void SendQuickMessage(int messageId)
    {
        if (_viewState == SPConstants.GameChatPanelState.TableChat && _canTableChat)
        {
            WSAPI.instance.SendTableQuickMessage(messageId);
        }
        else if (_viewState == SPConstants.GameChatPanelState.TableChat && !_canTableChat)
        {
            InfoMessageManager.instance.DisplayNegativeMessage(LocalizationManager.instance.GetLocalizedValue("kTableChatOnToSendMessage"), SPConstants.InfoMessageType.PrivateChatError);
        }
    }

    /// <summary>
    /// Trims the input and ignores blank text. The field is cleared before the state checks, so
    /// text typed while table chat is off, or in a view with no target, is dropped.
    /// </summary>
    public void SendMessage()
    {
            var msg = inputText.text.Trim();
            if (string.IsNullOrEmpty(msg)) {
                return;
            }

            inputText.text = string.Empty;

            if (_viewState == SPConstants.GameChatPanelState.TableChat && _canTableChat)
            {
                WSAPI.instance.SendTableChatMsg(msg);
            }
            else if (_viewState == SPConstants.GameChatPanelState.PrivateChatMessages)
            {
                WSAPI.instance.SendPrivateMessage(_participant.Id, msg);
            }
            else if (_viewState == SPConstants.GameChatPanelState.TableChat && !_canTableChat)
            {
                InfoMessageManager.instance.DisplayNegativeMessage(LocalizationManager.instance.GetLocalizedValue("kTableChatOnToSendMessage"), SPConstants.InfoMessageType.PrivateChatError);
            }
    }

    /// <summary>
    /// Chooses block or unblock from ProfileViewModel's blocked list. The toggle is hidden at once
    /// and shown again after 3 seconds whether or not a block event arrives.
    /// </summary>
    public void BlockUnblockUser()
    {
        blockUserToggle.gameObject.SetActive(false);

        if (!ProfileViewModel.instance.blockedUsers.Contains(_participant.Id))
        { 
            WSAPI.instance.BlockUser(_participant.Id);
        }
        else
        {
            WSAPI.instance.UnblockUser(_participant.Id);
        }

        LeanTween.delayedCall(3f, () => {
			// Unity's overloaded == treats a destroyed object as null, so the callback stops if
			// the panel was destroyed during the delay.
			if (this == null || gameObject == null)
			{
				return;
			}
			blockUserToggle.gameObject.SetActive(true);
        });
    }

    public void DeleteSession()
    {
        WSAPI.instance.DeleteChatSession(_participant.Id);
    }

    /// <summary>
    /// Switches to the session view and forgets the participant before UpdateUI rebuilds the
    /// panels.
    /// </summary>
    public void ShowChatSessions()
    {
        SetState(1);
        _participant = null;
        UpdateUI();
    }

    /// <summary>
    /// The input is opened locally right after sending the accept, without waiting for a reply.
    /// </summary>
    public void AcceptChatRequest()
    {
        WSAPI.instance.AcceptChatSession(_participant.Id);
        firstSessionPanel.SetActive(false);
        chatInputPanel.SetActive(true);
        EnableEmojiPanel();
    }

    public void RejectChatRequest()
    {
        WSAPI.instance.DeleteChatSession(_participant.Id);
    }

    /// <summary>
    /// Posts HideNewMessageIndicator before sliding in.
    /// </summary>
    public void Show()
    {
        NotificationCenter.instance.PostNotification(this, SPConstants.NotificationType.HideNewMessageIndicator);
        SlideIn();
    }

    /// <summary>
    /// Only the flag and the manager change; the visible list stays as it is until the next update
    /// or tab change.
    /// </summary>
    public void AllowTableChat()
    {
        _canTableChat = true;
        _tableMessagesManager.SetCanReceiveMessage(_canTableChat);
    }

    public void DisallowTableChat()
    {
        _canTableChat = false;
        _tableMessagesManager.SetCanReceiveMessage(_canTableChat);
    }

    /// <summary>
    /// Index 3 is reached only from GetPrivateMessagesHandler; any unknown index falls back to
    /// table chat.
    /// </summary>
    private void SetState(int selectedIndex)
    {
        switch (selectedIndex)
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
    /// Rebuilds the panel for the current view. It first hides every section, disables the emoji
    /// buttons and clears alertText, so each view starts from the same baseline.
    /// </summary>
    private void UpdateUI()
    {
        emojiPanel.SetActive(false);
        chatInputPanel.SetActive(false);
        quickMessagePanel.SetActive(false);
        privateChatHeader.SetActive(false);
        firstSessionPanel.SetActive(false);
        allowTableChatMenu.SetActive(false);

        DisableEmojiPanel();

        alertText.text = string.Empty;

        // The emoji panel appears in table chat and in conversations, but its buttons work in a
        // conversation only for VIP users until ChatSessionInfoHandler changes them.
        emojiPanel.SetActive((_viewState == SPConstants.GameChatPanelState.TableChat || _viewState == SPConstants.GameChatPanelState.PrivateChatMessages));
        if (_viewState == SPConstants.GameChatPanelState.TableChat || (_viewState == SPConstants.GameChatPanelState.PrivateChatMessages && ProfileViewModel.instance.myProfile.isVip))
        {
            EnableEmojiPanel();
        }
        // Reduces to VIP or level at or above minLevelForTableChat. With a minimum of 5, a non-VIP
        // at level 3 gets no input and the insufficient XP alert below.
        chatInputPanel.SetActive(_viewState == SPConstants.GameChatPanelState.TableChat && (ProfileViewModel.instance.myProfile.isVip || (ProfileViewModel.instance.myProfile.Level >= ConfigManager.instance.minLevelForTableChat && !ProfileViewModel.instance.myProfile.isVip)));
        quickMessagePanel.SetActive(_viewState == SPConstants.GameChatPanelState.TableChat);
        allowTableChatMenu.SetActive(_viewState == SPConstants.GameChatPanelState.TableChat);
        privateChatHeader.SetActive(_viewState == SPConstants.GameChatPanelState.PrivateChatMessages);

        _dataSource = new ArrayList();
        // Sessions and spectators keep y -105 and size 870x980; table chat (712x756) and
        // conversations (712x930) move the container to y -173.
        containerRT.localPosition = new Vector2(containerRT.localPosition.x, -105f);
        if (_viewState == SPConstants.GameChatPanelState.TableChat)
        {
            // The cached messages are shown at once; the request's answer arrives later through
            // OnTableMessagesUpdatedHandler.
            WSAPI.instance.GetTableChatMsgs(0);
            _dataSource = _tableMessagesManager.GetMessages();
            containerRT.sizeDelta = new Vector2(712, 756);
            containerRT.localPosition = new Vector2(containerRT.localPosition.x, -173f);
            if (ProfileViewModel.instance.myProfile.Level < ConfigManager.instance.minLevelForTableChat && !ProfileViewModel.instance.myProfile.isVip)
            {
                alertText.text = LocalizationManager.instance.GetLocalizedValue("kChatErrorInsufficientXp", ConfigManager.instance.minLevelForTableChat).ToUpper();
            }
        }
        else if (_viewState == SPConstants.GameChatPanelState.PrivateChatSessions)
        {
            WSAPI.instance.GetChatSessions();
            _dataSource = _privateChatManager.GetSessions();
            containerRT.sizeDelta = new Vector2(870, 980);
        }
        else if (_viewState == SPConstants.GameChatPanelState.PrivateChatMessages)
        {
            // Needs _participant to be set. The info reply drives ChatSessionInfoHandler, which
            // then requests the messages.
            WSAPI.instance.GetChatSessionInfo(_participant.Id);
            _dataSource = _privateChatManager.GetMessages();
            containerRT.sizeDelta = new Vector2(712, 930);
            containerRT.localPosition = new Vector2(containerRT.localPosition.x, -173f);
            participantNameText.text = _participant.Name.ToUpperTR();
            blockUserToggle.isOn = ProfileViewModel.instance.blockedUsers.Contains(_participant.Id);
        }
        else if (_viewState == SPConstants.GameChatPanelState.Spectators)
        {
            // Spectators need no request; the manager's current list is shown.
            _dataSource = _spectatorListManager.GetSpectators();
            containerRT.sizeDelta = new Vector2(870, 980);
        }

        // Passes no oldHeight, so ReloadData takes its delayed scroll branch with -1 as the
        // target.
        ReloadData(-1f);
    }

    private void EnableEmojiPanel()
    {
        foreach (Button emojiButton in emojiButtons)
        {
            emojiButton.enabled = true;
            // With ignoreTimeScale true, the fade to full opacity runs over 0.1 s even if time is
            // scaled.
            emojiButton.image.CrossFadeAlpha(1f, 0.1f, true);
        }
    }

    private void DisableEmojiPanel()
    {
        foreach (Button emojiButton in emojiButtons)
        {
            emojiButton.enabled = false;
            // Disabled buttons stop taking clicks and fade to half opacity.
            emojiButton.image.CrossFadeAlpha(0.5f, 0.1f, true);
        }
    }

    /// <summary>
    /// Estimates a row's height from its text. Each line counts 1, plus length/22 (integer) when
    /// longer than 22 characters. Counts above 5 lose one, then 3 are taken off, with a floor of 0.
    /// The result is padding*2 + lineHeight*lineCount*2.
    /// </summary>
    private float GetHeightOfRow(int row)
    {
        int lineCount = 0;
        int padding = 120;
        int lineHeight = 71;
        if (_viewState == SPConstants.GameChatPanelState.TableChat || _viewState == SPConstants.GameChatPanelState.PrivateChatMessages)
        {
            MChatMsg msg = (MChatMsg)_dataSource[row];

            // Only plain messages grow. Emoji, quick and other messages keep lineCount 0, so 2*120
            // = 240; sessions and spectators use 200.
            if (msg.type == SPConstants.MessageType.Message)
            {
                if (msg.fromMe)
                {
                    // Worked example: my own 100-character line gives 1+4=5 (not above 5), minus 3
                    // = 2, so 220 + 61*2*2 = 464.
                    lineHeight = 61;
                    padding = 110;
                }

                string[] lines = msg.body.Split('\n');
                if (lines.Length > 0)
                {
                    for (var i = 0; i < lines.Length; i++)
                    {
                        lineCount++;
                        if (lines[i].Length > 22)
                        {
                            // A 50-character line from others gives 1+2=3, minus 3 = 0, so the row
                            // stays at 240.
                            lineCount = lineCount + Mathf.FloorToInt(lines[i].Length / 22);
                        }
                    }
                }
                else
                {
                    lineCount = Mathf.FloorToInt(msg.body.Length / 22);
                }

                if (lineCount > 5)
                {
                    lineCount--;
                }

                lineCount = lineCount - 3;

                if (lineCount < 0)
                {
                    lineCount = 0;
                }
            }
        }
        else if (_viewState == SPConstants.GameChatPanelState.PrivateChatSessions)
        {
            padding = 100;
        }
        else if (_viewState == SPConstants.GameChatPanelState.Spectators)
        {
            padding = 100;
        }
        return padding * 2f + lineHeight * lineCount * 2f;
    }

    /// <summary>
    /// Sessions and spectators use one prefab each. Otherwise system messages come first whatever
    /// their type, text and quick messages share the text cells split by fromMe, emojis use emoji
    /// cells, and any other type gives null.
    /// </summary>
    private TableViewCell GetPrefabByRow(int row)
    {
        if (_viewState == SPConstants.GameChatPanelState.PrivateChatSessions)
        {
            return chatSessionCell;
        }
        else if (_viewState == SPConstants.GameChatPanelState.Spectators)
        {
            return spectatorCell;
        }
        else
        {
            MChatMsg msg = (MChatMsg)_dataSource[row];
            if (msg.fromSystem)
            {
                return messageCellSystem;
            }

            if (msg.type == SPConstants.MessageType.Message || msg.type == SPConstants.MessageType.QuickMessage)
            {
                if (msg.fromMe)
                {
                    return messageCellMe;
                }
                else
                {
                    return messageCellTheirs;
                }
            }
            else if (msg.type == SPConstants.MessageType.Emoji)
            {
                if (msg.fromMe)
                {
                    return emojiCellMe;
                }
                else
                {
                    return emojiCellTheirs;
                }
            }
        }

        return null;
    }

    private void CancelTweens()
    {
		LeanTween.cancel(_tweenId1);
		LeanTween.cancel(_tweenId2);
    }

    private void Hide()
    {
		// Places the panel at the top-right screen corner, where SlideOut also ends, before
		// deactivating it.
		transform.position = new Vector3(Screen.width, Screen.height);
		gameObject.SetActive(false);
    }

    private void SlideIn()
    {
        CancelTweens();
		gameObject.SetActive(true);
		// The target x is the screen width minus the panel's scaled width converted from a
		// 1920-wide reference, minus 5. For width 900 at scale 1 on a 1280 screen, that is 1280 -
		// (600 + 5) = 675; y sits 5 below the top.
		_tweenId2 = LeanTween.move(gameObject, new Vector2(Screen.width - ((_rt.sizeDelta.x * _rt.localScale.x) * (Screen.width / 1920f) + 5f), Screen.height - 5), 0.3f).setEaseInQuad().id;
    }

    public void SlideOut()
    {
		CancelTweens();

        // Eases to the right edge, then hides; the guard covers a panel destroyed before the tween
        // ends.
        _tweenId1 = LeanTween.move(gameObject, new Vector2(Screen.width, Screen.height - 5), 0.3f).setEaseOutQuad().setOnComplete(() =>
        {
            if (this == null || gameObject == null)
            {
                return;
            }
            Hide();
        }).id;
    }
 
    /// <summary>
    /// The row count follows whichever list _viewState last put into _dataSource.
    /// </summary>
    public int GetNumberOfRowsForTableView(TableView tableView)
    {
        return _dataSource.Count;
    }

    public float GetHeightForRowInTableView(TableView tableView, int row)
    {
        return GetHeightOfRow(row);
    }

    public TableViewCell GetCellForRowInTableView(TableView tableView, int row)
    {
        TableViewCell prefab = GetPrefabByRow(row);
        // Reuses a pooled cell with the prefab's reuseIdentifier, and instantiates the prefab only
        // when none is free.
        TableViewCell cell = tableView.GetReusableCell(prefab.reuseIdentifier);

        if(cell == null)
            cell = Instantiate(prefab) as TableViewCell;

        // The cast must match the items in _dataSource; a list left from another view would fail
        // here.
        if (_viewState == SPConstants.GameChatPanelState.TableChat || _viewState == SPConstants.GameChatPanelState.PrivateChatMessages)
        {
            cell.SetData((MChatMsg)_dataSource[row]);
        }
        else if (_viewState == SPConstants.GameChatPanelState.PrivateChatSessions)
        {
            cell.SetData((MChatSession)_dataSource[row]);
        }
        else if (_viewState == SPConstants.GameChatPanelState.Spectators)
        {
            cell.SetData((MProfile)_dataSource[row]);
        }

        return cell;
    }

    private void GetPrivateMessagesHandler(Managers.Notification n)
    {
        if (!((Component)n.Sender).transform.IsChildOf(transform)) return; // a cell of another chat panel
        // The notification data is expected to be an MChatSession; a session with no participant
        // is ignored.
        MChatSession session = (MChatSession)n.Data;
        MProfile participant = session.participant;
        if (participant == null) {
            return;
        }

        // The participant is set on both the panel and the manager before UpdateUI, which reads
        // _participant.Id and the name.
        _participant = participant;
        _privateChatManager.participant = _participant;
        SetState(3);
        UpdateUI();

        // For unread sessions, the last message id is recorded both on the server and in the
        // manager.
        if(!session.isRead) {
            WSAPI.instance.SetLastReadMessageId(_participant.Id, session.lastMessage.id);
            _privateChatManager.SetLastReadMessageId(_participant.Id, session.lastMessage.id);
        }
    }

    /// <summary>
    /// Reloads the table, then restores scrolling. With oldHeight, the normalized position becomes
    /// oldHeight/newHeight: 1000 over 2000 gives 0.5.
    /// </summary>
    private void ReloadData(float scrollPos, float oldHeight = 0f)
    {
        tableView.ReloadData();

        if (oldHeight > 0f)
        {
            var newHeight = MessageLayout.gameObject.GetHeight();
            tableView.GetComponent<ScrollRect>().verticalNormalizedPosition = (oldHeight / newHeight);
        }
        else
        {
            // Otherwise it shifts scrollY by half a unit, then after 0.01 s puts it back and
            // applies scrollPos, unless the panel was destroyed.
            var curScroll = tableView.scrollY;
            tableView.scrollY -= 0.5f;
            LeanTween.delayedCall(0.01f, () =>
            {
				if (this == null || gameObject == null)
				{
					return;
				}

				tableView.scrollY = curScroll;
                tableView.GetComponent<ScrollRect>().verticalNormalizedPosition = scrollPos;
            });
        }
    }
}
