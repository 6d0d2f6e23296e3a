/*
 * Holds the signed-in user's Credentials and keeps them in PlayerPrefs as JSON under one key.
 * WakeUp loads the stored credentials, starts the profile view model, then listens for LoggedIn.
 * On that notification a new Credentials copies the current login type and both credential
 * strings, adds the new user ID, and is assigned through the property, which writes it back to
 * storage.
 */
using UnityEngine;
using Newtonsoft.Json;
using BaseClasses;
using Managers;

namespace CoreManagers
{
	public class UserManager : Singleton<UserManager>
	{
		#region Serialized fields

		const string CredentialKey = "Credentials";

		#endregion

		#region Member fields

		private Credentials credentials;

		private UserManager()
		{
		}

		#endregion

		#region Properties

		public Credentials Credentials 
		{
			get {return credentials;}
			// Every assignment is saved at once, so setting this property is how changes get
			// stored.
			set 
			{
				credentials = value;
				SaveUserData ();
			}
		}

		#endregion

		#region Public Methods

		public void WakeUp()
		{
			credentials = LoadUserData ();
			ProfileViewModel.instance.WakeUp ();

			SubscribeToNotificationWithSelector (SPConstants.NotificationType.LoggedIn, this.SetLoginInfo);
		}
		#endregion

		#region Notification Selectors
		void SetLoginInfo (Notification notification)
		{
			string UserID = ((MLoginInfo)notification.Data).Id;

			Credentials _creds = new Credentials ();
			// Reads the current credentials, so WakeUp must have loaded a non-null value before a
			// login notification arrives.
			_creds.Credential1 = this.Credentials.Credential1;
			_creds.Credential2 = this.Credentials.Credential2;
			_creds.LoginType = this.Credentials.LoginType;
			_creds.UserId = UserID;

			this.Credentials = _creds;
        }
        #endregion

        #region Private Methods

        private void SaveUserData()
		{
			string serialzedCredentials = JsonConvert.SerializeObject(credentials,Formatting.Indented);
			PlayerPrefs.SetString (CredentialKey, serialzedCredentials);
			PlayerPrefs.Save ();
		}

		private static Credentials LoadUserData()
		{
			string serializedCredentials = PlayerPrefs.GetString (CredentialKey);
			if (serializedCredentials == null)
				return null;

			return JsonConvert.DeserializeObject<Credentials>(serializedCredentials);
		}
		#endregion

		#region Public Methods
		public bool IsRegistered()
		{
			// Registered means both credential strings are present; UserId is not checked.
			return credentials != null && credentials.Credential1 != null && credentials.Credential2 != null;
		}
		#endregion
	}
}
