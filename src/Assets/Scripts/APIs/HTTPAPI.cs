/*
 * Runs the game's HTTP calls to its backend inside a Unity singleton, with each request run as a
 * coroutine. Public methods build a path with a query string, or a dictionary of form fields, and
 * pass it to Get or Post along with a parser and two callbacks. GetURL adds the base URL from
 * LaunchManager to relative paths, and MakeHandler turns the finished WWW into either a parsed
 * result or an error string. Image loads use their own coroutines, which build a sprite from the
 * downloaded texture and store it in CacheManager. A callback is skipped when its target is a
 * destroyed MonoBehaviour.
 */
using UnityEngine;
using System;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using BaseClasses;
using CoreManagers;

namespace APIs
{
	public class HTTPAPI : Singleton<HTTPAPI>
	{
		private void Start()
		{
			base.Start();
		}

		private void Update()
		{
		}

		/// <summary>
		/// GetURL is called once to start the request and once for the log. The log keeps only the
		/// text before the first '?', so query values such as ids and keys stay out of it.
		/// </summary>
		private void Get<T>(string call, Func<string, T> parser, Action<T> onSuccess, Action<string> onFailure)
		{
			Action<WWW> handler = this.MakeHandler<T>(parser, onSuccess, onFailure);
			this.StartCoroutine(GetImpl(GetURL(call), handler));

			Debug.Log("HTTP CALL > " + GetURL(call).Split('?')[0]);
		}

		private System.Collections.IEnumerator GetImpl(string call, Action<WWW> handler)
		{
			var www = new WWW(call);
			// Suspends the coroutine until the download finishes or fails. Only after that are the
			// text and error readable.
			yield return www;
			Debug.Log("WWW: " + www.text);
			handler(www);
		}

		private void Post<T>(string call, Dictionary<string, object> postParams, Func<string, T> parser, Action<T> onSuccess, Action<string> onFailure)
		{
			Action<WWW> handler = this.MakeHandler<T>(parser, onSuccess, onFailure);
			this.StartCoroutine(PostImpl(GetURL(call), postParams, handler));
		}

		/// <summary>
		/// Each value that is a byte array is added as a file part. Every other value goes in as a
		/// text field through ToString, so those values must not be null.
		/// </summary>
		private System.Collections.IEnumerator PostImpl(string call, Dictionary<string, object> postParams, Action<WWW> handler)
		{
			var form = new WWWForm();
			foreach (KeyValuePair<string, object> post_arg in postParams)
			{
				if (post_arg.Value is byte[])
				{
					string filename;
					string mimeType;

					// The part's filename depends only on whether the URL contains
					// "update_avatar". Both branches send the same MIME type.
					if (call.Contains("update_avatar"))
					{
						filename = "123.png";
						mimeType = "image/jpeg";
					}
					else
					{
						filename = "GameWon" + ".png";
						mimeType = "image/jpeg";
					}

					form.AddBinaryData(post_arg.Key, (byte[])post_arg.Value, filename, mimeType);
				}
				else
				{
					form.AddField(post_arg.Key, post_arg.Value.ToString());
				}
			}

			var www = new WWW(call, form);
			yield return www;
			handler(www);
		}

		/// <summary>
		/// Wraps the parser and both callbacks into a single WWW handler that the request
		/// coroutines call once the response arrives.
		/// </summary>
		private Action<WWW> MakeHandler<T>(Func<string, T> parser, Action<T> onSuccess, Action<string> onFailure)
		{
			return delegate (WWW www)
			{
				if (string.IsNullOrEmpty(www.error))
				{
					// Parsing runs before the target check, so it happens even when the receiver
					// is gone. If the parser throws, neither callback runs.
					T obj = parser(www.text);

					if (IsTargetDestroyed(onSuccess.Target) == false)
					{
						onSuccess(obj);
					}
				}
				else
				{
					if (IsTargetDestroyed(onFailure.Target) == false)
					{
						onFailure(www.error);
					}
				}
			};
		}

		/// <summary>
		/// For example, "items" becomes the LaunchManager base plus "items". The Graph URL in
		/// GetInvitableFriends starts with "http" and passes through unchanged.
		/// </summary>
		private string GetURL(string url)
		{
			if (url.StartsWith("http"))
			{
				return url;
			}

			return LaunchManager.instance.GetHTTPURL() + url;
		}

		// UnityEngine.Object overrides the == operator, and Destroy() will cause the reference
		// to evaluate to "null" in many cases.  However, if you pass an object that has been
		// destroyed into a function that accepts a generic object, it will not evaluate to
		// null via the == operator.  This method will return the state of the target.
		bool IsTargetDestroyed(object target)
		{
			// Only MonoBehaviour targets can count as destroyed. A static method or lambda has a
			// null Target, and it, like any other object, counts as live.
			if (target is MonoBehaviour)
			{
				var component = target as MonoBehaviour;
				return component == null || component.Equals(null);
			}

			return false;
		}

		public void GetPort(string userId, Action<JObject> success, Action<string> failure)
		{
			// A null userId sends "config" with no query string at all.
			if (userId != null)
				this.Get<JObject>("config?id=" + userId, JObject.Parse, success, failure);
			else
				this.Get<JObject>("config", JObject.Parse, success, failure);
		}

		public void GetConfig(Action<MConfig> success, Action<string> failure)
		{
			// The locale is "tr_TR" when the system language is Turkish and "en_US" in every other
			// case.
			Get<MConfig>("parameters?locale=" + (Application.systemLanguage == SystemLanguage.Turkish ? "tr_TR" : "en_US"), (string s) => new MConfig(JToken.Parse(s)), success, failure);
		}

		public void CheckActiveVersion(string platform, string bundleVersion, Action<JObject> success, Action<string> failure)
		{
			Get<JObject>("v?p=" + platform + "&v=" + bundleVersion, JObject.Parse, success, failure);
		}

		public void CheckDevice(string deviceId, string adId, Action<JObject> success, Action<string> failure)
		{
			Dictionary<string, object> post_arg;
			post_arg = new Dictionary<string, object>
			{
				{"device_id", deviceId}, 
				{"ad_id", adId}
			};

			this.Post<JObject>("check_device", post_arg, JObject.Parse, success, failure);
		}

		public void LoadIAPProducts(Action<MShopData> success, Action<string> failure)
		{
			string userId = string.Empty;

			// Without credentials, userId stays empty and the request carries
			// "user_id=&country=...".
			if (UserManager.instance.Credentials != null && !string.IsNullOrEmpty(UserManager.instance.Credentials.UserId))
				userId = UserManager.instance.Credentials.UserId;

			string country = "en_US";
			if (Application.systemLanguage == SystemLanguage.Turkish)
				country = "tr_TR";

			Get<MShopData>("products?user_id=" + userId + "&country=" + country, (string s) => new MShopData(JToken.Parse(s)), success, failure);
		}

		public void PreGuestRegister(Action<JObject> success, Action<string> failure)
		{
			Dictionary<string, object> post_arg;
			post_arg = new Dictionary<string, object>
			{
				{"register", "guest"}
			};

			this.Post<JObject>("pre_guest_register", post_arg, JObject.Parse, success, failure);
		}

		public void GuestRegister(string id, string name, string token, string locale, string platform, string deviceId, string adId, Action<JObject> success, Action<string> failure)
		{
			Dictionary<string, object> post_arg;
			post_arg = new Dictionary<string, object>
			{
				{"id", id},
				{"name", name},
				{"token", token},
				{"locale", locale},
				{"platform", platform},
				{"device_id", deviceId},
				{"ad_id", adId},
			};

			this.Post<JObject>("guest_register", post_arg, JObject.Parse, success, failure);
		}

		public void FacebookRegisterWithAccessToken(string accessToken, string platform, string deviceId, string adId, string profile, Action<JObject> success, Action<string> failure)
		{
			Dictionary<string, object> post_arg;
			post_arg = new Dictionary<string, object>
			{
				{"access_token", accessToken},
				{"platform", platform},
				{"device_id", deviceId},
				{"ad_id", adId},
				{"profile", profile},
			};

			this.Post<JObject>("fb_register", post_arg, JObject.Parse, success, failure);
		}

		public void LoadAvatar(string id, string url, int width, int height, Action<Sprite, string> success, Action<string> failure)
		{
			string newUrl;
			// Facebook URLs get the requested size appended as a query. Other URLs have their
			// "/4/" path segment swapped according to width: for example, width 100 is under 160,
			// so "/4/" becomes "/2/". A width of 320 or more keeps "/4/".
			if (url.Contains("facebook"))
			{
				newUrl = url + "?width=" + width + "&height=" + height;
			}
			else
			{
				if (width < 80)
				{
					url = url.Replace("/4/", "/1/");
				}
				else if (width < 160)
				{
					url = url.Replace("/4/", "/2/");
				}
				else if (width < 320)
				{
					url = url.Replace("/4/", "/3/");
				}
				else
				{
					url = url.Replace("/4/", "/4/");
				}
				
				newUrl = url;
			}
			
			// The cache lookup uses the rewritten URL. On a hit, success runs at once, before
			// LoadAvatar returns. On a miss, it runs later from GetAvatar.
			var cached = CacheManager.instance.ContainsImage(newUrl);
			if (cached != null)
			{
				if (IsTargetDestroyed(success.Target) == false)
				{
					success(cached, id);
				}
			}
			else
			{
				this.StartCoroutine(GetAvatar(id, newUrl, success, failure));
			}
		}

		private System.Collections.IEnumerator GetAvatar(string id, string url, Action<Sprite, string> onSuccess, Action<string> onFailure)
		{
			WWW www = new WWW(url);
			// Low thread priority makes avatar downloads yield to other loading work.
			www.threadPriority = ThreadPriority.Low;
			yield return www;
			if (string.IsNullOrEmpty(www.error))
			{
				Sprite sprite = Sprite.Create(www.texture, new Rect(0f, 0f, www.texture.width, www.texture.height), Vector2.one * 0.5f);

				// Avatars are cached under their rewritten URL at Low priority. GetImage stores
				// its images at High priority.
				CacheManager.instance.CacheImage(url, sprite, CacheManager.CachePriority.Low);
				if (IsTargetDestroyed(onSuccess.Target) == false)
				{
					onSuccess(sprite, id);
				}
			}

			else if (IsTargetDestroyed(onFailure.Target) == false)
			{
				onFailure(www.error);
			}

			// Cleanup happens after the callbacks, so receivers get the sprite first. Unloading
			// unused assets frees memory the request's resources no longer need.
			www.Dispose();
			www = null;
			Resources.UnloadUnusedAssets();
		}

		public void GetCommunity(CommunityListCriteria criteria, Action<JArray> success, Action<string> failure)
		{
			var post_arg = new Dictionary<string, object>();
			var parameters = criteria.Parameters;

			if (parameters != null)
			{
				foreach (var pair in parameters)
				{
					if (pair.Value != null)
						post_arg.Add(pair.Key, pair.Key == "page" ? criteria.PageIndex.ToString() : pair.Value);
				}
			}

			this.Post<JArray>("community", post_arg, JArray.Parse, success, failure);
		}

		public void SearchCommunity(string key, int page, Action<JArray> success, Action<string> failure)
		{
			// Only the search key is escaped, since the page is an integer.
			this.Get<JArray>("search?q=" + key.EscapeURL() + "&page=" + page, JArray.Parse, success, failure);
		}

		public void GetInvitableFriends(string AccessToken, string ExcludedIds, Action<JObject> success, Action<string> failure)
		{
			// The full Graph URL starts with "http", so GetURL sends it as is instead of adding
			// the backend base.
			this.Get<JObject>("https://graph.facebook.com/me/invitable_friends?excluded_ids=" + ExcludedIds + "&limit=3000&access_token=" + AccessToken, JObject.Parse, success, failure);
		}

		public void GetProfile(string id, Action<MProfile> success, Action<string> failure)
		{
			// Needs ProfileViewModel's own profile to be loaded, because its Id goes into the
			// query along with the session key.
			Get<MProfile>("players/" + id + "?user_id=" + ProfileViewModel.instance.myProfile.Id + "&sk=" + Managers.SettingsManager.instance.sessionKey,
						  (string s) => new MProfile(JToken.Parse(s)),
						  success,
						  failure);
		}

		public void GetMyProfile(string id, Action<MProfile> success, Action<string> failure)
		{
			Get<MProfile>("me/" + id,
						  (string s) => new MProfile(JToken.Parse(s)),
						  success,
						  failure);
		}

		public void GetItems(Action<MGiftsCategory> success, Action<string> failure)
		{
			Get<MGiftsCategory>("items",
						  (string s) => new MGiftsCategory(JToken.Parse(s), ConfigManager.instance.GroupGifts),
						  success,
						  failure);
		}

		public void LoadImage(string imgURL, Action<Sprite> success, Action<string> failure)
		{
			// Only the player's own avatar URL, avatar and item paths, and the shop's base URL are
			// looked up in the cache first. Every other URL is downloaded each time, even though
			// GetImage caches it.
			if (imgURL.Equals(ProfileViewModel.instance.myProfile.AvatarURL) || imgURL.Contains("cdn.example/avatar/") || imgURL.Contains("cdn.example/items/") || imgURL.Contains(ShopManager.instance.GetBaseURL()))
			{
				if (CacheManager.instance.ContainsImage(imgURL))
				{
					Sprite cached = CacheManager.instance.ContainsImage(imgURL);
					if (IsTargetDestroyed(success.Target) == false)
					{
						success(cached);
					}
				}
				else
				{
					this.StartCoroutine(GetImage(imgURL, success, failure));
				}
				return;
			}

			this.StartCoroutine(GetImage(imgURL, success, failure));
		}

		private System.Collections.IEnumerator GetImage(string url, Action<Sprite> onSuccess, Action<string> onFailure)
		{
			WWW www = new WWW(url);
			yield return www;
			if (string.IsNullOrEmpty(www.error))
			{
				Sprite sprite = Sprite.Create(www.texture, new Rect(0f, 0f, www.texture.width, www.texture.height), Vector2.one * 0.5f);

				// The sprite is cached before the target check, so a later request for the same
				// URL can still find it after its receiver is destroyed.
				CacheManager.instance.CacheImage(url, sprite, CacheManager.CachePriority.High);
				if (IsTargetDestroyed(onSuccess.Target) == false)
				{
					onSuccess(sprite);
				}
			}

			else if (IsTargetDestroyed(onFailure.Target) == false)
			{
				onFailure(www.error);
			}

			www.Dispose();
			www = null;
			Resources.UnloadUnusedAssets();
		}

		public void UploadAvatar(byte[] fileBytes, string userId, string sessionKey, Action<JObject> success, Action<string> failure)
		{
			Dictionary<string, object> post_arg;
			post_arg = new Dictionary<string, object>
			{
				{ "user_id", userId},
				{ "sk", sessionKey},
				{ "avatar", fileBytes }
			};

			// The "update_avatar" path makes PostImpl send the avatar bytes under the "123.png"
			// filename.
			this.Post<JObject>("update_avatar", post_arg, JObject.Parse, success, failure);
		}

		public void GetAvatars(Action<MAvatarData> success, Action<string> failure)
		{
			Get<MAvatarData>("avatars/",
						  (string s) => new MAvatarData(JToken.Parse(s)),
						  success,
						  failure);
		}
	}
}
