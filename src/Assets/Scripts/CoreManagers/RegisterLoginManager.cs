/*
 * Handles account registration, login and converting a guest account to Facebook. RegisterAsGuest,
 * RegisterAsFacebook and CheckDevice call HTTPAPI and store the resulting Credentials on
 * UserManager. StartLoginProcess then refreshes the Facebook token when needed and connects the
 * socket; once SocketConnected arrives, it sends those credentials through WSAPI.Login. Server
 * replies come back as notifications subscribed in WakeUp: they set isLoggedIn and route errors to
 * the register scene or the ban flow. Guest conversion keeps the Facebook id, token and raw
 * profile in fields across several server round trips and reports back through the two callbacks
 * passed to CanGuestTransformToFacebook.
 */
using System;
using APIs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Managers;
using static SPConstants;
using BaseClasses;
using Facebook.Unity;
using UnityThreading;

namespace CoreManagers
{
    public class RegisterLoginManager : Singleton<RegisterLoginManager>
    {

        /// <summary>
        /// Set when a conversion is requested before login has finished. LoggedIn then sends the
        /// pending GuestCanTransform request and clears the flag.
        /// </summary>
        private bool ShouldTransformAfterLogin = false;
        /// <summary>
        /// True between a LoggedIn notification and the next SocketDisconnected.
        /// PushNotificationManager reads it before registering a push token.
        /// </summary>
        public bool isLoggedIn = false;
        private Action<object> success;

        private RegisterLoginManager()
        {
            
        }

        public bool IsRegistered
        {
            get {
                return Singleton<UserManager>.instance.IsRegistered();
            }
        }
        
        /// <summary>
        /// Must run before login starts so that the server notifications below have handlers. It
        /// also resets isLoggedIn to false.
        /// </summary>
        public void WakeUp()
        {
            Singleton<UserManager>.instance.WakeUp();
            isLoggedIn = false;
            SubscribeToNotificationWithSelector(NotificationType.SocketConnected, SocketDidConnect);
            SubscribeToNotificationWithSelector(NotificationType.LoggedIn, LoggedIn);
            SubscribeToNotificationWithSelector(NotificationType.LoginError, LoginError);
            SubscribeToNotificationWithSelector(NotificationType.LoginBanned, Banned);
            SubscribeToNotificationWithSelector(NotificationType.SocketDisconnected, SocketDisconnected);
            SubscribeToNotificationWithSelector(NotificationType.GuestCanTransformOk, TransformGuestToFB);
            SubscribeToNotificationWithSelector(NotificationType.GuestCanTransformError, TransformGuestToFBError);
            SubscribeToNotificationWithSelector(NotificationType.GuestTransformFbOk, GuestTransformedToFB);
            SubscribeToNotificationWithSelector(NotificationType.GuestTransformFbError, GuestTransformError);

        }
        
        /// <summary>
        /// Clears the stored credentials so the user has to register again, then shows the register
        /// scene. obj is not used, so null is accepted.
        /// </summary>
        private void LoginError(Notification obj){
            Singleton<UserManager>.instance.Credentials = null;
            Singleton<SceneManager>.instance.GotoRegisterScene();
        }

        public void StartLoginProcess()
        {
            // The check runs through UnityThreadHelper's dispatcher. Credentials must not be null
            // here, because LoginType is read from them.
            UnityThreadHelper.Dispatcher.Dispatch(() =>
            {
                if (Singleton<UserManager>.instance.Credentials.LoginType == LoginType.Facebook)
                {
                    this.StartFacebookRefresh();
                }
                else
                {
                    this.StartLoginAfterCheck();
                }
            });
        }
        
        /// <summary>
        /// If the socket is already connected, the login is sent at once. Otherwise the connect
        /// produces a SocketConnected notification, whose handler sends it.
        /// </summary>
        public void StartLoginAfterCheck()
        {
            if (Singleton<WSAPI>.instance.IsConnected)
            {
                this.SocketDidConnect(null);
            }
            else
            {
                Singleton<WSAPI>.instance.ConnectToSocket();
            }
        }

        private void StartFacebookRefresh()
        {
            // FB.Init completes asynchronously and then calls FBInitilized, so both branches reach
            // the same token check.
            if (!FB.IsInitialized)
            {
                FB.Init(this.FBInitilized);
            }
            else
            {
                this.FBInitilized();
            }
        }

        private void FBInitilized()
        {
            // A refresh happens when there is no token, the SDK is not logged in, or the token's
            // expiry time is already past. The refresh logs out and does a fresh login. On failure
            // it clears the refresh flag and LoginError sends the user back to register.
            if (AccessToken.CurrentAccessToken == null || !FB.IsLoggedIn || AccessToken.CurrentAccessToken.ExpirationTime < DateTime.Now)
            {
                Singleton<LaunchManager>.instance.isRefreshingAccessToken = true;
                Singleton<FacebookManager>.instance.LogoutFacebook();
                Singleton<FacebookManager>.instance.LoginFacebookAndGetProfile((result)=>
                {
                    this.StartLoginAfterCheck();
                },(error)=>
                {
                    Singleton<LaunchManager>.instance.isRefreshingAccessToken = false;
                    this.LoginError(null);
                });
            }
            else
            {
                this.StartLoginAfterCheck();
            }
        }


        /// <summary>
        /// Logs in with Facebook, then registers on the server with the access token, platform,
        /// device id, advertising id and raw profile. On success it stores Facebook credentials
        /// (profile id and access token) and calls completion(true); any failure passes its text to
        /// trouble.
        /// </summary>
        public void RegisterAsFacebook(Action<bool> completion, Action<string> trouble)
        {
            Singleton<FacebookManager>.instance.LoginFacebookAndGetProfile((fbResult) =>
            {
                var fbLoginResult = fbResult as IResult;
                string platform = "facebook";
                // Platform defaults to "facebook" and is replaced only on iOS and Android players,
                // so any other runtime registers as facebook.
                if (Application.platform.Equals(RuntimePlatform.IPhonePlayer)) {
                    platform = "ios";
                }
                else if (Application.platform.Equals(RuntimePlatform.Android)) {
                    platform = "android";
                }
                string deviceId = SystemInfo.deviceUniqueIdentifier;
                string adId = string.Empty;
                // The advertising id is used only when tracking is enabled and no error came back;
                // otherwise it stays empty. The HTTP call sits inside this callback, so it always
                // waits for the id request to answer.
                Application.AdvertisingIdentifierCallback adIdReceived = (advertisingId, trackingEnabled, idFaError) =>
                {
                    if (trackingEnabled && string.IsNullOrEmpty(idFaError)) {
                        adId = advertisingId;
                    }
                    Singleton<HTTPAPI>.instance.FacebookRegisterWithAccessToken(AccessToken.CurrentAccessToken.TokenString, platform, deviceId, adId, fbLoginResult.RawResult, (result) =>
                    {
                        JObject fbProfileData = JObject.Parse(fbLoginResult.RawResult.ToString());
                        Singleton<UserManager>.instance.Credentials = new Credentials { Credential1 = (string)fbProfileData["id"], Credential2 = AccessToken.CurrentAccessToken.TokenString, LoginType = LoginType.Facebook };
                        completion(true);
                    }, (err) =>
                    {
                        trouble(err.ToString());
                    });
                };
                // When the platform cannot deliver the advertising id asynchronously, the callback
                // is invoked directly with an empty id so the request still goes out.
                if (!Application.RequestAdvertisingIdentifierAsync(adIdReceived))
                {
                    adIdReceived(string.Empty, false, string.Empty);
                }
            }, (str) =>
            {
                trouble(str.ToString());
            });
        }

        /// <summary>
        /// Asks the server whether this device already has a guest account. existing_device stores
        /// guest credentials taken from the response data and reports true. new_device, a missing
        /// or empty status, or a failed request reports false.
        /// </summary>
        public void CheckDevice(Action<bool> completion)
        {
            string deviceId = SystemInfo.deviceUniqueIdentifier;
            string adId = string.Empty;
            Application.AdvertisingIdentifierCallback adIdReceived = (advertisingId, trackingEnabled, idFaError) =>
            {
                if (trackingEnabled && string.IsNullOrEmpty(idFaError)) {
                    adId = advertisingId;
                }
                Singleton<HTTPAPI>.instance.CheckDevice(deviceId, adId, (result) =>
                {
                    string status = (string)result["status"];

                    if(!string.IsNullOrEmpty(status))
                    {
                        if (status == "new_device")
                        {
                            completion(false);
                        }
                        else if (status == "existing_device")
                        {
                            Singleton<UserManager>.instance.Credentials = new Credentials { Credential1 = (string)result["data"]["credential1"], Credential2 = (string)result["data"]["credential2"], LoginType = LoginType.Guest };
                            completion(true);
                        }
                    }
                    else
                    {
                        completion(false);
                    }


                }, (error) =>
                {
                    completion(false);
                });
            };
            if (!Application.RequestAdvertisingIdentifierAsync(adIdReceived))
            {
                adIdReceived(string.Empty, false, string.Empty);
            }
        }

        /// <summary>
        /// Registers a guest in two steps. PreGuestRegister returns an id, then GuestRegister is
        /// sent with that id, the given name, locale, platform, device id and advertising id. The
        /// stored credentials pair the id with the access_code from the second reply. A failure in
        /// either request reports false.
        /// </summary>
        public void RegisterAsGuest(string name, Action<bool> completion)
        {
            Singleton<HTTPAPI>.instance.PreGuestRegister ((result) => {
                string userId = (string)result["id"];

                string locale = "en";
                // Locale is "tr" only for a Turkish system language; every other language maps to
                // "en".
                if (Application.systemLanguage.Equals(SystemLanguage.Turkish)) {
                    locale = "tr";
                }

                string platform = "facebook";
                if (Application.platform.Equals(RuntimePlatform.IPhonePlayer)) {
                    platform = "ios";
                }
                else if (Application.platform.Equals(RuntimePlatform.Android)) {
                    platform = "android";
                }
                string deviceId = SystemInfo.deviceUniqueIdentifier;
                string adId = string.Empty;
                Application.AdvertisingIdentifierCallback adIdReceived = (advertisingId, trackingEnabled, idFaError) =>
                {
                    if (trackingEnabled && string.IsNullOrEmpty(idFaError)) {
                        adId = advertisingId;
                    }
                    Singleton<HTTPAPI>.instance.GuestRegister((string)result["id"], name, userId, locale, platform, deviceId, adId, (registerResult) =>
                    {
                        Singleton<UserManager>.instance.Credentials = new Credentials { Credential1 = (string)result["id"], Credential2 = (string)registerResult["data"]["access_code"], LoginType = LoginType.Guest };
                        completion(true);
                    }, (error) =>
                    {
                        completion(false);
                    });
                };
                if (!Application.RequestAdvertisingIdentifierAsync(adIdReceived))
                {
                    adIdReceived(string.Empty, false, string.Empty);
                }
            }, (error) =>
            {
                completion(false);
            });

        }

        /// <summary>
        /// These fields keep the caller's callbacks and the Facebook data from
        /// CanGuestTransformToFacebook for the notification handlers that finish the conversion.
        /// cr1 holds the Facebook profile id and cr2 the access token.
        /// </summary>
        Action<String, String> userCantTransform;
        UnityEngine.Events.UnityAction guestToFBEnded;
        string cr1, cr2, fbProfile;

        /// <summary>
        /// Starts converting the guest account: logs into Facebook, keeps the id, token and raw
        /// profile, then asks the server whether the guest can convert. That request waits until
        /// after login if needed. The server answers with GuestCanTransformOk or
        /// GuestCanTransformError. A Facebook login failure ends the flow through guestToFBEnded.
        /// </summary>
        public void CanGuestTransformToFacebook(Action<String, String> userCantTransform, UnityEngine.Events.UnityAction guestToFBEnded)
        {
            this.userCantTransform = userCantTransform;
            this.guestToFBEnded = guestToFBEnded;

            Singleton<FacebookManager>.instance.LoginFacebookAndGetProfile((fbResult) => {
                var fbLoginResult = fbResult as IResult;
                JObject fbProfileData = JObject.Parse(fbLoginResult.RawResult.ToString());
                fbProfile = fbLoginResult.RawResult;

                cr1 = (string)fbProfileData["id"];
                cr2 = AccessToken.CurrentAccessToken.TokenString;

                LogManager.Msg("GuestCanTransform MSGcr1: " + cr1);
                if (this.isLoggedIn)
                {
                    Singleton<WSAPI>.instance.GuestCanTransform(cr1);                
                }
                else
                {
                    ShouldTransformAfterLogin = true;
                }
            }, (str) => {
                this.guestToFBEnded();
            });
           
        }

        /// <summary>
        /// Handles SocketConnected and is also called directly by StartLoginAfterCheck with null.
        /// It logs in with the credentials stored on UserManager.
        /// </summary>
        public void SocketDidConnect(Notification notification)
        {
            Singleton<WSAPI>.instance.Login(Singleton<UserManager>.instance.Credentials);
        }

        public void LoggedIn(Notification notification)
        {
            isLoggedIn = true;
            MLoginInfo loginInfo = (MLoginInfo)notification.Data;
            // Rebuilds the credentials with the same type and values, adding the server-assigned
            // user id from the login reply.
            Singleton<UserManager>.instance.Credentials = new Credentials { LoginType = Singleton<UserManager>.instance.Credentials.LoginType, Credential1 = Singleton<UserManager>.instance.Credentials.Credential1, Credential2 = Singleton<UserManager>.instance.Credentials.Credential2, UserId = loginInfo.Id };

            if (ShouldTransformAfterLogin)
            {
                ShouldTransformAfterLogin = false;
                Singleton<WSAPI>.instance.GuestCanTransform(cr1);
            }
        }


        /// <summary>
        /// On a ban: log out of Facebook, wipe every PlayerPrefs key (including the isPMInitialized
        /// flag and stored toggles), close the socket and clear the credentials. It then shows the
        /// launch scene unless it is already current, and posts ShowBannedAlert with the ban data.
        /// </summary>
        public void Banned(Notification notification)
        {
            Singleton<FacebookManager>.instance.LogoutFacebook();
            PlayerPrefs.DeleteAll();
            Singleton<WSAPI>.instance.DisconnectFromSocket();
            Singleton<UserManager>.instance.Credentials = null;

            if(Singleton<SceneManager>.instance.currentScene != "LaunchScene")
            {
                Singleton<SceneManager>.instance.GotoLaunchScene();
            }

            Singleton<NotificationCenter>.instance.PostNotification(this, NotificationType.ShowBannedAlert, notification.Data);
        }

        public void SocketDisconnected(Notification notification)
        {
            isLoggedIn = false;
        }       

        /// <summary>
        /// The server allows the conversion, so the stored id, token and profile are sent to
        /// convert the account.
        /// </summary>
        public void TransformGuestToFB(Notification notification)
        {
            Singleton<WSAPI>.instance.TransformGuestFb(cr1, cr2, fbProfile);
        }

        public void TransformGuestToFBError(Notification notification)
        {
            // account_exist hands the Facebook id and token to userCantTransform. Any other error
            // ends the flow through guestToFBEnded.
            if (notification.Data.ToString() == "account_exist") {
                userCantTransform(cr1, cr2);
            } else {
                this.guestToFBEnded();
            }
        }

        public void GuestTransformedToFB(Notification notification)
        {
            // After conversion, later logins use the Facebook credentials. A profile request is
            // sent before guestToFBEnded is called.
            Singleton<UserManager>.instance.Credentials = new Credentials { LoginType = LoginType.Facebook, Credential1 = cr1, Credential2 = cr2};
            Singleton<WSAPI>.instance.Profile();
            this.guestToFBEnded();
        }

        public void GuestTransformError(Notification notification)
        {
            this.guestToFBEnded();
        }

    }
}
