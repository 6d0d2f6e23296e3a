/*
 * Queues short on-screen messages and shows them one at a time under the current scene's
 * transform. The public Display methods go through AddMessageToQueue, which drops a message whose
 * type is already queued, adds it, and draws it only when the queue was empty. CreateMessageView
 * creates the InfoMessage prefab, sets its close callback to CreateNextMessageIfAvailable and
 * schedules an automatic Close; that callback removes the head and shows the next entry.
 * SetAsDeactive clears the parent so that entries queue without being drawn, and SetAsActive
 * attaches the new scene and draws the head.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// One queued message; the callback is passed to the view when it is displayed.
/// </summary>
public class MessageData
{
    public string message;
    public SPConstants.InfoMessageType messageType;
    public SPConstants.FeedbackType feedbackType;
    public UnityAction callback;

    public MessageData(string message, SPConstants.InfoMessageType messageType, SPConstants.FeedbackType feedbackType, UnityAction callback)
    {
        this.message = message;
        this.messageType = messageType;
        this.feedbackType = feedbackType;
        this.callback = callback;
    }
}

public class InfoMessageManager : BaseClasses.Singleton<InfoMessageManager>
{
    /// <summary>
    /// The head is the message on screen, or the one waiting for a canvas; entries leave only
    /// through CreateNextMessageIfAvailable.
    /// </summary>
    private List<MessageData> messageDataList;
    /// <summary>
    /// Views that have been created; entries are removed from the front in step with
    /// messageDataList.
    /// </summary>
    private List<InfoMessage> messageViewList;
    public Transform parent;
    int delayedCallId;
    /// <summary>
    /// Seconds before the automatic close: 7, or 3 for a Welcome message.
    /// </summary>
    int closingDelay;
    /// <summary>
    /// True from Awake and cleared by DisplayWelcomeMessage, so the welcome is queued once per
    /// instance.
    /// </summary>
    bool displayWelcomeMessage;

    public InfoMessageManager() { }

    public void WakeUp()
    {
    }

    private void Awake()
    {
        base.Awake();

        messageDataList = new List<MessageData>();
        messageViewList = new List<InfoMessage>();
        displayWelcomeMessage = true;
        SetAsActive();
    }

    /// <summary>
    /// Takes the current scene's transform as the parent and draws the queue head there.
    /// </summary>
    public void SetAsActive()
    {
        parent = BaseClasses.Singleton<Managers.SceneManager>.instance.GetCurrentSceneTransform();
        LeanTween.cancel(delayedCallId);
        if (messageDataList.Count > 0)
        {
            CreateMessageView(messageDataList[0]);
        }
    }

    public void SetAsDeactive()
    {
        parent = null;
        LeanTween.cancel(delayedCallId);
    }

    bool HasCanvas { get { return parent != null; } }

    /// <summary>
    /// A Welcome message is gated only by its flag. Any other type is dropped while the same type
    /// is queued: if an InGameWarning is waiting, a second InGameWarning is discarded until the
    /// first one closes.
    /// </summary>
    bool CanDisplayMessage(SPConstants.InfoMessageType messageType)
    {
        if (messageType == SPConstants.InfoMessageType.Welcome)
        {
            return displayWelcomeMessage;
        }
        return !messageDataList.Exists(data => data.messageType == messageType);
    }

    public void DisplayWelcomeMessage()
    {
        string welcomeMessage = LocalizationManager.instance.GetLocalizedValue("kcWelcome");
        AddMessageToQueue(welcomeMessage + " " + ProfileViewModel.instance.myProfile.Name.ToUpperTR() + "!", SPConstants.InfoMessageType.Welcome, SPConstants.FeedbackType.Info, null);
        // Cleared after queueing, so any later call fails the CanDisplayMessage check.
        displayWelcomeMessage = false;
    }

    public void DisplayInfoMessage(string message, SPConstants.InfoMessageType messageType, UnityEngine.Events.UnityAction callback = null)
    {
        AddMessageToQueue(message, messageType, SPConstants.FeedbackType.Info, callback);
    }

    public void DisplayNegativeMessage(string message, SPConstants.InfoMessageType messageType, UnityEngine.Events.UnityAction callback = null)
    {
        AddMessageToQueue(message, messageType, SPConstants.FeedbackType.Negative, callback);
    }

    public void DisplayPositiveMessage(string message, SPConstants.InfoMessageType messageType, UnityEngine.Events.UnityAction callback = null)
    {
        AddMessageToQueue(message, messageType, SPConstants.FeedbackType.Positive, callback);
    }

    void AddMessageToQueue(string message, SPConstants.InfoMessageType messageType, SPConstants.FeedbackType feedbackType, UnityEngine.Events.UnityAction callback = null)
    {
        if (!CanDisplayMessage(messageType))
        {
            return;
        }
        messageDataList.Add(new MessageData(message, messageType, feedbackType, callback));
        // A count of 1 means the queue was empty and nothing is on screen; otherwise the new entry
        // waits until the current message closes.
        if (messageDataList.Count == 1)
        {
            CreateMessageView(messageDataList[0]);
        }

    }

    void CreateMessageView(MessageData data)
    {
        // With no parent, nothing is drawn and the entry stays at the head until SetAsActive draws
        // it.
        if (!HasCanvas)
        {
            return;
        }
        InfoMessage message = Instantiate(Resources.Load<InfoMessage>("InfoMessage"));
        // Passing false keeps the prefab's local layout, and SetAsLastSibling draws the message
        // above its siblings.
        message.transform.SetParent(parent, false);
        message.transform.SetAsLastSibling();
        message.NotifyDelegateOnClose = CreateNextMessageIfAvailable;
        message.DisplayMessage(data.message, data.feedbackType, data.callback);
        messageViewList.Add(message);
        closingDelay = 7;
        if (data.messageType == SPConstants.InfoMessageType.Welcome)
        {
            closingDelay = 3;
        }
        // Only the latest timer id is kept, and the queue moves on when the view calls
        // NotifyDelegateOnClose, which is set above.
        delayedCallId = LeanTween.delayedCall(closingDelay, message.Close).id;
    }

    private void OnDestroy()
    {
        LeanTween.cancel(delayedCallId);
    }

    /// <summary>
    /// Cancels the timer in case the view closed before it fired, then removes the head from both
    /// lists.
    /// </summary>
    void CreateNextMessageIfAvailable()
    {
        LeanTween.cancel(delayedCallId);
        messageDataList.RemoveAt(0);
        messageViewList.RemoveAt(0);
        if (messageDataList.Count > 0)
        {
            CreateMessageView(messageDataList[0]);
        }
    }
}
