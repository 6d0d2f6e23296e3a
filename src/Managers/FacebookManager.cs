/*
 * Wraps the Facebook Unity SDK for login, profile fetch, logout and friend invites.
 * LoginFacebookAndGetProfile stores the caller's success and fail callbacks in fields and
 * initializes the SDK if needed. It then logs in with read permissions, and each step hands off to
 * the next through SDK callbacks until HandleMeResult passes the /me result to success or a
 * failure string to fail. InviteFriends sends an app request and turns the chosen recipients into
 * a JSON list, also recording their ids in FriendManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Facebook.Unity;
using BaseClasses;

public class FacebookManager : Singleton<FacebookManager> {
	// PROPERTIES
	string gameWonTemplate = "{0} OkeyKolik'te oyunu kazanıp {1} altını kazandı";
	string potWonTemplate = "{0} OkeyKolik'te okeyle bitip {1} altın kazandı ve {2} çanak kazandı";
	string itemUpgradeTemplate = "{0} OkeyKolik'te {1} seviyesini yükseltip {2} kazandı";
	string leaderboardRewardTemplate = "{0} OkeyKolik'te lig sıralamasında {1}. olup {2} elmas kazandı";
	string levelupTemplate = "{0} OkeyKolik'te {1}. seviyeye ulaştı";
	System.Action<object> success;
	System.Action<object> fail;
	// PRIVATE
	#region Private Methods

	private FacebookManager()
	{
	}

	#endregion

	// PUBLIC
	#region Public Methods

	/// <summary> Add any initialization outside the constructor.
	/// </summary>
	public void Destroy()
	{
	}

	/// <summary> Called alle child.WakeUp calls has returned, a good time to prepare your services.
	/// </summary>
	public void WakeUp()
	{
	
	}

	// PROFILE STUFF

	public void LoginFacebookAndGetProfile(System.Action<object> success, System.Action<object> fail)
	{
		// The whole login chain shares these fields, so a second login call made before the first
		// finishes replaces the callbacks that the first one will invoke.
		this.success = success;
		this.fail = fail;
		if (FB.IsInitialized) {
			FB.ActivateApp ();

			FBLogin();
		} else {
			// FBLogin is passed as the init-complete callback, so login starts only after
			// initialization has finished.
			FB.Init(
				FBLogin,
				this.OnHideUnity
			);
		}
	}

	public void GetMyFacebookInfo()
	{
		// https://developers.facebook.com/docs/unity/reference/current/FB.API
		// The most commonly-used fields for Users are uid (the user's Facebook ID), name, email, and birthday. Only the fields selected will be returned by the API.

		FB.API ("/me?fields=id,name,email,first_name,last_name,gender,locale,picture,timezone,cover", Facebook.Unity.HttpMethod.GET, HandleMeResult);
	}

	public void LogoutFacebook()
	{
		if (FB.IsInitialized && FB.IsLoggedIn) {
			FB.LogOut();
		}
	}

	//Logins with avaliable permissions. Permissions are Apps Privacy Policy agreements
	void FBLogin()
	{

		// A user who is already logged in skips the login dialog and goes straight to the profile
		// request.
		if (FB.IsLoggedIn == false) {
			List<string> permissions = new List<string>() { "public_profile", "email", "user_friends" };
			FB.LogInWithReadPermissions(permissions, HandleLoginResult);
		} else {
			GetMyFacebookInfo();
		}
	}

	void HandleLoginResult(IResult result)
	{
		// A null, error or cancelled result each ends the chain with a fail message; only a clean
		// result goes on to the profile request.
		if(result == null)
		{
			fail.Invoke("Login Failed");
			return;
		}
		else if(result.Error != null)
		{
			fail.Invoke(result.Error.ToString());
			return;
		}
		else if(result.Cancelled)
		{
			fail.Invoke("cancelled");
			return;
		}

		GetMyFacebookInfo();
	}

	//You can see result user's profile.
	void HandleMeResult(IResult result)
	{
		// A missing or empty payload counts as a failure before the error field is looked at.
		if(result == null || result.RawResult == null || result.ToString() == string.Empty || result.RawResult.ToString() == string.Empty)
		{
			fail.Invoke("Me fail");
			return;
		}
		else if(!string.IsNullOrEmpty(result.Error))
		{
			fail.Invoke("Facebook Profile Error : " + result.Error.ToString());
			return;
		}

		// success receives the IResult itself; reading its raw JSON is left to the caller.
		success.Invoke(result);
	}

	void OnHideUnity(bool isGameShown)
	{

	}

	public void InviteFriends(UnityAction<bool, JArray> callback)
	{
		string message = LocalizationManager.instance.GetLocalizedValue("kFriendInviteMessage");
		// app_non_users limits the dialog to friends who do not use the app yet.
		List<object> filters = new List<object>() { "app_non_users" };

		FB.AppRequest(message,
			null, filters, null, null, null,
			 LocalizationManager.instance.GetLocalizedValue("kFriendInviteHeader"),result => {
			if (result.Error != null) {
				   // Hata cikisi
				callback(false, null);
				return;
			}

			object cancelled;
			// A cancelled key means the dialog was closed, and a to key lists the recipients; any
			// other result is reported as a failure.
			if(result.ResultDictionary.TryGetValue("cancelled", out cancelled))
			{
				  // Iptal 
				callback(false, null);
			}
			else if(result.ResultDictionary.TryGetValue("to", out cancelled))
			{
				JObject data = JObject.Parse(result.RawResult.ToString());
				JArray toFriends = new JArray();
       
				// The to value may arrive either as a JSON array or as one comma-separated string,
				// so "11,22" becomes two entries.
				if(data["to"].Type == JTokenType.Array){
					toFriends = data.Value<JArray>("to");
				}
				else if(data["to"].Type == JTokenType.String){
					foreach (string id in data["to"].ToString().Split(','))
					{
						toFriends.Add(id);
					}
				}
 
				// invite listesinde gonderilmis kisiler kaydediliyor
				JArray invitedFriends = new JArray();
				for (int i = 0; i < toFriends.Count(); ++i)
				{
					// Each recipient becomes an object whose id and token both hold the recipient
					// id.
					JObject emptyFriend = new JObject();
					emptyFriend.Add("id", toFriends[i]);
					emptyFriend.Add("token", toFriends[i]);
					FriendManager.instance.invitedFriends.Add(toFriends[i].ToString());

					invitedFriends.Add(emptyFriend);

				}

				callback(true, invitedFriends);
			}
			else
			{
				callback(false, null);
			}
		});
	}

	public void PostToWall(string fileName, byte[] fileBytes, Dictionary<string, string> extraData)
	{
	}

	void HandleShareResult(IShareResult result)
	{
		// Some platforms return the empty string instead of null.
		if (result == null || result.RawResult == null || result.ToString() == string.Empty || result.RawResult.ToString() == string.Empty) {
			return;
		} else if (!string.IsNullOrEmpty (result.Error)) {

			return;
		}
	}
	#endregion
}
