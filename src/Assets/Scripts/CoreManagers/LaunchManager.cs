using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using BaseClasses;
using UnityEngine;
using SimpleJSON;
using Newtonsoft.Json.Linq;
using System;
using Managers;
using APIs;
using DG.Tweening;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
using UTNotifications;
using Wizcorp.Utils.Logger;
using Debug = UnityEngine.Debug;

namespace CoreManagers
{
    public class LaunchManager : Singleton<LaunchManager>
    {
        public int totalUserCount;
        public bool showUserCount;
	    private bool _isBundleLoaded;
      public bool isRefreshingAccessToken;
		        
		private DateTime _lastLogOutTime;
		public ReceivedNotification notification;
		
		private bool _requiresUpdate;

		public string port = string.Empty;
		public string host = string.Empty;
		public bool sslEnabled = true;
		// SPADES_SERVER=host:port points the first call, made before the config reply gives host, port and ssl, at that server; without TLS only on this machine (127.0.0.1, localhost)
		private static readonly string[] defaultServer = (Environment.GetEnvironmentVariable("SPADES_SERVER") ?? "sp-api.dalmevex.com:7979").Split(':');
		private bool IsSecure() { return sslEnabled && (host != string.Empty || (defaultServer[0] != "127.0.0.1" && defaultServer[0] != "localhost")); }

		private LaunchManager() {}
		public void WakeUp() 
		{
			SettingsManager.instance.WakeUp();
			RegisterLoginManager.instance.WakeUp();
			SubscribeToNotificationsForStarting();
			ReachabilityManager.instance.WakeUp();
	        InfoMessageManager.instance.WakeUp();
	        InviteTableManager.instance.WakeUp();
		}
		
		private void SubscribeToNotificationsForStarting()
		{
			SubscribeToNotificationWithSelector(SPConstants.NotificationType.ApplicationDidFinishLaunching, ApplicationDidFinishLaunching);
			SubscribeToNotificationWithSelector(SPConstants.NotificationType.ApplicationDidBecomeActive, ApplicationDidBecomeActive);
			SubscribeToNotificationWithSelector(SPConstants.NotificationType.ApplicationDidEnterBackground, ApplicationDidEnterBackground);
			SubscribeToNotificationWithSelector(SPConstants.NotificationType.ReachibilityChanged, ReachabilityChanged);
			SubscribeToNotificationWithSelector(SPConstants.NotificationType.ProfileChanged, ProfileChanged);
			SubscribeToNotificationWithSelector(SPConstants.NotificationType.LoggedOut, LoggedOut);
			SubscribeToNotificationWithSelector(SPConstants.NotificationType.ConfigError, ConfigError);

			SubscribeToNotificationWithSelector(SPConstants.NotificationType.AssetBundleLoaded, AssetBundleLoaded);
			SubscribeToNotificationWithSelector(SPConstants.NotificationType.AssetBundleLoadError, AssetBundleLoadError);
		}

		
		private void ApplicationDidFinishLaunching(Notification notification)
		{
			var data = (Dictionary<string, string>) notification.Data;
		}

		
		private void ApplicationDidBecomeActive(Notification notification)
		{
			if (isRefreshingAccessToken)
			{
				isRefreshingAccessToken = false;
				return;
			}
			var now = DateTime.Now;
			var span = DateTime.Now - _lastLogOutTime;

			if (!AssetBundleManager.instance.isLoaded)
			{
				Restart();
				return;
			}

			if (span.TotalSeconds > 120)
			{
				Restart();
			}
			else if (ReachabilityManager.instance.isReachable && UserManager.instance.IsRegistered() && !_requiresUpdate)
			{
				string userId = null;

				if (UserManager.instance.Credentials != null)
				{
					userId = UserManager.instance.Credentials.UserId;
				}

				sslEnabled = true;
				host = string.Empty;
				port = string.Empty;

				HTTPAPI.instance.GetPort(userId, data =>
				{
					bool maintenance = data["maintenance"].Value<bool>();
					if (maintenance)
					{
						SceneManager.instance.GotoLaunchScene();
						ShowMaintenanceAlert();
					}
					else
					{
						sslEnabled = data["ssl_enabled"].Value<bool>(); 
						host = data["host"].Value<string>();
						port = data["port"].Value<int>() + string.Empty;
						
						totalUserCount = data["total_user_count"].Value<int>(); 
						showUserCount = data["show_count"].Value<bool>();
							
						ShopManager.instance.WakeUp();
						WSAPI.instance.ConnectToSocket();
					}
				}, (error) => { PortReceivedError(error);});
			}
			else
			{
				Restart();
			}
		}
		
		private void ApplicationDidEnterBackground(Notification notification)
		{
			WSAPI.instance.DisconnectFromSocket();
			_lastLogOutTime = DateTime.Now;
		}
		
		private void ReachabilityChanged(Notification notification)
		{
			if (ReachabilityManager.instance.isReachable)
			{
				SceneManager.instance.GotoLaunchScene();

				string userId = null;

				if (UserManager.instance.Credentials != null)
				{
					userId = UserManager.instance.Credentials.UserId;
				}
				
				sslEnabled = true;
				host = string.Empty;
				port = string.Empty;

				HTTPAPI.instance.GetPort(userId, PortReceived, PortReceivedError);
			}
		}

		public void ProfileChanged(Notification not)
		{
            UnityThreadHelper.Dispatcher.Dispatch(() =>
			{
				UnSubscribe(SPConstants.NotificationType.ReachibilityChanged);
				UnSubscribe(SPConstants.NotificationType.ProfileChanged);
				UnSubscribe(SPConstants.NotificationType.AssetBundleLoaded);
			});
    
          MProfile profile = (MProfile)not.Data;
		  
          if (profile.LastSeat != null)
			{
				SubscribeToNotificationWithSelector(SPConstants.NotificationType.GoLastSeat, GoLastSeatReceived);
				SubscribeToNotificationWithSelector(SPConstants.NotificationType.GoLastSeatError, GoLastSeatErrorReceived);
				WSAPI.instance.GoLastSeat();
			}
			else if (notification == null)
			{
				SceneManager.instance.GotoMenuScene();
			}
			
		}

		private void ConfigError(Notification notification)
		{
			ConfigManager.instance.GetConfig();
		}

		private void AssetBundleLoadError(Notification notification) {
			ConfigManager.instance.GetConfig();
		}

		private void LoggedOut(Notification obj)
		{
			SubscribeToNotificationWithSelector(SPConstants.NotificationType.ProfileChanged, ProfileChanged);
		}
		
		private void GoLastSeatErrorReceived(Notification n)
		{
			SceneManager.instance.GotoMenuScene();
		}
		
		private void GoLastSeatReceived(Notification not)
		{
			ProfileViewModel.instance.myProfile.LastSeat = null;
			MGoLastSeatData lastSeat = (MGoLastSeatData)not.Data;
			SceneManager.instance.SetParam(typeof(GameSceneController), "tableData", lastSeat.Table);
			SceneManager.instance.SetParam(typeof(GameSceneController), "goLastSeat", true);
            SceneManager.instance.SetParam(typeof(GameSceneController), "availableCards", lastSeat.AvailableCards );
            SceneManager.instance.GotoGameScene();
		}


		private void PortReceived(JObject data)
		{
			var maintenance = data["maintenance"].Value<bool>();
			if (maintenance)
			{
				ShowMaintenanceAlert();
			}
			else
			{
				
				#if (!INHOUSE_VERSION)
				sslEnabled = data["ssl_enabled"].Value<bool>(); 
				#endif
				host = data["host"].Value<string>();
				port = data["port"].Value<int>() + string.Empty;
				
				totalUserCount = data["total_user_count"].Value<int>(); 
				showUserCount = data["show_count"].Value<bool>();
						
				ShopManager.instance.WakeUp();
				ConfigManager.instance.GetConfig();
			}
		}

		private void PortReceivedError(string error)
		{
        NotificationCenter.instance.PostNotification(this, SPConstants.NotificationType.ReachibilityChanged,
          ReachabilityManager.instance.isReachable);
		}
		
		private void AssetBundleLoaded(Notification n)
		{
			_isBundleLoaded = true;
			BeginLoginProcess();
		}

		private void BeginLoginProcess()
		{
			string platform = string.Empty;

			if (Application.platform == RuntimePlatform.Android)
			{
				platform = "android";
			}
			else if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				platform = "ios";
			}
			
			HTTPAPI.instance.CheckActiveVersion(platform, Application.version, data =>
            {
				string status = data["status"].Value<string>();

				if (status == "ok")
                {
					if (RegisterLoginManager.instance.IsRegistered)
                    {
						RegisterLoginManager.instance.StartLoginProcess();
					}
                    else
                    {
						SceneManager.instance.GotoRegisterScene();
					}
                }
                else if (status == "update")
                {
                    _requiresUpdate = true;
					string url = data["url"].Value<string>();
					
					NotificationCenter.instance.PostNotification(
						null, 
						SPConstants.NotificationType.UpdateRequired,
						url);

				}
			}, str =>
			{
				PortReceivedError(str);
			});
        }

		public string GetHTTPURL()
		{
			string url = string.Empty;
			if (host == string.Empty)
			{
				url = defaultServer[0];
			}
			else
			{
				url = host;
			}
			
			string serverPort = port == string.Empty ? defaultServer[1] : port;

			string secure;
			if (IsSecure())
			{
				secure = "s";
			}
			else
			{
				secure = string.Empty;
			}
			
			return "http" + secure + "://" + url + ":" + serverPort + "/";
		}
		
		public string GetWSURL()
		{
			string url;
			if (host == string.Empty)
			{
				url = defaultServer[0];
			}
			else
			{
				url = host;
			}
			
			
			string serverPort = port == string.Empty ? defaultServer[1] : port;
			

			string secure;
			if (IsSecure())
			{
				secure = "s";
			}
			else
			{
				secure = string.Empty;
			}
			
			return "ws" + secure + "://" + url + ":" + serverPort + "/endpoint";
		}

		private void Restart()
		{
			SceneManager.instance.GotoLaunchScene();
			SubscribeToNotificationsForStarting();
			NotificationCenter.instance.PostNotification(this, SPConstants.NotificationType.ReachibilityChanged, ReachabilityManager.instance.isReachable);
		}
		
		private void ShowMaintenanceAlert()
		{
          AlertWindow.Instance().ShowCustomAlertWithOneButton(LocalizationManager.instance.GetLocalizedValue("kMaintenanceHeader"),
            LocalizationManager.instance.GetLocalizedValue("kMaintenanceDescription"), LocalizationManager.instance.GetLocalizedValue("kClose"), MaintenanceQuit);
		}

		private void MaintenanceQuit()
		{
			Application.Quit();
		}
	}

}
