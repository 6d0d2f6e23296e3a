/*
 * Keeps the chat log for the current table. WakeUp clears the list and listens for the history
 * notification. Its handler replaces the list, marks each message sent by the current profile,
 * then starts listening for single live messages. Live messages are dropped while
 * SetCanReceiveMessage(false) is in effect. Accepted ones are appended, passed with the live list
 * to OnTableMessagesUpdatedHandler, and posted again as NewTableMessageReceived.
 */
using System.Collections.Generic;
using BaseClasses;
using Managers;
using UnityEngine.Events;

public class TableMessagesManager : BaseScriptableObject 
{
	#region Public Variables
	public List<MChatMsg> messages;

	public UnityAction<List<MChatMsg>> OnTableMessagesUpdatedHandler;
	#endregion

	#region Private Variables
	bool _canReceive;
	#endregion

	#region Unity Methods
	void OnDestroy()
	{
		base.OnDestroy ();
		OnTableMessagesUpdatedHandler = null;
	}
	#endregion

	#region Public Methods
	/// <summary>
	/// Returns a shallow copy, so callers can change the list without touching messages; the
	/// MChatMsg objects themselves are shared.
	/// </summary>
	public List<MChatMsg> GetMessages()
	{
		var _list = new List<MChatMsg>();

		foreach (var item in messages) 
		{
			_list.Add (item);
		}

		return _list; 
	}

	public void WakeUp()
	{
		this.messages = new List<MChatMsg>();

		SubscribeToNotificationWithSelector (SPConstants.NotificationType.TableChatMsgs, TableChatMsgsLoaded);
	}

	public void SetCanReceiveMessage (bool canReceive)
	{
        this._canReceive = canReceive;
	}
	#endregion

	#region Private Methods
	void TableChatMsgsLoaded (Notification n)
	{
		MTableChatMsgs mTableChatMsgs = (MTableChatMsgs)n.Data;

		this.messages = new List<MChatMsg>();
		foreach (var item in mTableChatMsgs.messages) 
		{
			// fromMe is true only when the sender ID equals the logged-in profile ID.
			item.fromMe = item.fromId == ProfileViewModel.instance.myProfile.Id;
		}


		this.messages.AddRange(mTableChatMsgs.messages);

		// Live messages are handled only after the history has loaded, because this is where that
		// subscription is made.
		SubscribeToNotificationWithSelector (SPConstants.NotificationType.TableMsgReceived, TableMsgReceived);

		OnTableMessagesUpdatedHandler (this.messages);
	}
	void TableMsgReceived (Notification n)
	{
        if (!_canReceive) {
            return;
        }

		MChatMsg mChatMsg = (MChatMsg)n.Data;
		mChatMsg.fromMe = mChatMsg.fromId == ProfileViewModel.instance.myProfile.Id;

		this.messages.Add(mChatMsg);
		OnTableMessagesUpdatedHandler (this.messages);

		NotificationCenter.instance.PostNotification (this, SPConstants.NotificationType.NewTableMessageReceived, mChatMsg);
	}
	#endregion
}
