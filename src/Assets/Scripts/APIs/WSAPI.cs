/*
 * Keeps one WebSocket connection to the game server, sends JSON commands over it and turns every
 * incoming message into a notification for the rest of the app. StartConnection builds the socket
 * and wires its open, message, error and close handlers, and the Connect coroutine retries
 * ConnectAsync every three seconds until the open handler sets IsConnected. Each received frame is
 * decoded and passed to ParseMessage, which routes replies by their Reply name and server events
 * by their Name, and posts typed models through NotificationCenter. The flags
 * shouldConnectToSocket, IsConnected, isDisconnectManual and isDisconnectInProgress are shared by
 * the connect, disconnect, close and reconnect paths. The public request methods each build a
 * small JObject body, wrap it in a WSCommand and send it; their results come back only as
 * notifications, never as return values.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using BaseClasses;

namespace APIs
{
    /// <summary>
    /// Singleton component that owns the socket; callers reach it through
    /// Singleton&lt;WSAPI&gt;.instance and listen for results on NotificationCenter rather than
    /// getting values back from the request methods.
    /// </summary>
    public class WSAPI : Singleton<WSAPI> 
    {
        /// <summary>
        /// Replaced with a new instance on every StartConnection call; Send, SendWithoutBodyLog and
        /// the close handler all use it, so StartConnection must have run before any request is
        /// sent.
        /// </summary>
        WebSocket ws;

        /// <summary>
        /// Gate for every connect attempt: Connect stops at once and Reconnect does nothing while
        /// it is false. ConnectToSocket sets it, while DisconnectFromSocket and LogoutUser clear
        /// it.
        /// </summary>
        public bool shouldConnectToSocket = true;
        /// <summary>
        /// Set true only by the open handler and false only by the close handler; Connect keeps
        /// retrying while it stays false.
        /// </summary>
        public bool IsConnected = false;
        /// <summary>
        /// Read by the close handler: while false, a close is treated as coming from the server and
        /// a SocketDisconnected notification is posted. ConnectToSocket clears it.
        /// </summary>
        public bool isDisconnectManual = false;
        /// <summary>
        /// Set by the Disconnect coroutine before its delay and cleared by ConnectToSocket or
        /// DisconnectFromSocket, so a connect request during the delay cancels the pending
        /// disconnect.
        /// </summary>
        bool isDisconnectInProgress = false;
        /// <summary>
        /// Reset to false on every successful open and sent as the payload of SocketDisconnected,
        /// so listeners can tell why the socket dropped.
        /// </summary>
        public bool IsMultipleConnections = false;
        /// <summary>
        /// Holds the message of the most recent socket error reported by the error handler.
        /// </summary>
        string errorMessage;

		public bool IsFacebookPause = false;


        /// <summary>
        /// Private, so outside code cannot create the component with new; it is reached through the
        /// Singleton base like the other managers here.
        /// </summary>
        WSAPI()
        {}

        // for lazy init
        public void WakeUp()
        {
            // Registers the same two handlers as Awake; the name says it is for lazy init, so it
            // is meant to be called to make the component exist and subscribe.
            SubscribeToNotificationWithSelector(SPConstants.NotificationType.SocketDisconnected, Reconnect);
            SubscribeToNotificationWithSelector(SPConstants.NotificationType.MultipleConnections, LogoutUser);
        }

        /// <summary>
        /// Unity entry point; the base Awake runs first so the singleton is set up before this
        /// component subscribes to notifications.
        /// </summary>
        void Awake()
        {
            // Calls the Singleton base setup explicitly, since declaring Awake here hides the base
            // version.
            base.Awake();

            // A server-side close posts SocketDisconnected, which comes back here and starts
            // another connect loop unless connecting was switched off.
            SubscribeToNotificationWithSelector(SPConstants.NotificationType.SocketDisconnected, Reconnect);
            SubscribeToNotificationWithSelector(SPConstants.NotificationType.MultipleConnections, LogoutUser);
        }

        /// <summary>
        /// Receives the SocketDisconnected notification; the payload is ignored and only the
        /// shouldConnectToSocket flag decides whether to retry.
        /// </summary>
        void Reconnect(Managers.Notification obj)
        {
            // A manual DisconnectFromSocket or LogoutUser clears the flag first, so their closes
            // do not cause a reconnect.
            if (shouldConnectToSocket)
            {
                // Reuses the current ws instance; no new socket or handlers are created on this
                // path.
                StartCoroutine(Connect());
            }
        }

        /// <summary>
        /// Handles MultipleConnections by switching off all further connect attempts; nothing in
        /// this method closes the socket.
        /// </summary>
        void LogoutUser(Managers.Notification not)
        {
            // Any Connect coroutine already waiting will stop after its delay, because it checks
            // this flag again on its next run.
            shouldConnectToSocket = false; 
        }

        /// <summary>
        /// Reconnects through the public path so the connect gate is turned back on as well.
        /// </summary>
        void OkAction()
        {
            ConnectToSocket();
        }
        // connect & disconnect

        public void ConnectToSocket()
        {
            // Set before the check so a Connect loop started from StartConnection is allowed to
            // run.
            shouldConnectToSocket = true;

            // Only a disconnected client gets a new socket; calling this while connected never
            // opens a second one.
            if (!IsConnected)
            {
                StartConnection();
            }
            else
            {
                // Already connected: clearing both flags cancels a pending delayed Disconnect,
                // which checks isDisconnectInProgress after its wait.
                isDisconnectManual = false;
                isDisconnectInProgress = false;

                // Posted again so listeners waiting for SocketConnected go on as if a fresh
                // connection had just opened.
                Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.SocketConnected);
            }
        }

        /// <summary>
        /// Switches off reconnects and closes the socket; the close handler still runs afterwards,
        /// but Reconnect sees the cleared flag and does not retry.
        /// </summary>
        public void DisconnectFromSocket()
        {
            // Must come before Close: the close handler may post SocketDisconnected, and Reconnect
            // only stays idle if this flag is already false.
            shouldConnectToSocket = false;

            if (ws != null)
            {
                // ws is null until StartConnection has run, so the guard lets this be called
                // before any connection exists.
                ws.Close(); // will close the connection and will release resources for websocket too
            }
            // Clears the flag so a Disconnect coroutine still waiting does not call this a second
            // time.
            isDisconnectInProgress = false;
        }

		/// <summary>
		/// Creates a fresh socket for the URL from LaunchManager, wires its four handlers, then
		/// starts the retry loop. The old ws, if any, is simply replaced.
		/// </summary>
		public void StartConnection()
		{

			// The URL comes from LaunchManager each time, so a changed server address takes effect
			// on the next call.
			ws = new WebSocket(BaseClasses.Singleton<CoreManagers.LaunchManager>.instance.GetWSURL());
			// Trace is the most verbose WebSocketSharp log level, so the library logs every step
			// of the handshake and traffic.
			ws.Log.Level = WebSocketSharp.LogLevel.Trace;

			// WebSocketSharp raises this after the handshake succeeds; setting IsConnected here is
			// what ends the Connect retry loop.
			ws.OnOpen += (sender, e) =>
				{
					Managers.LogManager.Msg("WebSocket connected...");
					// A new open clears any earlier multiple-connection state before
					// SocketConnected goes out.
					IsConnected = true;
					IsMultipleConnections = false;
					Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.SocketConnected);
				};

			// Every frame is decoded and parsed inside a try, so a bad or unexpected message is
			// logged and dropped instead of escaping the socket event.
			ws.OnMessage += (sender, e) =>
				{
					try
					{
						// RawData is decoded as UTF-8, which assumes the server sends text JSON
						// frames.
						string message = Encoding.UTF8.GetString(e.RawData);
						Managers.LogManager.Msg("WebSocket received messesage: " + message);
						// Any exception thrown while routing, such as a cast or a null Data on a
						// reply, lands in the catch below.
						ParseMessage(message);
					}
					catch(Exception ex){
						// Logs the stack trace and message only; the socket stays open and later
						// messages are still processed.
						Managers.LogManager.Msg("On message error: " + ex.StackTrace + "  - " + ex.Message);
					}
				};

			// Only logs and stores the message; reconnect handling is left to the close handler.
			ws.OnError += (sender, e) =>
				{
					Managers.LogManager.Msg("WebSocket error: " + e.Message);
					errorMessage = e.Message;
				};

			// IsConnected is the guard against handling the same close twice; it is cleared only
			// at the end of this handler.
			ws.OnClose += (sender, e) =>
				{
					// fires also on ws.Close()
					if (IsConnected == false)
					{
						// A close that arrives while IsConnected is already false is ignored, so
						// no extra SocketDisconnected notification is posted.
						return; // duplicate event
					}
					Managers.LogManager.Msg("WebSocket closed: " + e.Reason);

					// While isDisconnectManual is false the close is handled as an unexpected
					// disconnect from the server.
					if (!isDisconnectManual) //  Server kicked us out for some reason
					{
						// Explicit Close after a server-side close, which the original comment
						// ties to later connects crashing on iOS.
						ws.Close(); // call close manualy, otherwise subsequent WS.Connect may crash my app ( IOS )
						// IsMultipleConnections goes with the notification; Reconnect listens for
						// this and starts a new Connect loop if connecting is still allowed.
						Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.SocketDisconnected, IsMultipleConnections);
					}

					// Cleared last, so the guard above stays true while the notification is being
					// posted.
					IsConnected = false;
				};
			// Starts the first attempt; later attempts are chained by Connect itself.
			StartCoroutine(Connect());
		}


		/// <summary>
		/// Retry loop: one ConnectAsync, a three-second wait, then a new coroutine if the open
		/// handler has not set IsConnected. With a server that answers in one second the loop ends
		/// after the first wait; with the server down it tries again every three seconds until
		/// connecting is switched off.
		/// </summary>
		IEnumerator Connect()
        {
            // Stops at once when already connected or when DisconnectFromSocket or LogoutUser has
            // cleared the flag.
            if (IsConnected == true || !shouldConnectToSocket)
                yield break;

            // Non-blocking; success is seen only through the open handler changing IsConnected.
            ws.ConnectAsync();
            // Fixed three-second gap between attempts, measured in Unity scaled time.
            yield return new WaitForSeconds(3.0f);

            // Still not connected after the wait: a new coroutine repeats the attempt, and its
            // first check ends the loop once connecting is switched off.
            if (IsConnected == false)
            {
                StartCoroutine(Connect());
            }
        }

        /// <summary>
        /// Delayed disconnect: marks a disconnect as pending, waits the given number of seconds,
        /// and closes only if nothing cleared the mark in between. A ConnectToSocket call during
        /// the wait clears it and so cancels the close.
        /// </summary>
        IEnumerator Disconnect(int delay)
        {
            if (IsConnected == false)
            {
                yield break;
            }
            // Set only after the connected check, so nothing is marked pending for a socket that
            // is already down.
            isDisconnectInProgress = true;

            yield return new WaitForSeconds(delay);

            // ConnectToSocket and DisconnectFromSocket both clear this flag; either one during the
            // wait stops the close here.
            if (isDisconnectInProgress)
            {
                DisconnectFromSocket();
            }
        }

        /// <summary>
        /// Serializes the command once for the log and once for sending, so the full JSON body,
        /// including any payload, appears in the log.
        /// </summary>
        public void Send (Models.WSCommand cmd)
        {
            Managers.LogManager.Msg("WSAPI Sent -> " + cmd.ToJSON());
            // ws must already exist from StartConnection.
            ws.Send(cmd.ToJSON());
        }

        /// <summary>
        /// Logs only the given command name instead of the JSON, which keeps credential and token
        /// bodies out of the log; the full JSON is still sent.
        /// </summary>
        void SendWithoutBodyLog(Models.WSCommand cmd, string command)
        {
            Managers.LogManager.Msg("WSAPI Sent -> " + command);
            ws.Send(cmd.ToJSON());
        }

        /// <summary>
        /// Shows the VIP-required message for gifts on Unity's main thread; it is called from
        /// ParseMessage, which runs inside the socket message handler.
        /// </summary>
        void ShowGiftVipErrorMEssage()
        {
            // The dispatch moves the UI work off the socket callback, since Unity objects are
            // created inside it.
            UnityThreadHelper.Dispatcher.Dispatch(() =>
                {
                    Singleton<InfoMessageManager>.instance.DisplayNegativeMessage(Singleton<LocalizationManager>.instance.GetLocalizedValue("kGiftVIPError"), SPConstants.InfoMessageType.SendVipGiftError, () => { 

                        // The flag is set before the Shop prefab is created so the shop can open
                        // on its VIP tab; the shop is parented under the object tagged Scene.
                        Singleton<ShopManager>.instance.ShouldOpenVIPTab = true;
                        Instantiate(Resources.Load<Shop>("Shop"), GameObject.FindGameObjectWithTag("Scene").transform, false); 

                    });
                });			
        }

        /// <summary>
        /// Same flow as the gift VIP message with a different localized text, reused for private
        /// chat; it even passes the same message type.
        /// </summary>
        void ShowPrivateChatEmojiErrorMessage()
        {
            UnityThreadHelper.Dispatcher.Dispatch(() =>
                {
                    Singleton<InfoMessageManager>.instance.DisplayNegativeMessage(Singleton<LocalizationManager>.instance.GetLocalizedValue("kPrivateMessageVIP"), SPConstants.InfoMessageType.SendVipGiftError, () => { 

                        Singleton<ShopManager>.instance.ShouldOpenVIPTab = true;
                        Instantiate(Resources.Load<Shop>("Shop"), GameObject.FindGameObjectWithTag("Scene").transform, false); 

                    });
                });
        }

        /// <summary>
        /// Last gem amount read from a failed request's Data; written inside the dispatched block
        /// of ShowUnsufficientCoinPopup.
        /// </summary>
        int requiredGem = 0;
        /// <summary>
        /// Chooses a popup for a failed purchase-like request on the main thread. With Data null it
        /// uses the error code; with Data set it reads Data as a gem count. Example: error
        /// insufficient_coin and Data null opens RedirectToShopPopup with InsufficientCoin; Data 25
        /// opens GemConversionPopup set to 25; Data 0 shows nothing.
        /// </summary>
        void ShowUnsufficientCoinPopup(Models.WSMessage msg)
        {
            UnityThreadHelper.Dispatcher.Dispatch(() =>
                {
                    // Any other error with no Data, such as a not_vip error arriving through the
                    // send_gift path, shows no popup.
                    if(msg.Data == null && msg.Error != "insufficient_gem" && msg.Error != "insufficient_coin")
                        return;
                    // No Data means the server only gave an error code, so the player is sent
                    // toward the shop with the matching reason.
                    if(msg.Data == null)
                    {
                        RedirectToShopPopup redirectPopup = Instantiate(Resources.Load<RedirectToShopPopup>("RedirectToShopPopup"), GameObject.FindGameObjectWithTag("Scene").transform);

                        // Both popup reasons map one-to-one from the two accepted error strings;
                        // the earlier check ensures one of them matched.
                        if(msg.Error == "insufficient_gem")
                        {
                            redirectPopup.SetData(RedirectToShopPopup.RedirectReason.InsufficientGem);
                        }
                        else if(msg.Error == "insufficient_coin")
                        {
                            redirectPopup.SetData(RedirectToShopPopup.RedirectReason.InsufficientCoin);
                        }                        
                    }
                    else // gem
                    {
                        // Data must hold an integer value here; anything else makes Value<int>
                        // throw inside the dispatched action.
                        requiredGem = msg.Data.Value<int>();
                        // A zero amount opens no popup.
                        if (requiredGem != 0)
                        {
                            GemConversionPopup gemConversionPopup = Instantiate(Resources.Load<GemConversionPopup>("GemConversionPopup"), GameObject.FindGameObjectWithTag("Scene").transform);
                            gemConversionPopup.SetData(requiredGem);
                        }
                    }
                });
        }

        /// <summary>
        /// Routes one decoded JSON message. Messages that are not events are replies matched on
        /// Reply; events are matched on Name. Each case builds a model from Data and posts it;
        /// names with no case are dropped silently.
        /// </summary>
        void ParseMessage(string message)
        {
            Managers.LogManager.Msg("WSAPI Received -> " + message);

            // Throws on malformed JSON; the exception is caught and logged by the socket message
            // handler.
            Models.WSMessage msg = Newtonsoft.Json.JsonConvert.DeserializeObject<Models.WSMessage>(message); 

            // maintenance is handled seperately

            if (msg.Error != null && msg.Error == "maintenance")
            {
                // Maintenance messages are ignored here; whatever handles maintenance works
                // outside this method.
                return;
            }

            // IsEvent separates replies to this client's commands from messages the server pushes
            // on its own.
            if (msg.IsEvent() == false)
            {
                // Most reply cases post only when HasError is false; some also post an error
                // notification, and any other error is dropped.
                switch (msg.Reply)
                {
                    case "login":
                        // A successful login posts the parsed login info; only the not_found and
                        // banned errors are reported, and any other login error posts nothing.
                        if (msg.HasError() == false)
                        {
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.LoggedIn, (MLoginInfo)msg.Data.ToObject(typeof(MLoginInfo)));
                        }
                        else if (msg.Error == "not_found")
                        {
                            // The raw error string is the payload, so listeners can check the
                            // code.
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.LoginError, msg.Error);
                        }
                        else if (msg.Error == "banned")
                        {
                            // Ban details come from Data, so a banned reply is expected to carry a
                            // body.
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.LoginBanned, (MLoginBanInfo)msg.Data.ToObject(typeof(MLoginBanInfo)));
                        }
                        break;

                    case "guest_can_transform":
                        if (msg.HasError() == false)
                        {
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.GuestCanTransformOk);
                        }
                        else
                        {
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.GuestCanTransformError, msg.Error);
                        }

                        break;

                    case "transform_guest_fb":
                        if (msg.HasError() == false)
                        {
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.GuestTransformFbOk);
                        }
                        else
                        {
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.GuestTransformFbError, msg.Error);
                        }
                        break;

                    case "my_profile":
                        if (msg.HasError() == false)
                        {
                            // One reply fans out into four notifications read from the profile,
                            // settings, extra and blocked keys of Data, posted in that order.
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.ProfileReceived, new MProfile(((JObject)msg.Data).Value<JToken>("profile")));
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.ProfileSettingsRecieved, new MProfileSettings(((JObject)msg.Data).Value<JToken>("settings")));
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.ProfileExtraReceived, new MProfileExtra(((JObject)msg.Data).Value<JToken>("extra")));
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.ProfileBlockedReceived, ((JObject)msg.Data).Value<JArray>("blocked"));
                        }
                        break;

                    case "stand_table":
                        if (msg.HasError() == false)
                        {
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.StandTable);
                        }
                        break;

                    case "leave_table":
                        if (msg.HasError() == false)
                        {
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.LeaveTable);
                        }
                        break;

                    case "sit_table":
                        if (msg.HasError() == false)
                        {
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.SitTable, new MPlayer(msg.Data));
                        }
                        break;

                    case "quick_play":
                        if(msg.HasError() == false)
                        {
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.QuickPlayRecieved, new MTable(msg.Data));
                        }
                        else
                        {
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.QuickPlayRecievedError);
                            // The error notification is posted first, then the popup check runs,
                            // which may show a shop redirect or gem conversion popup.
                            ShowUnsufficientCoinPopup(msg);
                        }
                        break;

                    case "bid":
                        if (msg.HasError() == false)
                        {
                            // A bid reply carries its result name; only next_state and
                            // next_bidding post anything, the same notifications the matching
                            // events post.
                            switch (msg.Name)
                            {
                                case "next_state":
                                    Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.NextState, new MNextStateData(msg.Data));

                                    break;

                                case "next_bidding":
                                    Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.NextBidding, new MNextBiddingData(msg.Data));
                                    break;
                                   
                            }
                        }
                        break;

                    case "set_trump":
                        if (msg.HasError() == false)
                        {
                            // Only the next_state result of a trump choice is posted.
                            switch (msg.Name)
                            {
                                case "next_state":
                                    Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.NextState, new MNextStateData(msg.Data));

                                    break;
                            }
                        }
                        break;

                    case "play":
                        if (msg.HasError() == false)
                        {
                            // Results of a play command reuse the notifications of the matching
                            // events below, so a listener for NextTurn gets both the reply and the
                            // event.
                            switch (msg.Name)
                            {
                                case "next_turn":
                                    Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.NextTurn, new MNextTurnData(msg.Data));

                                    break;

                                case "next_round":
                                    Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.NextRound, new MNextRoundData(msg.Data));
                                    break;

                                case "next_trick":
                                    Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.NextTrick, new MNextTrickData(msg.Data));
                                    break;
                                case "game_over":
                                    Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.GameOver, new MGameOverData(msg.Data));
                                    break;
                                    
                            }
                        }
                        break;

                    case "go_last_seat":
                        // Both branches post, so a go-last-seat request always gets either a
                        // result or an error notification.
                        if(msg.HasError() == false)
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.GoLastSeat, new MGoLastSeatData(msg.Data));
                        else
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.GoLastSeatError);

                        break;

                    case "get_table_chat_msgs":
                        if(msg.HasError() == false)
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.TableChatMsgs, new MTableChatMsgs(msg.Data));

                        break;

                    case "set_avatar":
                        // On error an empty JObject is passed instead of Data, so SetAvatarResult
                        // always receives a JSON object along with the error flag.
                        Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.AvatarChanged, new SetAvatarResult(msg.HasError() ? new JObject() : msg.Data, msg.HasError()));

                        break;


                    case "set_nickname":
                        // Posted on success and on failure; Data is passed as it is together with
                        // the error flag.
                        Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.SetNickNameRecieved, new SetNickNameResult(msg.Data, msg.HasError()));

                        break;

                    case "set_private_status":
                        // Data is converted to a bool before the error flag is checked, so a reply
                        // whose Data cannot be converted throws here and the notification is not
                        // posted.
                        Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.PrivacyStatusRecieved, new SetPrivacyStatusResult(Convert.ToBoolean(msg.Data), msg.HasError()));
                        break;

                    case "get_chat_sessions":
                        if(msg.HasError() == false)
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.ChatSessionsReceived, new MChatSessions(msg.Data));
                        
                        break;

                    case "get_chat_session_info":
                        if(msg.HasError() == false)
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.ChatSessionInfoReceived, new MChatSessionInfo(msg.Data));

                        break;

                    case "get_chat_session_msgs":
                        if(msg.HasError() == false)
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.ChatMessagesReceived, new MChatMessages(msg.Data));

                        break;

                    case "send_chat_msg":
                        if (msg.HasError() == false)
                        {
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.ChatMesssageSent, new MChatMsg(msg.Data));
                        }
                        else
                        {
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.SendChatMessageError, msg.Error);
                            // The error is always posted; only not_vip also opens the VIP message
                            // that leads to the shop.
                            if (msg.Error == "not_vip")
                            {
                                ShowPrivateChatEmojiErrorMessage();
                            }
                        }
                        break;

                    case "block":
                        if (msg.HasError() == false)
                        {
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.UserBlocked, msg.Data.Value<string>("user_id"));
                        }
                        break;

                    case "unblock":
                        if (msg.HasError() == false)
                        {
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.UserUnblocked, msg.Data.Value<string>("user_id"));
                        }
                        break;

                    case "delete_chat_session":
                        if(msg.HasError() == false)
                        {
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.ChatSessionDeleted);
                        }

                        break;

                    case "lobby":
                        if (msg.HasError() == false)
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.LobbyReceived, new MLobby(msg.Data));

                        break;

                    case "go_to_table":
                        if(msg.HasError() == false)
                        {
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.GoToTable, new MTable(msg.Data));
                        }
                        else
                        {
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.GoToTableError, msg.Error);

                            ShowUnsufficientCoinPopup(msg);
                        }
                        break;

                    case "get_friends_data":
                        if(msg.HasError() == false)
                        {
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.FriendsDataReceived, new MFriendsData(msg.Data));
                        }
                        break;

                    case "get_friend_requests":
                        if(msg.HasError() == false)
                        {
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.FriendRequestsReceived, new MFriendRequests(msg.Data));
                        }
                        break;

                    case "get_invited_friends":
                        if(msg.HasError() == false)
                        {
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.InvitedFriendsReceived, ((JObject)msg.Data).Value<JArray>("invited_friends"));
                        }
                        break;

                    case "store_purchase":
                        if(msg.HasError() == false)
                        {
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.StorePurchase, new MPurchaseData(msg.Data));
                        }
                        else
                        {
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.StorePurchaseFailed, msg.Error);
                        }
                        break;

                    case "iap_purchase":
                        if(msg.HasError() == false)
                        {
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.IAPurchase, new MPurchaseData(msg.Data));
                        }
                        else
                        {
                            if(msg.Error == "existing_purchase")
                            {
                                Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.IAPExistingPurchase, msg.Error);
                            }
                            else
                            {
                                Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.IAPurchaseFailed, msg.Error);
                            }
                        }
                        break;

                    case "get_leaderboard":
                        if(msg.HasError() == false)
                        {
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.LeaderboardDataReceived, new MLeaderboard(msg.Data));
                        }
                        else
                        {
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.LeaderboardError, msg.Error);
                        }
                        break;

                    case "get_friends_leaderboard":
                        if(msg.HasError() == false)
                        {
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.FriendsLeaderboardReceived, new MFriendsLeaderboard(msg.Data));
                        }
                        break;

                    case "get_top_100":
                        if(msg.HasError() == false)
                        {
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.Top100Received, new MTop100(msg.Data));
                        }
                        break;

                    case "send_gift":
                        if(msg.HasError() == false)
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.SendGiftResult, new MItem(msg.Data));
                        else
                        {
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.SendGiftError, msg.Error);

                            // not_vip opens the VIP message; every other error goes to the coin
                            // popup check, which shows nothing unless Data is set or the error is
                            // one of the insufficient codes.
                            if (msg.Error == "not_vip")
                            {
                                ShowGiftVipErrorMEssage();
                            }
                            else
                            {
                                ShowUnsufficientCoinPopup(msg);
                            }
                        }
                        break;

                    case "get_dlb_state":
                        if(msg.HasError() == false)
                        {
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.SevenDaysBonusRecieved, new SevenDayData(msg.Data));
                        }
                        break;

                    case "claim_dlb":
                        if(msg.HasError() == false)
                        {
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.SevenDaysBonusClaimResult, new SevenDayRewardResult(msg.Data));
                        }
                        break;

                    case "convert_gem_to_coin":
                        if(msg.HasError() == false)
                        {
                            // The model is built before posting so listeners receive the parsed
                            // conversion result.
                            MGemConversionData data = new MGemConversionData(msg.Data);
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.ConvertGemDataReceived, data);
                        }
                        break;

                    case "add_friend":
                        if(msg.HasError() == false)
                        {
                            // The success payload is wrapped as a friend request model.
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.FriendRequestSent, new MFriendRequest(msg.Data));
                        }
                        break;

                    case "remove_friend":
                        if(msg.HasError() == false)
                        {
                            // The removed friend comes back as a profile model.
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.FriendRemoved, new MProfile(msg.Data));
                        }
                        break;

                    case "report":
                        if(msg.HasError() == false)
                        {
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.UserReported);
                        }
                        else
                        {
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.UserReportErr, msg.Error);

                        }
                        break;

                    case "claim_banner_reward":
                        if (msg.HasError() == false)
                        {
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.BannerRewardClaimed, new MBannerClaimData(msg.Data));
                        }
                        break;

                    case "get_table_invite_list":
                        if (msg.HasError() == false)
                        {
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.TableInviteListReceived, new TableInviteList(msg.Data));
                        }
                        break;

                    case "invite_table":
                        if (msg.HasError() == false)
                        {
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.InviteTableOk);
                        }
                        break;

                    case "invite_friends":
                        if (msg.HasError() == false)
                        {
                            // Data is converted straight into the result type with ToObject.
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.InviteFriendsResultReceived, (MInviteFriendsResult)msg.Data.ToObject(typeof(MInviteFriendsResult)));
                        }
                        break;
                        
                }
            }
            else
            {
                // Server-pushed events; most cases post without checking HasError, only the gift,
                // item and invite cases check it.
                switch (msg.Name)
                {
                    case "user_joined_table":
                        // Only the user_info key of Data is turned into the profile.
                        Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.PlayerJoined, new MProfile(((JObject)msg.Data).Value<JToken>("user_info")));

                        break;

                    case "user_left_table":
                        Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.PlayerLeft, ((JObject)msg.Data).Value<string>("user_id"));

                        break;

                    case "next_state":
                        Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.NextState, new MNextStateData(msg.Data));

                        break;

                    case "next_bidding":
                        Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.NextBidding, new MNextBiddingData(msg.Data));
                        break;

                    case "reset_table":
                        Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.ResetTable, new MTable(msg.Data));
                        break;

                    case "player_sit":
                        Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.PlayerSit, new MPlayer(msg.Data));

                        break;

                    case "player_stand":
                        Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.PlayerStand, new MPlayer(msg.Data));

                        break;

                    case "start_count_down":
                        // The explicit cast needs Data to hold an integer value, otherwise it
                        // throws and is logged by the message handler.
                        Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.StartCountDown, (int)msg.Data);
                        break;

                    case "start_game":
                        Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.StartGame, new MTable(msg.Data));
                        break;

                    case "timeout_turn":
                        Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.TurnTimedOut, new MTimeOutTurnData(msg.Data));

                        break;

                    case "next_turn":
                        Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.NextTurn, new MNextTurnData(msg.Data));

                        break;

                    case "next_round":
                        Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.NextRound, new MNextRoundData(msg.Data));

                        break;

                    case "start_next_round":
                        Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.StartNextRound, new MTable(msg.Data));
                        break;

                    case "next_trick":
                        Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.NextTrick, new MNextTrickData(msg.Data));
                        break;

                    case "game_over":
                        Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.GameOver, new MGameOverData(msg.Data));
                        break;

                    case "kicked_from_table":
                        // Carries no payload; listeners only learn that the kick happened.
                        Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.KickedFromTable);

                        break;

                    case "spades_broken":
                        Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.SpadesBroken);

                        break;

                    case "trump_set":
                        Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.TrumpSet);

                        break;

                    case "received_table_msg":
                        Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.TableMsgReceived, new MChatMsg(msg.Data));

                        break;

                    case "chat_msg_received":
                        Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.ChatMessageReceived, new MChatMsg(msg.Data));

                        break;

                    case "received_gift":
                        // Errors on this event are dropped rather than reported.
                        if(msg.HasError() == false)
                        {
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.ReceivedGift, new MReceivedGiftData(msg.Data));
                        }
                        break;

                    case "item_changed":
                        if(msg.HasError() == false)
                        {
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.ItemChanged, new MItemChangedData(msg.Data));
                        }
                        break;

                    case "item_selected":
                        if(msg.HasError() == false)
                        {
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.ItemSelected, new MItem(msg.Data));
                        }
                        break;
                    case "friend_request_received":
                        MProfile profile = new MProfile(msg.Data);
                        // Marked before posting so the receiver can tell this profile from a
                        // regular friend profile.
                        profile.IsFriendRequest = true;

                        Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.FriendRequestReceived, profile);
                        break;

                    case "friend_logged_in":
                        Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.FriendLoggedIn, new MProfile(msg.Data));
                        break;

                    case "invite_reward":
                        if (msg.HasError() == false)
                        {
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.InviteFriendsRewardceived, (MInviteFriendsResult)msg.Data.ToObject(typeof(MInviteFriendsResult)));
                        }
                        break;

                    case "invite_table_received":
                        if (msg.HasError() == false)
                        {
                            // When invites are turned off in settings the event is dropped here
                            // and no notification is posted.
                            if (!Singleton<Managers.SettingsManager>.instance.IsInviteEnabled)
                            {
                                return;
                            }
                            Singleton<Managers.NotificationCenter>.instance.PostNotification(this, SPConstants.NotificationType.InviteTableReceived, new TableInvitation(msg.Data));
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Builds and sends the login command once the advertising id lookup finishes. The body
        /// carries the login type, both credentials, platform, device id, ad id and app version,
        /// and it is logged by name only.
        /// </summary>
        public void Login(Credentials cred)
        {
            // A null credential sends nothing and posts nothing.
            if (cred == null)
            {
                return;
            }
            // Default platform value; the runtime checks below replace it with ios or android on
            // those players.
            string platform = "facebook";

            if (Application.platform == RuntimePlatform.IPhonePlayer)
                platform = "ios";
            else if (Application.platform == RuntimePlatform.Android)
                platform = "android";

            // Captured before the async callback, so the callback uses values read at call time.
            string deviceId = SystemInfo.deviceUniqueIdentifier;
            string adId = string.Empty;

			// Called either by Unity with the advertising result or directly below when the
			// request is not supported; both paths send the same login body.
			Application.AdvertisingIdentifierCallback sendLogin = (advertisingId, trackingEnabled, idFaError) =>
                {
                    // The ad id is used only when tracking is enabled and no error came back;
                    // otherwise it stays empty.
                    if(trackingEnabled == true && string.IsNullOrEmpty(idFaError))
                    {
                        adId = advertisingId;
                    }

                    JObject body = new JObject();
                    body.Add("method", cred.LoginTypeStr);
                    body.Add("credential1", cred.Credential1);
                    body.Add("credential2", cred.Credential2);
                    body.Add("platform", platform);
                    body.Add("device_id", deviceId);
                    body.Add("ad_id", adId);
                    body.Add("version", Application.version);

                    Models.WSCommand cmd = new Models.WSCommand("login", body);
                    // Logs only the word login so credentials are not written to the log.
                    SendWithoutBodyLog(cmd, "login");
                };
            // When the async request cannot be started the callback is never called by Unity, so
            // it is called here with empty values and tracking off; the login is then sent at once
            // with an empty ad id.
            if (!Application.RequestAdvertisingIdentifierAsync(sendLogin))
            {
                sendLogin(string.Empty, false, string.Empty);
            }
        }

        /// <summary>
        /// Asks the server whether a guest account can be changed to the account with this id; the
        /// answer arrives as GuestCanTransformOk or GuestCanTransformError.
        /// </summary>
        public void GuestCanTransform(string fbId)
        {
            JObject body = new JObject();
            body.Add("credential", fbId);
            body.Add("type", "fb");

            Models.WSCommand cmd = new Models.WSCommand("guest_can_transform", body);

            Send(cmd);
        }

        /// <summary>
        /// Sends the account id, access token and profile as one command, logged by name only so
        /// the token stays out of the log.
        /// </summary>
        public void TransformGuestFb(string fbId, string accessToken, string profileJson)
        {
            JObject body = new JObject();
            body.Add("fb_id", fbId);
            body.Add("access_token", accessToken);
            // The profile text is parsed so it is nested as a JSON object instead of a string;
            // invalid JSON makes JObject.Parse throw before anything is sent.
            body.Add("profile", JObject.Parse(profileJson.ToString()));

            Models.WSCommand cmd = new Models.WSCommand("transform_guest_fb", body);

            SendWithoutBodyLog(cmd, "transform_guest_fb");
        }



        // LastSeat
        public void GoLastSeat()
        {
            // Command with no body; the reply is posted as GoLastSeat or GoLastSeatError.
            Models.WSCommand cmd = new Models.WSCommand("go_last_seat");

            Send(cmd);
            Debug.Log("DONT DELETE THIS");
        }

        // Profile

        public void Profile()
        {
            // The reply fans out into the four profile notifications in ParseMessage.
            Models.WSCommand cmd = new Models.WSCommand("my_profile");

            Send(cmd);
        }

        // quick play

        public void QuickPlay(string gameType)
        {
            // Reply goes to QuickPlayRecieved, or to QuickPlayRecievedError plus a possible shop
            // popup on failure.
            JObject body = new JObject();
            body.Add("game_type", gameType);

            Models.WSCommand cmd = new Models.WSCommand("quick_play", body);

            Send(cmd);
        }

        // Quick Play With RoomID

        public void QuickPlay(string gameType, int roomId)
        {
            JObject body = new JObject();
            body.Add("game_type", gameType);

            // Same command as the overload above, with a room id added to the body.
            body.Add("room_id", roomId);

            Models.WSCommand cmd = new Models.WSCommand("quick_play", body);

            Send(cmd);
        }

        // Bid

        public void Bid(int bid)
        {

            // Sends the bid value as given; the result comes back through NextState or
            // NextBidding.
            JObject body = new JObject();
            body.Add("bid", bid);

            Models.WSCommand cmd = new Models.WSCommand("bid", body);

            Send(cmd);
        }

        // Set Trump 

        public void SetTrump(int selectedTrump)
        {

            // The trump value is sent as an integer code; the reply can post NextState.
            JObject body = new JObject();
            body.Add("trump", selectedTrump);

            Models.WSCommand cmd = new Models.WSCommand("set_trump", body);

            Send(cmd);
        }

        // Play

        public void ThrowCard(MCard card)
        {
            // throw card

            JObject body = new JObject();
            // Example of the final nesting: a card becomes
            // {"cmd":{"name":"throw_card","data":{"card":...}}} inside a play command.
            body.Add("card", card.ToObject());

            // cmd

            JObject gameCmd = new JObject();
            gameCmd.Add("name", "throw_card");
            gameCmd.Add("data", body);

            // Goes through Play, which adds the outer cmd wrapper.
            Play(gameCmd);
        }

        /// <summary>
        /// Wraps any game command object under cmd in a play command; the results come back as play
        /// replies routed by Name.
        /// </summary>
        public void Play(JObject gameCmd)
        {

            JObject body = new JObject();
            body.Add("cmd", gameCmd);

            Models.WSCommand cmd = new Models.WSCommand("play", body);

            Send(cmd);
        }

        public void StandTable()
        {
            // Success posts StandTable; an error reply posts nothing.
            Models.WSCommand cmd = new Models.WSCommand("stand_table");

            Send(cmd);
        }

        /// <summary>
        /// The seat number is sent as given; success posts SitTable with the player model from
        /// Data.
        /// </summary>
        public void SitTable(int seat)
        {
            JObject body = new JObject();
            body.Add("seat", seat);

            Models.WSCommand cmd = new Models.WSCommand("sit_table", body);

            Send(cmd);
        }

        public void LeaveTable()
        {
            // Success posts LeaveTable; an error reply posts nothing.
            Models.WSCommand cmd = new Models.WSCommand("leave_table");

            Send(cmd);
        }

        /// <summary>
        /// Requests one page of table chat; success posts TableChatMsgs.
        /// </summary>
        public void GetTableChatMsgs(int Page)
        {
            JObject body = new JObject();
            body.Add("page", Page);

            Models.WSCommand cmd = new Models.WSCommand("get_table_chat_msgs", body);

            Send(cmd);
        }

        /// <summary>
        /// The three table chat senders share one command and differ only in the type code and the
        /// payload key: body, emoji_id or msg_id.
        /// </summary>
        public void SendTableChatMsg(string Msg)
        {
            JObject body = new JObject();
            // The enum is turned back into the server's type value by SharedTransformers.
            body.Add("type", SharedTransformers.ReverseTransformMessageType(SPConstants.MessageType.Message));
            body.Add("body", Msg);

            Models.WSCommand cmd = new Models.WSCommand("send_table_chat_msg", body);

            Send(cmd);
        }

        /// <summary>
        /// Emoji form of the table chat command; only the emoji id goes with it.
        /// </summary>
        public void SendTableEmoji(int emojiId)
        {
            JObject body = new JObject();
            body.Add("type", SharedTransformers.ReverseTransformMessageType(SPConstants.MessageType.Emoji));
            body.Add("emoji_id", emojiId);

            Models.WSCommand cmd = new Models.WSCommand("send_table_chat_msg", body);

            Send(cmd);
        }

        /// <summary>
        /// Quick-message form; the message is chosen by id instead of text.
        /// </summary>
        public void SendTableQuickMessage(int messageId)
        {
            JObject body = new JObject();
            body.Add("type", SharedTransformers.ReverseTransformMessageType(SPConstants.MessageType.QuickMessage));
            body.Add("msg_id", messageId);

            Models.WSCommand cmd = new Models.WSCommand("send_table_chat_msg", body);

            Send(cmd);
        }

        /// <summary>
        /// Text form of a private message; a reply error of not_vip also opens the VIP message.
        /// </summary>
        public void SendPrivateMessage(string toId, string body)
        {
            JObject jsonObject = new JObject();
            jsonObject.Add("participant_id", toId);
            jsonObject.Add("type", SharedTransformers.ReverseTransformMessageType(SPConstants.MessageType.Message));
            jsonObject.Add("body", body);
            // -1 marks that no emoji is attached to a text message.
            jsonObject.Add("emoji_type", -1);
            // Every private message is sent with the same fixed correlation id.
            jsonObject.Add("corr_id", "1");

            Models.WSCommand cmd = new Models.WSCommand("send_chat_msg", jsonObject);

            Send(cmd);
        }

        /// <summary>
        /// Emoji form of a private message: the body is empty and the emoji id goes in emoji_type.
        /// </summary>
        public void SendPrivateEmoji(string toId, int emojiId)
        {
            JObject jsonObject = new JObject();
            jsonObject.Add("participant_id", toId);
            jsonObject.Add("type", SharedTransformers.ReverseTransformMessageType(SPConstants.MessageType.Emoji));
            jsonObject.Add("body", string.Empty);
            jsonObject.Add("emoji_type", emojiId);
            jsonObject.Add("corr_id", "1");

            Models.WSCommand cmd = new Models.WSCommand("send_chat_msg", jsonObject);

            Send(cmd);
        }
            
        /// <summary>
        /// Success posts ChatSessionsReceived with the parsed list.
        /// </summary>
        public void GetChatSessions()
        {
            Models.WSCommand cmd = new Models.WSCommand("get_chat_sessions");

            Send(cmd);
        }

        /// <summary>
        /// Success posts ChatSessionInfoReceived for the given participant.
        /// </summary>
        public void GetChatSessionInfo(string participantId)
        {
            JObject body = new JObject();
            body.Add("participant_id", participantId);

            Models.WSCommand cmd = new Models.WSCommand("get_chat_session_info", body);

            Send(cmd);
        }

        /// <summary>
        /// Pages back through a chat; with the default empty id the before_msg_id key is left out
        /// of the body.
        /// </summary>
        public void GetChatSessionMessages(string participantId, string beforeMessageId = "")
        {
            JObject body = new JObject();
            body.Add("participant_id", participantId);

            // Only an exactly empty string is skipped; null is not equal to empty, so a null id is
            // added to the body.
            if (beforeMessageId != string.Empty)
            {  
                body.Add("before_msg_id", beforeMessageId);
            }

            Models.WSCommand cmd = new Models.WSCommand("get_chat_session_msgs", body);

            Send(cmd);
        }



        /// <summary>
        /// Success posts ChatSessionDeleted with no payload.
        /// </summary>
        public void DeleteChatSession(string participantId)
        {
            JObject body = new JObject();
            body.Add("participant_id", participantId);

            Models.WSCommand cmd = new Models.WSCommand("delete_chat_session", body);

            Send(cmd);
        }

        /// <summary>
        /// ParseMessage has no reply case for this command name, so any response to it posts
        /// nothing.
        /// </summary>
        public void SetLastReadMessageId(string participantId, string msgId)
        {
            JObject body = new JObject();
            body.Add("participant_id", participantId);
            body.Add("msg_id", msgId);

            Models.WSCommand cmd = new Models.WSCommand("set_last_read_msg_id", body);

            Send(cmd);
        }

        /// <summary>
        /// ParseMessage has no reply case for this command name.
        /// </summary>
        public void AcceptChatSession(string participantId)
        {
            JObject body = new JObject();
            body.Add("participant_id", participantId);

            Models.WSCommand cmd = new Models.WSCommand("accept_chat_session", body);

            Send(cmd);
        }

        /// <summary>
        /// Success posts UserBlocked with the user_id read back from the reply Data.
        /// </summary>
        public void BlockUser(string userId)
        {
            JObject body = new JObject();
            body.Add("user_id", userId);

            Models.WSCommand cmd = new Models.WSCommand("block", body);

            Send(cmd);
        }

        /// <summary>
        /// Success posts UserUnblocked with the user_id from the reply Data.
        /// </summary>
        public void UnblockUser(string userId)
        {
            JObject body = new JObject();
            body.Add("user_id", userId);

            Models.WSCommand cmd = new Models.WSCommand("unblock", body);

            Send(cmd);
        }

        /// <summary>
        /// Success posts LobbyReceived with the lobby model.
        /// </summary>
        public void GetLobbyData()
        {
            Models.WSCommand cmd = new Models.WSCommand("lobby");

            Send(cmd);
        }

        /// <summary>
        /// On failure GoToTableError is posted and the coin popup check runs, as for quick play.
        /// </summary>
        public void GoToTable(int roomId, int tableId)
        {
            JObject body = new JObject();
            body.Add("room_id", roomId);
            body.Add("table_id", tableId);
            Models.WSCommand cmd = new Models.WSCommand("go_to_table", body);

            Send(cmd);
        }

        /// <summary>
        /// The given friend list is sent as it is; success posts FriendsDataReceived.
        /// </summary>
        public void GetFriendsData(JArray installedFriends)
        {
            JObject body = new JObject();
            body.Add("installed_friends", installedFriends);

            Models.WSCommand cmd = new Models.WSCommand("get_friends_data", body);

            Send(cmd);
        }

        /// <summary>
        /// ParseMessage has no reply case for this command name, so its result posts nothing.
        /// </summary>
        public void GetPlayableFriends(JArray installedFriends)
        {
            JObject body = new JObject();
            body.Add("installed_friends", installedFriends);

            Models.WSCommand cmd = new Models.WSCommand("get_playable_friends", body);

            Send(cmd);
        }

        /// <summary>
        /// Success posts the invited_friends array from Data.
        /// </summary>
        public void GetInvitedFriends()
        {
            Models.WSCommand cmd = new Models.WSCommand("get_invited_friends");

            Send(cmd);
        }

        /// <summary>
        /// Success posts InviteFriendsResultReceived with Data converted by ToObject.
        /// </summary>
        public void InviteFriends(JArray friends)
        {
            JObject body =  new JObject();
            body.Add("friends", friends);

            Models.WSCommand cmd = new Models.WSCommand("invite_friends", body);

            Send(cmd);
        }

        /// <summary>
        /// Success posts FriendRequestsReceived.
        /// </summary>
        public void GetFriendRequests()
        {
            Models.WSCommand cmd = new Models.WSCommand("get_friend_requests");

            Send(cmd);
        }

        /// <summary>
        /// ParseMessage has no reply case for this command name.
        /// </summary>
        public void AcceptFriendRequest(string FriendId)
        {
            JObject body = new JObject();
            body.Add("friend_id", FriendId);

            Models.WSCommand cmd = new Models.WSCommand("accept_friend_request", body);

            Send(cmd);
        }

        /// <summary>
        /// ParseMessage has no reply case for this command name.
        /// </summary>
        public void RejectFriendRequest(string FriendId)
        {
            JObject body = new JObject();
            body.Add("friend_id", FriendId);

            Models.WSCommand cmd = new Models.WSCommand("reject_friend_request", body);

            Send(cmd);
        }

        /// <summary>
        /// Sends a store receipt for server checking; the reply posts IAPurchase,
        /// IAPExistingPurchase or IAPurchaseFailed.
        /// </summary>
        public void IAPurchase(string corrId, SPConstants.StoreType store, string productId, string receipt, string campaignId)
        {
            JObject body = new JObject();
            body.Add("corr_id", corrId);
            // Only StoreType.Android maps to android; every other store value is sent as ios.
            body.Add("store", (store == SPConstants.StoreType.Android ? "android" : "ios"));
            body.Add("product_id", productId);
            body.Add("receipt", receipt);

            // Only a null id leaves the key out; an empty string is still sent as campaign_id.
            if(campaignId != null)
            {
                body.Add("campaign_id", campaignId);
            }

            Models.WSCommand cmd = new Models.WSCommand("iap_purchase", body);

            Send(cmd);
        }

        /// <summary>
        /// Purchase paid with in-game currency; the reply posts StorePurchase or
        /// StorePurchaseFailed.
        /// </summary>
        public void StorePurchase(string productId, string campaignId)
        {
            JObject body = new JObject();
            body.Add("product_id", productId);

            if(campaignId != null)
            {
                body.Add("campaign_id", campaignId);
            }

            Models.WSCommand cmd = new Models.WSCommand("store_purchase", body);

            Send(cmd);
        }



        /// <summary>
        /// Success posts LeaderboardDataReceived; an error posts LeaderboardError with the code.
        /// </summary>
        public void GetLeaderboard()
        {
            Models.WSCommand cmd = new Models.WSCommand("get_leaderboard");

            Send(cmd);
        }

        public void GetFriendsLeaderboard()
        {
            JObject body = new JObject();
            // The friend list is always sent empty from here.
            body.Add("installed_friends", new JArray());

            Models.WSCommand cmd = new Models.WSCommand("get_friends_leaderboard", body);

            Send(cmd);
        }

        /// <summary>
        /// Success posts Top100Received.
        /// </summary>
        public void GetTop100()
        {
            Models.WSCommand cmd = new Models.WSCommand("get_top_100");

            Send(cmd);
        }

        /// <summary>
        /// Errors may open the VIP message or a shop popup through the send_gift reply case.
        /// </summary>
        public void SendGift(string ToId, int ItemId)
        {
            JObject body = new JObject();
            body.Add("to_id", ToId);
            body.Add("item_id", ItemId);

            Models.WSCommand cmd = new Models.WSCommand("send_gift", body);

            Send(cmd);
        }

        /// <summary>
        /// Success posts ConvertGemDataReceived with the parsed conversion data.
        /// </summary>
        public void ConvertGemToCoin(int Gem)
        {
            JObject body = new JObject();
            body.Add("gem", Gem);

            Models.WSCommand cmd = new Models.WSCommand("convert_gem_to_coin", body);

            Send(cmd);
        }

        public void AddRemoveFriend(string friendId, bool isAdd)
        {
            JObject body = new JObject();
            body.Add("friend_id", friendId);

            // One method covers both commands; the reply for add posts FriendRequestSent and the
            // reply for remove posts FriendRemoved.
            Models.WSCommand cmd = new Models.WSCommand(isAdd == true ? "add_friend" : "remove_friend", body);

            Send(cmd);
        }

        /// <summary>
        /// The report type is sent as a plain integer; the reply posts UserReported or
        /// UserReportErr.
        /// </summary>
        public void ReportUser(string userId, int type)
        {
            JObject body = new JObject();
            body.Add("reported_id", userId);
            body.Add("type", type);

            Models.WSCommand cmd = new Models.WSCommand("report", body);

            Send(cmd);
        }

        /// <summary>
        /// Success posts BannerRewardClaimed.
        /// </summary>
        public void ClaimBannerReward()
        {
            Models.WSCommand cmd = new Models.WSCommand("claim_banner_reward");

            Send(cmd);
        }

        /// <summary>
        /// Success posts TableInviteListReceived.
        /// </summary>
        public void GetTableInviteList(JArray installedFriends)
        {
            JObject body = new JObject();
            body.Add("installed_friends", installedFriends);

            Models.WSCommand cmd = new Models.WSCommand("get_table_invite_list", body);

            Send(cmd);
        }

        /// <summary>
        /// Success posts InviteTableOk with no payload.
        /// </summary>
        public void InviteTable(JArray userIds)
        {
            JObject body = new JObject();
            body.Add("user_ids", userIds);

            Models.WSCommand cmd = new Models.WSCommand("invite_table", body);

            Send(cmd);
        }

        /// <summary>
        /// The reply is always posted as AvatarChanged, with an error flag.
        /// </summary>
        public void SetAvatar(string name)
        {
            JObject body = new JObject();
            body.Add("name", name);

            Models.WSCommand cmd = new Models.WSCommand("set_avatar", body);

            Send(cmd);
        }

        /// <summary>
        /// The reply is always posted as SetNickNameRecieved, with an error flag.
        /// </summary>
        public void SetNickName(string nick)
        {
            JObject body = new JObject();
            body.Add("nickname", nick);

            Models.WSCommand cmd = new Models.WSCommand("set_nickname", body);

            Send(cmd);
        }

        /// <summary>
        /// The reply is always posted as PrivacyStatusRecieved, carrying Data converted to a bool.
        /// </summary>
        public void SetPrivateStatus(bool status)
        {
            JObject body = new JObject();
            body.Add("status", status);

            Models.WSCommand cmd = new Models.WSCommand("set_private_status", body);

            Send(cmd);
        }


        /// <summary>
        /// Success posts SevenDaysBonusRecieved.
        /// </summary>
        public void Get7DayState()
        {
            Models.WSCommand cmd = new Models.WSCommand("get_dlb_state");

            Send(cmd);
        }

        /// <summary>
        /// Success posts SevenDaysBonusClaimResult.
        /// </summary>
        public void Claim7DayBonus()
        {
            Models.WSCommand cmd = new Models.WSCommand("claim_dlb");

            Send(cmd);
        }

        /// <summary>
        /// Sends an iOS push notification device token; ParseMessage has no reply case for this
        /// command name.
        /// </summary>
        public void RegisterAPNS(string deviceToken)
        {
            JObject body = new JObject();
            body.Add("device_token", deviceToken);

            Models.WSCommand cmd = new Models.WSCommand("register_apns", body);

            Send(cmd);
        }

        /// <summary>
        /// Sends an Android push registration id under reg_id; ParseMessage has no reply case for
        /// this command name.
        /// </summary>
        public void RegisterGCM(string deviceToken)
        {
            JObject body = new JObject();
            body.Add("reg_id", deviceToken);

            Models.WSCommand cmd = new Models.WSCommand("register_gcm", body);

            Send(cmd);
        }
    }
}
