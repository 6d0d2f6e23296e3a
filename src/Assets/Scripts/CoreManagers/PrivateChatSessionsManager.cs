/*
 * Holds the private chat session list and the open conversation's messages, updating both from
 * NotificationCenter notifications that WakeUp subscribes to and passing the changed lists to the
 * public UnityAction handlers. A new session list replaces sessions and clears messages. History
 * pages are put in front of the messages already held, while live received and sent messages are
 * appended at the end. The read state of sessions decides when the show and hide new-message
 * indicator notifications are posted.
 */
using System;
using System.Collections.Generic;
using BaseClasses;
using Managers;
using UnityEngine;
using UnityEngine.Events;
using Newtonsoft.Json.Linq;

public class PrivateChatSessionsManager : BaseScriptableObject
{
    public List<MChatSession> sessions;
    public List<MChatMsg> messages;

    /// <summary>
    /// Id of the message at index 0 of the latest history page, or empty when that page had no
    /// messages.
    /// </summary>
    public string beforeMessageId = String.Empty;
    
    /// <summary>
    /// Received-message, sent-message and deletion notifications are ignored while this is null;
    /// messages from others get this as their profile.
    /// </summary>
    public MProfile participant;
    public bool isParticipantBlocked;

    public UnityAction<List<MChatSession>> OnPrivateChatSessionsUpdatedHandler;
    public UnityAction<List<MChatMsg>> OnPrivateChatMessagesUpdatedHandler;
    public UnityAction<string> OnUserBlockedHandler;
    public UnityAction<string> OnUserUnblockedHandler;
    public UnityAction<MChatSessionInfo> ChatSessionInfoHandler;
    public UnityAction ChatSessionDeletedHandler;
    public bool canLoadOlderMessages;

    /// <summary>
    /// Returns a new list with the same entries, so callers can add or remove items without
    /// changing sessions.
    /// </summary>
    public List<MChatSession> GetSessions()
    {
        List<MChatSession> retval = new List<MChatSession>();
        foreach (MChatSession session in sessions)
        {
            retval.Add(session);
        }

        return retval;
    }

    
    public List<MChatMsg> GetMessages()
    {
        List<MChatMsg> retval = new List<MChatMsg>();
        foreach (MChatMsg message in messages)
        {
            retval.Add(message);
        }
        return retval;
    }

   /// <summary>
   /// Drops every handler reference when the object is destroyed.
   /// </summary>
   private void OnDestroy()
   {
        base.OnDestroy();

        OnPrivateChatSessionsUpdatedHandler = null;
        OnPrivateChatMessagesUpdatedHandler = null;
        OnUserBlockedHandler = null;
        OnUserUnblockedHandler = null;
        ChatSessionInfoHandler = null;
        ChatSessionDeletedHandler = null;
   }

   /// <summary>
   /// Must run before notifications arrive: it creates the empty lists the handlers add to and
   /// subscribes each handler by notification type.
   /// </summary>
   public void WakeUp()
   {
       sessions = new List<MChatSession>();
       messages = new List<MChatMsg>();
       SubscribeToNotificationWithSelector(SPConstants.NotificationType.ChatSessionsReceived
           , ChatSessionsReceived);
       SubscribeToNotificationWithSelector(SPConstants.NotificationType.ChatSessionInfoReceived
           , ChatSessionInfoReceived);
       SubscribeToNotificationWithSelector(SPConstants.NotificationType.ChatMessagesReceived
           , ChatMessagesReceived);
       SubscribeToNotificationWithSelector(SPConstants.NotificationType.UserBlocked
           , UserBlocked);
       SubscribeToNotificationWithSelector(SPConstants.NotificationType.UserUnblocked
           , UserUnblocked);
       SubscribeToNotificationWithSelector(SPConstants.NotificationType.ChatSessionDeleted
           , ChatSessionDeleted);
       SubscribeToNotificationWithSelector(SPConstants.NotificationType.ChatMessageReceived
           , ChatMessageReceived);
       SubscribeToNotificationWithSelector(SPConstants.NotificationType.ChatMesssageSent
           , ChatMesssageSent);
   }

    /// <summary>
    /// Only the session whose last message and participant both match is marked read; when every
    /// session is read, or there are none, the hide-indicator notification is posted, and listeners
    /// get the list either way.
    /// </summary>
    public void SetLastReadMessageId(string participantId, string messageId)
    {
        foreach (MChatSession session in sessions)
        {
            if (session.lastMessage.id == messageId && session.participant.Id == participantId)
            {
                session.isRead = true;
                break;
            }
        }

        bool allRead = true;
        foreach (MChatSession session in sessions)
        {
            if (!session.isRead)
            {
                allRead = false;
                break;
            }
        }

        if (allRead)
        {
            NotificationCenter.instance.PostNotification(this, SPConstants.NotificationType.HideNewMessageIndicator);
        }
        
        OnPrivateChatSessionsUpdatedHandler(sessions);
    }
   
   
   
   
   /// <summary>
   /// Replaces the session list wholesale and clears messages; a single unread session is enough to
   /// post the show-indicator notification once.
   /// </summary>
   private void ChatSessionsReceived(Notification n)
   {    
       MChatSessions dataSource = (MChatSessions) n.Data;
       sessions = new List<MChatSession>();
       sessions.AddRange(dataSource.chatSessions); 
       
       messages = new List<MChatMsg>();

       foreach (MChatSession session in sessions)
       {
           if (!session.isRead)
           {
               NotificationCenter.instance.PostNotification(this, SPConstants.NotificationType.ShowNewMessageIndicator);
               break;
           }
       }
       
       
       OnPrivateChatSessionsUpdatedHandler(sessions);
   }


   private void ChatSessionInfoReceived(Notification n)
   {    
       // Cleared before the info handler runs, so history pages that follow start from an empty
       // list.
       messages = new List<MChatMsg>();

       MChatSessionInfo info = (MChatSessionInfo) n.Data;
       ChatSessionInfoHandler(info);
   }
   
   
   private void ChatMessagesReceived(Notification n)
   {    
       MChatMessages data = (MChatMessages) n.Data;
       foreach (MChatMsg message in data.messages)
       {
           // A message is from the local user exactly when its sender id equals myProfile.Id;
           // otherwise it is shown with the participant's profile.
           message.fromMe = (message.fromId == ProfileViewModel.instance.myProfile.Id);
           message.profile = (message.fromId == ProfileViewModel.instance.myProfile.Id)? ProfileViewModel.instance.myProfile : participant;
           
       }
        
       beforeMessageId = String.Empty;
       if (data.messages.Count > 0)
       {
           beforeMessageId = data.messages[0].id;
       }
       
       // Page [a, b] with held messages [c, d] gives [a, b, c, d], and beforeMessageId is then a's
       // id.
       messages.InsertRange(0, data.messages);

       OnPrivateChatMessagesUpdatedHandler(messages);

       // Set after listeners were notified, so the flag still has its earlier value during the
       // handler call.
       canLoadOlderMessages = true;

   }
   
   
   private void UserBlocked(Notification n)
   {    
       string participantId = (string) n.Data;
       isParticipantBlocked = true;
       OnUserBlockedHandler(participantId);
   }
   
   
   private void UserUnblocked(Notification n)
   {    
       string participantId = (string) n.Data;
       isParticipantBlocked = false;
       OnUserUnblockedHandler(participantId);
   }
   
   private void ChatSessionDeleted(Notification n)
   {
       if (participant == null)
           return;

       messages = new List<MChatMsg>();
       
       foreach (MChatSession session in sessions)
       {
           if (session.participant.Id == participant.Id)
           {
               // The break right after Remove ends the loop before the enumerator moves on, which
               // would throw for a modified list; only the first matching session is removed.
               sessions.Remove(session);
               break;
           }
       }
       
       ChatSessionDeletedHandler();
   }



    private void ChatMessageReceived(Notification n)
    {
        // Posted before any check, so the indicator shows even for messages outside the open
        // conversation.
        NotificationCenter.instance.PostNotification(this, SPConstants.NotificationType.ShowNewMessageIndicator);
        if (participant == null)
            return;

        MChatMsg message = (MChatMsg) n.Data;
        // Skips messages in which the participant is neither sender nor recipient.
        if (message.fromId != participant.Id && message.toId != participant.Id)
            return;
        
        message.fromMe = (message.fromId == ProfileViewModel.instance.myProfile.Id);
        message.profile = (message.fromId == ProfileViewModel.instance.myProfile.Id)? ProfileViewModel.instance.myProfile : participant;
        
        if (messages != null)
        {
            messages.Add(message);
            OnPrivateChatMessagesUpdatedHandler(messages);
        }
    }    
    
    private void ChatMesssageSent(Notification n)
    {
        if (participant == null)
            return;
      
        // Unlike received messages, sent ones are not checked against the participant's id.
        MChatMsg message =  (MChatMsg) n.Data;
        message.fromMe = (message.fromId == ProfileViewModel.instance.myProfile.Id);
        message.profile = (message.fromId == ProfileViewModel.instance.myProfile.Id)? ProfileViewModel.instance.myProfile : participant;

        if (messages != null)
        {
            messages.Add(message);
            OnPrivateChatMessagesUpdatedHandler(messages);
        }
    }
}
