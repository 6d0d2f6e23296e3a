/*
 * A slide-in profile editor that shows preset avatars in a horizontal scroll list and lets the
 * player pick a gallery image, rename the nickname and toggle privacy. Each edit is recorded in
 * _changes, and DataChanged shows or hides the Save button. SaveAvatar then sends every pending
 * change: the gallery image goes over HTTPAPI, and the preset, nickname and privacy changes go
 * over WSAPI. Replies come back through the notifications subscribed in Start and through the
 * upload callbacks, and changeIndicatorStatus counts those replies to hide the save indicator. A
 * static instance field keeps a single panel open until closeAvatarWindow clears it.
 */
using System;
using System.Collections.Generic;
using BaseClasses;
using Newtonsoft.Json.Linq;
using CoreManagers;
using Managers;
using APIs;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using ImageAndVideoPicker;
using System.Linq;
using System.IO;
using Popups;

public class AvatarPanel : BaseMonoBehaviour
{

	/// <summary>
	/// Invoked by closeAvatarWindow, if set, before the slide-out tween starts.
	/// </summary>
	public UnityAction closeFunc;
	public Text gemText;
	public Text coinText;
	public ScrollRect scrollRect;
	public GameObject content;
	public GameObject avatarPrefab;
	public GameObject avatarItemPrefab;
	public GameObject avatarContainerPrefab;

	public Image avatarThumbnail;
	public Image AvatarImage;


	int incAmountCoin = 0;
	Color defaultCoinTextColor;
	bool canAnimate = false;
	Color defaultTextColor;
	bool IsDestroyed;
	Color redColor;
	private string lastSelectedAvatarId;

	public GameObject indicator;

	/// <summary>
	/// Holds the GameObject of the first panel to run Start; any later panel destroys itself there
	/// until closeAvatarWindow resets this to null.
	/// </summary>
	static GameObject instance;

	/// <summary>
	/// Holds only the real preset items created by SetData; the dummy spacer items are not added,
	/// so an index here is the index CenterToItem expects.
	/// </summary>
	List<AvatarItem> avatars = new List<AvatarItem>();

	AlertWindow alertWindow;


	float oldX;

	private int id;
	private Action ThumbnailAnimOnComplete;

	private AvatarItem _selectedAvatar;
	/// <summary>
	/// The texture UploadSuccess writes to disk as a JPG; SaveAvatar sets it to the resized upload
	/// and Select sets it to the chosen preset's texture.
	/// </summary>
	private Texture2D selectedImage;
	bool _avatarChanged = false;

	bool picHasChanged = false;
	private Texture2D texture;

	public Texture2D testTexture;
	Action<JObject> OnUploadSuccess;
	Action<string> OnUploadFail;

	/// <summary>
	/// The duplicate check runs before base.Start, so a second panel only destroys itself and
	/// subscribes to nothing.
	/// </summary>
	void Start ()
	{
		if (instance == null) {
			instance = gameObject;
		} else {
			Destroy (this.gameObject);
			return;
		}
		base.Start ();

		NickInputPrefab.delegateAction = NickNameChanged;

		alertWindow = AlertWindow.Instance ();

		// Setting this through the property also hides SaveButton while nothing is edited.
		DataChanged = false;

		IsDestroyed = false;

		canAnimate = false;

		ThumbnailAnimOnComplete = ThumbnailAnimComplete;

		defaultCoinTextColor = coinText.color;
		defaultTextColor = gemText.color;

		ColorUtility.TryParseHtmlString ("#e94a49ff", out redColor);

		// The panel starts one screen width off to the left and eases to x = 0 over 0.4 seconds.
		gameObject.transform.position = new Vector2 (-Screen.width, 0);
		LeanTween.moveX (gameObject, 0, 0.4f).setEase (LeanTweenType.easeOutQuad);

		SubscribeToNotificationWithSelector (SPConstants.NotificationType.ProfileReceived, ProfileRecieved);
		SubscribeToNotificationWithSelector (SPConstants.NotificationType.ProfileChanged, ProfileChanged);
		SubscribeToNotificationWithSelector (SPConstants.NotificationType.AvatarChanged, AvatarChangeResult);
		SubscribeToNotificationWithSelector (SPConstants.NotificationType.SetNickNameRecieved, SetNickNameRecieved);
		SubscribeToNotificationWithSelector (SPConstants.NotificationType.PrivacyStatusRecieved, PrivacyStatusRecieved);

		avatars = new List<AvatarItem> ();

		OnUploadFail = UploadFail;
		OnUploadSuccess = UploadSuccess;

		_changes = new List<ChangeType>();
		// PrivacyRow.isOn is set directly rather than through Privacy, so opening the panel does
		// not record a PRIVACY change; the change handler is attached only afterwards.
		nicknameText.text = ProfileViewModel.instance.myProfile.Name.ToUpperTR();
		avatarPrefab.GetComponent<AvatarLoader> ().SetProfile (ProfileViewModel.instance.myProfile, true);
		PrivacyRow.isOn = SettingsManager.instance.is_private;
		PrivacyRow.OnValueChangedHandler = PrivacyChanged;

		GetAvatars ();
		SaveIndicator.SetActive (false);

		// Both are -1 so the easing in Update has no gap to close until CenterToItem sets a real
		// target.
		normalizePosition = -1;
		curPosition = -1;

		SceneManager.instance.AddToOpenViews (gameObject.name);
	}

	/// <summary>
	/// Success copies the requested Privacy into settings; success or failure both count as one
	/// reply in changeIndicatorStatus.
	/// </summary>
	private void PrivacyStatusRecieved (Managers.Notification notification)
	{
		SetPrivacyStatusResult result = (SetPrivacyStatusResult)notification.Data;
		if (result.error) {
			InfoMessageManager.instance.DisplayNegativeMessage (LocalizationManager.instance.GetLocalizedValue ("kPrivacyChangeError"),SPConstants.InfoMessageType.ChangePrivacyError);
		} else {
			SettingsManager.instance.is_private = Privacy;
		}
		changeIndicatorStatus ();
	}

	/// <summary>
	/// Counts replies to the websocket requests sent by SaveAvatar; the gallery change is excluded
	/// because its result arrives through UploadSuccess/UploadFail instead. Example: nickname and
	/// privacy pending gives a target of 2, so the first reply leaves 1 != 2 and the second reaches
	/// 2, which clears _changes, hides the indicator and shows the success message.
	/// </summary>
	private void changeIndicatorStatus ()
	{
		indicatorCount++;
		if (_changes.Count (c => c != ChangeType.AVATAR_FROM_GALLERY) == indicatorCount) {
			indicatorCount = 0;
			_changes.Clear ();
			SaveIndicator.SetActive (false);
			InfoMessageManager.instance.DisplayPositiveMessage (LocalizationManager.instance.GetLocalizedValue ("kProfileUpdated"),SPConstants.InfoMessageType.AvatarUploadSuccess);
		}
	}

	private void SetNickNameRecieved (Managers.Notification notification)
	{
		SetNickNameResult result = (SetNickNameResult)notification.Data;
		if (result.error) {
			InfoMessageManager.instance.DisplayNegativeMessage (LocalizationManager.instance.GetLocalizedValue ("kNickCannotBeChangedNow"),SPConstants.InfoMessageType.ChangeNickNameError);
		} else {
			// The timestamp is seconds since 1970-01-01 taken from local DateTime.Now, the same
			// base OnChangeNickNameButtonClick subtracts from, so the cooldown difference stays
			// consistent.
			SettingsManager.instance.nickname_updated_at = Convert.ToInt32 ((DateTime.Now - new DateTime(1970, 1, 1)).TotalSeconds);
			ProfileViewModel.instance.myProfile.Name = result.nickname;
			// This notification also reaches this panel's own ProfileChanged handler, which
			// refreshes the nickname label and input.
			NotificationCenter.instance.PostNotification (this, SPConstants.NotificationType.ProfileChanged, ProfileViewModel.instance.myProfile);
		}
		changeIndicatorStatus ();
	}

	void AvatarChangeResult (Managers.Notification notification)
	{
		SetAvatarResult result = (SetAvatarResult)notification.Data;
		if (result.error) {
			InfoMessageManager.instance.DisplayNegativeMessage (LocalizationManager.instance.GetLocalizedValue ("kAvatarChangeError"),SPConstants.InfoMessageType.AvatarUploadError);
		} else {
			avatarPrefab.GetComponent<AvatarLoader> ().SetProfile (ProfileViewModel.instance.myProfile, true);
		}
		changeIndicatorStatus ();
	}

	private void PrivacyChanged(bool isOn)
	{
		// Going through the Privacy setter marks a PRIVACY change even if the toggle ends back at
		// its starting value.
		Privacy = isOn;
	}

	/// <summary>
	/// An unchanged name just closes the input, while an empty name or one longer than 15
	/// characters keeps the input open and shows an error. An accepted name is stored uppercased
	/// with ToUpperTR and waits for SaveAvatar.
	/// </summary>
	private void NickNameChanged(string nick)
	{
		if (ProfileViewModel.instance.myProfile.Name == nick) {
			NickInputPrefab.close ();
			return;
		}

		if (string.IsNullOrEmpty (nick)) {
			InfoMessageManager.instance.DisplayNegativeMessage (LocalizationManager.instance.GetLocalizedValue ("kNickEmptyError"),SPConstants.InfoMessageType.ChangeNickNameError);
			return;
		}
		if (nick.Length > 15) {
			InfoMessageManager.instance.DisplayNegativeMessage (
				LocalizationManager.instance.GetLocalizedValue("kNickCharLimitError", 15),
				SPConstants.InfoMessageType.ChangeNickNameError
			);
			return;
		}
		NickInputPrefab.inputField.text = nick.ToUpperTR();
		_changedNickName = nick.ToUpperTR();
		NickInputPrefab.close ();
		if (!_changes.Contains (ChangeType.NICK_NAME)) {
			_changes.Add (ChangeType.NICK_NAME);
		}
		DataChanged = true;

	}

	void GetAvatars ()
	{
		HTTPAPI.instance.GetAvatars (SuccessGetAvatars, FailureGetAvatars);
	}

	void FailureGetAvatars (string s)
	{
		InfoMessageManager.instance.DisplayNegativeMessage (LocalizationManager.instance.GetLocalizedValue ("kAvatarChangeError"),SPConstants.InfoMessageType.AvatarUploadError);
	}

	void SuccessGetAvatars (MAvatarData result)
	{
		currentAvatars = result;
		SetupLayout ();
	}

	void ProfileChanged (Managers.Notification notification)
	{
		avatarPrefab.GetComponent<AvatarLoader> ().SetProfile (ProfileViewModel.instance.myProfile, true);
		var nickInput = NickInputPrefab.inputField;
		var nickname = ProfileViewModel.instance.myProfile.Name.ToUpperTR();
		nicknameText.text = nickname;
		nickInput.text = nickname;
	}

	/// <summary>
	/// Ends the preset fade: it stops the Update fade, sets the blocker and thumbnail alpha to 0,
	/// hides the thumbnail and moves its sprite into AvatarImage. It runs from the 2-second delayed
	/// call in Select and early from Select itself when an earlier edit is pending.
	/// </summary>
	void ThumbnailAnimComplete ()
	{
		presetChanged = false;
		opacityValue = 0f;
		opacityValue2 = 0f;
		if (AvatarBlocker != null) {
			AvatarBlocker.color = new Color (AvatarBlocker.color.r, AvatarBlocker.color.g, AvatarBlocker.color.b, 0);
		}

		if (avatarThumbnail != null) {
			avatarThumbnail.color = new Color (avatarThumbnail.color.r, avatarThumbnail.color.g, avatarThumbnail.color.b, 0);
		}
		if (avatarThumbnail != null) {
			avatarThumbnail.gameObject.SetActive (false);
		}
		if (avatarThumbnail != null) {
			AvatarImage.sprite = avatarThumbnail.sprite;
		}
	}

	void Update ()
	{

		if (IsDestroyed)
			return;


		// Escape closes the panel only while it is the top open view.
		if (Input.GetKeyDown (KeyCode.Escape) && AmIOnTop ()) {
			closeAvatarWindow ();
		}

		//scrolling code
		if (System.Math.Abs (curPosition - normalizePosition) > (0.03f)) {
			curPosition = FloatUpdate (curPosition, normalizePosition, 3f);
			scrollRect.horizontalNormalizedPosition = curPosition;
		}

		// Runs once, on the first Update, so the items get their scale after they exist.
		if (!isScaled) {
			isScaled = true;
			SetItemScales ();
		}

		// While a preset change is shown, the blocker and thumbnail alpha rise together toward 1
		// at speed 2.4.
		if (presetChanged) {
			opacityValue = FloatUpdate (opacityValue, 1, 2.4f);
			AvatarBlocker.color = new Color (AvatarBlocker.color.r, AvatarBlocker.color.g, AvatarBlocker.color.b, opacityValue);
			avatarThumbnail.color = new Color (avatarThumbnail.color.r, avatarThumbnail.color.g, avatarThumbnail.color.b, opacityValue);
		}
	}

	/// <summary>
	/// Moves the value by the fraction speed*deltaTime of the remaining gap, so the motion slows as
	/// it nears the target and depends on frame time. Example: current 0.2, target 1, speed 2.4 and
	/// deltaTime 0.05 give 0.2 + 0.8*0.12 = 0.296.
	/// </summary>
	public static float FloatUpdate (float currentValue, float targetValue, float speed)
	{

		float diffValue = (targetValue - currentValue);

		currentValue += (diffValue) * speed * Time.deltaTime;

		return currentValue;

	}

	/// <summary>
	/// Enforces the upload cooldown before opening the picker. Math.Abs makes a clock earlier than
	/// the stored time count by its size as well. Example: a limit of 86400 and 3600 elapsed leave
	/// 82800 seconds, which is 0 days and 23 hours, so the plural hours message gets 23.
	/// </summary>
	public void ChoosePictureFromGallery ()
	{
		int uploaded_at = SettingsManager.instance.avatar_uploaded_at;
		int upload_limit = ConfigManager.instance.AvatarUploadPeriod;
		int now_secs = Convert.ToInt32((DateTime.Now - new DateTime(1970, 1, 1)).TotalSeconds);
		int duration = Math.Abs(now_secs - uploaded_at);
		bool canChangeAvatar = duration >= upload_limit;
		if (!canChangeAvatar) {
			var msg = string.Empty;
			// The remaining seconds are turned into a TimeSpan so the message can use its day,
			// hour and minute parts, picked by the largest non-zero unit.
			var time = new TimeSpan (0, 0, 0, upload_limit - duration);
			var day = time.Days;
			var hour = time.Hours;
			var minute = time.Minutes;
			if (day < 1) {
				if (hour < 1) {
					msg = minute == 1 
					? LocalizationManager.instance.GetLocalizedValue ("kAvatarTimeLimitForMinute", minute) 
					: LocalizationManager.instance.GetLocalizedValue ("kAvatarTimeLimitForMinutes", minute);
				} else {
					msg = hour == 1
					? LocalizationManager.instance.GetLocalizedValue ("kAvatarTimeLimitForHour", hour)
					: LocalizationManager.instance.GetLocalizedValue ("kAvatarTimeLimitForHours", hour);
				}
			} else {
				msg = day == 1
				? LocalizationManager.instance.GetLocalizedValue ("kAvatarTimeLimitForDay", day)
				: LocalizationManager.instance.GetLocalizedValue ("kAvatarTimeLimitForDays", day);
			}
			alertWindow.ShowAlertOk (LocalizationManager.instance.GetLocalizedValue ("kAlertHeader"), 
				msg
			);
		} else {
			// The picked image comes back through the PickerEventListener events that OnEnable
			// subscribes to.
			AndroidPicker.BrowseImage (true, 1, 1);
		}
	}

	/// <summary>
	/// These subscriptions pair with the removals in OnDisable, so a disabled or destroyed panel
	/// gets no picker callbacks.
	/// </summary>
	void OnEnable ()
	{
		PickerEventListener.onImageSelect += OnImageSelect;
		PickerEventListener.onImageLoad += OnImageLoad;
		PickerEventListener.onError += OnError;
		PickerEventListener.onCancel += OnCancel;
	}

	void OnDisable ()
	{
		PickerEventListener.onImageSelect -= OnImageSelect;
		PickerEventListener.onImageLoad -= OnImageLoad;
		PickerEventListener.onError -= OnError;
		PickerEventListener.onCancel -= OnCancel;
	}

	/// <summary>
	/// A picker error only drops the gallery change and hides the indicator; DataChanged and the
	/// Save button stay as they were.
	/// </summary>
	void OnError (string errorMsg)
	{
		if (_changes.Contains (ChangeType.AVATAR_FROM_GALLERY))
			_changes.Remove (ChangeType.AVATAR_FROM_GALLERY);
		SaveIndicator.SetActive (false);
	}

	void OnCancel ()
	{
		if (_changes.Contains (ChangeType.AVATAR_FROM_GALLERY))
			_changes.Remove (ChangeType.AVATAR_FROM_GALLERY);
		SaveIndicator.SetActive (false);
	}

	void OnImageSelect (string imgPath, ImageOrientation imgOrientation)
	{
	}

	/// <summary>
	/// A gallery image replaces any pending preset change. The texture waits in tmpAvatar until
	/// SaveAvatar, and the preview sprite uses the whole texture with a centred pivot.
	/// </summary>
	void OnImageLoad (string imgPath, Texture2D tex, ImageOrientation imgOrientation)
	{

		if (_changes.Contains (ChangeType.AVATAR_FROM_PRESET))
			_changes.Remove (ChangeType.AVATAR_FROM_PRESET);
		if (!_changes.Contains (ChangeType.AVATAR_FROM_GALLERY))
			_changes.Add (ChangeType.AVATAR_FROM_GALLERY);
		DataChanged = true;
		tmpAvatar = tex;
		AvatarImage.sprite = Sprite.Create (tex, new Rect (0, 0, tex.width, tex.height), new Vector2 (0.5f, 0.5f));
	}

	void UploadFail (string s)
	{
		SaveIndicator.SetActive (false);
		if (_changes.Contains (ChangeType.AVATAR_FROM_GALLERY))
			_changes.Remove (ChangeType.AVATAR_FROM_GALLERY);
		InfoMessageManager.instance.DisplayNegativeMessage (LocalizationManager.instance.GetLocalizedValue ("kAvatarChangeError"),SPConstants.InfoMessageType.AvatarUploadError);
	}

	/// <summary>
	/// The request succeeded at the HTTP level, but the server can still report an error field, and
	/// only a missing or empty one counts as accepted. On acceptance the saved image is cached as
	/// &lt;profile id&gt;.jpg, and the upload time goes to PlayerPrefs and SettingsManager so
	/// ChoosePictureFromGallery enforces the cooldown next time.
	/// </summary>
	void UploadSuccess (JObject jObject)
	{
		SaveIndicator.SetActive (false);
		if (_changes.Contains (ChangeType.AVATAR_FROM_GALLERY))
			_changes.Remove (ChangeType.AVATAR_FROM_GALLERY);
		string error = (string)jObject ["error"];

		if (string.IsNullOrEmpty (error)) {
			var when = DateTime.Now - new DateTime (1970, 1, 1);
			var bytes = selectedImage.EncodeToJPG ();
			var path = Application.persistentDataPath + "/" + ProfileViewModel.instance.myProfile.Id + ".jpg";
			File.WriteAllBytes (path, bytes);
			PlayerPrefs.DeleteKey ("avatar_upload_time");
			PlayerPrefs.SetInt ("avatar_upload_time", Convert.ToInt32 (when.TotalSeconds));
			SettingsManager.instance.avatar_uploaded_at = Convert.ToInt32 (when.TotalSeconds);
			SettingsManager.instance.ShouldUseCacheImage = true;
			InfoMessageManager.instance.DisplayPositiveMessage (LocalizationManager.instance.GetLocalizedValue ("kProfileUpdated"),SPConstants.InfoMessageType.AvatarUploadSuccess);
			NotificationCenter.instance.PostNotification (this, SPConstants.NotificationType.ProfileChanged, ProfileViewModel.instance.myProfile);
		} else {
			InfoMessageManager.instance.DisplayNegativeMessage (LocalizationManager.instance.GetLocalizedValue ("kAvatarCannotBeChangedNow"),SPConstants.InfoMessageType.AvatarUploadError);
		}
	}

	void ProfileRecieved (Managers.Notification notification)
	{
		if (DataChanged)
			return;
	}

	/// <summary>
	/// Hides the Save button first, then sends one request for each pending change. The non-gallery
	/// entries stay in _changes until changeIndicatorStatus has counted a reply for each of them.
	/// </summary>
	public void SaveAvatar ()
	{
		DataChanged = false;

		if (_changes.Contains (ChangeType.AVATAR_FROM_GALLERY)) {
			SaveIndicator.SetActive (true);

			// A readable copy is made through duplicateTexture and then rescaled in place to
			// 640x640 before JPG encoding.
			var dupTexture = duplicateTexture (tmpAvatar);
			tmpAvatar = dupTexture;
			TextureScale.Bilinear (dupTexture, 640, 640);

			HTTPAPI.instance.UploadAvatar (
				tmpAvatar.EncodeToJPG (),
				ProfileViewModel.instance.myProfile.Id,
				ProfileViewModel.instance.sessionKey,
				OnUploadSuccess,
				OnUploadFail
			);
			selectedImage = tmpAvatar;
			InfoMessageManager.instance.DisplayInfoMessage (LocalizationManager.instance.GetLocalizedValue ("kAvatarWillBeExamined"),SPConstants.InfoMessageType.InGameWarning);
		}

		if (_changes.Contains (ChangeType.AVATAR_FROM_PRESET)) {
			SaveIndicator.SetActive (true);
			WSAPI.instance.SetAvatar (_selectedAvatar._avatar.name);
		}

		if (_changes.Contains (ChangeType.NICK_NAME)) {
			SaveIndicator.SetActive (true);
			WSAPI.instance.SetNickName (_changedNickName);
		}

		if (_changes.Contains (ChangeType.PRIVACY)) {
			SaveIndicator.SetActive (true);
			WSAPI.instance.SetPrivateStatus (Privacy);
		}
	}

	/// <summary>
	/// Copies the source by blitting it into a temporary RenderTexture and reading the pixels back
	/// into a new Texture2D. The previously active RenderTexture is restored and the temporary one
	/// is released.
	/// </summary>
	Texture2D duplicateTexture (Texture2D source)
	{
		RenderTexture renderTex = RenderTexture.GetTemporary (
			                          source.width,
			                          source.height,
			                          0,
			                          RenderTextureFormat.Default,
			                          RenderTextureReadWrite.Linear);

		Graphics.Blit (source, renderTex);
		RenderTexture previous = RenderTexture.active;
		RenderTexture.active = renderTex;
		Texture2D readableTexture = new Texture2D (source.width, source.height);
		readableTexture.ReadPixels (new Rect (0, 0, renderTex.width, renderTex.height), 0, 0);
		readableTexture.Apply ();
		RenderTexture.active = previous;
		RenderTexture.ReleaseTemporary (renderTex);
		return readableTexture;
	}

	/// <summary>
	/// IsDestroyed stops Update at once. Clearing instance lets a new panel open while this one is
	/// still sliding out for 0.3 seconds, and the completion callback checks for an already
	/// destroyed object before calling Destroy.
	/// </summary>
	public void closeAvatarWindow ()
	{
		IsDestroyed = true;

		for (int i = 0; i < tweens.Count; i++) {
			LeanTween.cancel (tweens [i]);
		}

		if(closeFunc != null)closeFunc();

		LeanTween.cancel (id);
		instance = null;
		SceneManager.instance.RemoveFromOpenViews (gameObject.name);
		LeanTween.moveX (gameObject, -Screen.width, 0.3f).setEase (LeanTweenType.easeInBack).setOnComplete (() =>
		{
			if(this == null || gameObject == null)
				return;
			
			Destroy (gameObject);
		});
	}

	/// <summary>
	/// Two dummy spacer items go before and after the presets so the first and last real items can
	/// be centred; CenterToItem subtracts these 4 children. Centring waits 0.1 seconds so the
	/// layout exists first.
	/// </summary>
	void SetupLayout ()
	{

		coinText.text = ProfileViewModel.instance.myProfile.Coin.FormatTR ();
		gemText.text = ProfileViewModel.instance.myProfile.Gem.FormatTR ();

		var avatarList = new List<MAvatar> ();
		if (currentAvatars != null && currentAvatars.data != null) {
			avatarList = currentAvatars.data.ToList ();
		}
		CreateDummyItems (2);
		for (int i = 0; i < avatarList.Count; i++) {
			SetData (avatarList [i], DidChooseAvatarById);
		}
		CreateDummyItems (2);

		canAnimate = true;

		NickInputPrefab.inputField.text = ProfileViewModel.instance.myProfile.Name;
		content.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (content.GetComponent<RectTransform> ().anchoredPosition.x, -20);
		LeanTween.delayedCall (gameObject, 0.1f, () =>
		{
			CenterToItem (0);
			ScrollChanged ();
			LeanTween.moveY (scrollRect.gameObject.GetComponent<RectTransform> (), 265f, 0.4f).setEase (LeanTweenType.easeInBack);
		});

	}

	/// <summary>
	/// Dummy items are marked IsEmpty and kept out of avatars.
	/// </summary>
	void CreateDummyItems (int count)
	{
		for (int i = 0; i < count; i++) {
			GameObject go = Instantiate (avatarItemPrefab, avatarContainerPrefab.transform, false);
			go.GetComponent<AvatarItem> ().IsEmpty = true;
		}
	}

	public void SetData (MAvatar avatar, Action<string> action)
	{
		GameObject go = Instantiate (avatarItemPrefab, avatarContainerPrefab.transform, false);
		go.GetComponent<AvatarItem> ().SetData (avatar, action);
		go.GetComponent<AvatarItem> ().Select = Select;
		avatars.Add (go.GetComponent<AvatarItem> ());
	}

	/// <summary>
	/// Reselecting the current preset does nothing. Preset names must be unique, because Single
	/// throws unless exactly one item matches.
	/// </summary>
	private void Select (string s)
	{
		if (_selectedAvatar != null && _selectedAvatar._avatar.name == s) {
			return;
		}
		
		if (DataChanged) {
			ThumbnailAnimComplete ();
		}
		AvatarItem selectedAvatar = avatars.Single (x => x._avatar.name == s);
		int index = avatars.IndexOf (selectedAvatar);
		CenterToItem (index);



		avatarThumbnail.sprite = selectedAvatar.itemImage.sprite;
		avatarThumbnail.gameObject.SetActive (true);
		avatarThumbnail.GetComponent<RectTransform> ().position = avatarPrefab.GetComponent<RectTransform> ().position;
		avatarThumbnail.color = new Color (avatarThumbnail.color.r, avatarThumbnail.color.g, avatarThumbnail.color.b, 0);

		presetChanged = true;
		// Each selection schedules its own 2-second call to end the fade, so quick repeated
		// selections queue several calls.
		LeanTween.delayedCall (2, () =>
		{
			ThumbnailAnimComplete ();
		});

		_selectedAvatar = selectedAvatar;
		selectedImage = selectedAvatar.itemImage.sprite.texture;
		

		DataChanged = true;
		if (_changes.Contains (ChangeType.AVATAR_FROM_GALLERY))
			_changes.Remove (ChangeType.AVATAR_FROM_GALLERY);

		if (!_changes.Contains (ChangeType.AVATAR_FROM_PRESET))
			_changes.Add (ChangeType.AVATAR_FROM_PRESET);
	}

	/// <summary>
	/// The step size spreads 0 to 1 over the children minus the 4 spacers. Example: 5 presets give
	/// 9 children, a step of 0.2 and 0.4 for index 2. With 2 presets the step is 0.5, and index 1
	/// maps to 1.0. With 0 or 1 preset, normalizePosition keeps its value and is applied anyway.
	/// Update then keeps writing curPosition as it eases toward the new target.
	/// </summary>
	public void CenterToItem (int index)
	{
		float step = 1f / (scrollRect.content.transform.childCount - 4);
		if (avatars.Count == 2) {
			normalizePosition = step * (index == 0 ? 0 : index + 1);
		} else if (avatars.Count > 2) {
			normalizePosition = step * index;
		}
		scrollRect.horizontalNormalizedPosition = normalizePosition;
	}

	public void DidChooseAvatarById (string avatarId)
	{
	}

	private bool isScrolling = false;

	public GameObject SaveButton;
	Profile _profile;
	MAvatarData currentAvatars;
	public GameObject SaveIndicator;

	Texture2D tmpAvatar;

	public GuestInputPanel NickInputPrefab;
	public Text nicknameText;
	public ToggleOnOff PrivacyRow;

	/// <summary>
	/// The setter also shows or hides SaveButton, so every edit path that sets this controls
	/// whether saving is offered.
	/// </summary>
	public bool DataChanged {
		get {
			return _dataChanged;
		}
		set {
			_dataChanged = value;
			SaveButton.SetActive (value);
		}
	}

	bool _dataChanged = false;
	int indicatorCount = 0;

	public float curPosition;
	public float normalizePosition;

	/// <summary>
	/// Rescales every preset item whenever the scroll position changes.
	/// </summary>
	public void ScrollChanged ()
	{
		isScrolling = true;

		if (avatars == null) {
			return;
		}
		SetItemScales ();
	}

	void SetItemScales ()
	{
		for (int i = 0; i < avatars.Count; i++) {
			avatars [i].SetScale ();
		}
	}

	/// <summary>
	/// Sets the toggle to match and always records a PRIVACY change, whatever the previous value
	/// was.
	/// </summary>
	public bool Privacy {
		get {
			return _privacy;
		}
		set {
			_privacy = value;
			PrivacyRow.isOn = value;
			if (!_changes.Contains (ChangeType.PRIVACY))
				_changes.Add (ChangeType.PRIVACY);
			DataChanged = true;
		}
	}

	bool _privacy = false;

	List<ChangeType> _changes = new List<ChangeType> ();

	AvatarItem _selectedPresetItem;
	string _changedNickName;
	public Image AvatarBlocker;
	float opacityValue = 0f;
	float opacityValue2 = 0f;
	bool presetChanged = false;

	bool isScaled = false;

	int previousCoin = -1;
	List<int> tweens = new List<int> ();


	/// <summary>
	/// The input opens first; if the nickname cooldown has not passed, an alert is shown over it
	/// using the same remaining-time rules as ChoosePictureFromGallery. The input is then reset to
	/// the current profile name.
	/// </summary>
	public void OnChangeNickNameButtonClick ()
	{
		NickInputPrefab.Show ();

		int update_limit = ConfigManager.instance.NickNameUpdatePeriod;
		int nickname_updated_at = SettingsManager.instance.nickname_updated_at;
		int now_secs = Convert.ToInt32((DateTime.Now - new DateTime(1970, 1, 1)).TotalSeconds);
		int duration = Math.Abs (now_secs - nickname_updated_at);
		bool canChangeNickname = duration >= update_limit;
		if (!canChangeNickname) {
			var msg = string.Empty;
			var time = new TimeSpan (0, 0, 0, update_limit - duration);
			var day = time.Days;
			var hour = time.Hours;
			var minute = time.Minutes;
			if (day < 1) {
				if (hour < 1) {
					msg = minute == 1 
					? LocalizationManager.instance.GetLocalizedValue ("kNickTimeLimitForMinute", minute) 
					: LocalizationManager.instance.GetLocalizedValue ("kNickTimeLimitForMinutes", minute);
				} else {
					msg = hour == 1
					? LocalizationManager.instance.GetLocalizedValue ("kNickTimeLimitForHour", hour)
					: LocalizationManager.instance.GetLocalizedValue ("kNickTimeLimitForHours", hour);
				}

			} else {
				msg = day == 1
				? LocalizationManager.instance.GetLocalizedValue ("kNickTimeLimitForDay", day)
				: LocalizationManager.instance.GetLocalizedValue ("kNickTimeLimitForDays", day );
			}
			alertWindow.ShowAlertOk (LocalizationManager.instance.GetLocalizedValue ("kAlertHeader"), 
				msg
			);
		} 
		NickInputPrefab.inputField.text = ProfileViewModel.instance.myProfile.Name;
	}
}
