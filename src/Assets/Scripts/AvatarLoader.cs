/*
 * Shows a profile's avatar in an Image, requested through HTTPAPI.LoadAvatar at the element's size
 * or, for the player's own profile on a forced update with caching on, read from a jpg in
 * persistentDataPath. SetProfile decides whether anything must load, LoadImg and LoadImgWithSprite
 * skip work when the avatar URL equals _previousURL, and SetSprite applies a result only if its id
 * still matches the current profile, then fades it in. The loading indicator is shown for each
 * request and hidden by the result or by a 10-second fallback. A Button added in Awake opens a
 * Profile popup, and ShowFullImage, SetFullImage and CloseFullImage drive a 1000x1000 full-size
 * view.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using APIs;
using Managers;
using BaseClasses;
using System;
using System.IO;
using Popups;

public class AvatarLoader : BaseMonoBehaviour
{
    public Image avatarImage;
    public GameObject indicator;

    public CanvasGroup avatarCanvasGroup;
    private MProfile _profile;
    /// <summary>
    /// URL of the last request; null forces the next LoadImg to request again.
    /// </summary>
    private string _previousURL;

    private Button _hitArea;
    private bool _canOpenProfile = true;

    public Image FullImage;
    public GameObject FullImagePanel;

    int _fadeInId;
    /// <summary>
    /// LeanTween id of the 10-second fallback that hides the indicator.
    /// </summary>
    int delayedCallId;

    /// <summary>
    /// True while a full-image request is pending, so repeated taps don't start duplicate
    /// downloads.
    /// </summary>
    bool didClickToShowFullImage;

    void OnDestroy()
    {
        // Detaches the listener that Awake added.
        base.OnDestroy();
        if (_hitArea != null)
        {
            _hitArea.onClick.RemoveListener(OnClick);
        }
    }

    void Awake()
    {
        base.Awake();
        // Added in code, so any object carrying this component becomes clickable without a Button
        // in the prefab.
        _hitArea = gameObject.AddComponent<Button>();
        _hitArea.onClick.AddListener(OnClick);
        if (FullImagePanel != null)
        {
            FullImagePanel.SetActive(false);
            FullImagePanel.GetComponent<CanvasGroup>().alpha = 0;
        }
    }

    void OnClick()
    {
        if (_canOpenProfile)
        {
            // Nothing opens for an empty loader or a bot profile.
            if (_profile == null || _profile.IsBot)
            {
                return;
            }
            
            Profile profilePrefab = Resources.Load<Profile>("Profile");
            // Looks the Canvas up by the object name "Canvas".
            Profile profile = Instantiate(profilePrefab, GameObject.Find("Canvas").transform);
            profile.GetData(_profile.Id);
        }
    }

    public void SetAsCannotOpenProfile()
    {
        _canOpenProfile = false;
    }

    // Use this for initialization
    void Start()
    {
        base.Start();
    }

    // Update is called once per frame
    void Update()
    {
        base.Update();
    }

    public void SetProfile(MProfile mProfile, bool forceUpdate)
    {
        // A null profile clears the image, and the empty _previousURL makes the next real profile
        // reload.
        if (mProfile == null)
        {
            _profile = null;
            _previousURL = string.Empty;
            ClearUI();
            return;
        }

        // Clearing both fields defeats the same-id early return below and makes LoadImg request
        // again.
        if (forceUpdate)
        {
            _profile = null;
            _previousURL = null;
        }

        // Same profile without forceUpdate: the image is already shown.
        if (_profile != null && _profile.Id == mProfile.Id)
        {
            return; /*already loaded*/
        }

        if (forceUpdate && ProfileViewModel.instance.myProfile != null && 
            SettingsManager.instance.ShouldUseCacheImage &&
            mProfile.Id == ProfileViewModel.instance.myProfile.Id &&
            gameObject.activeInHierarchy)
        {
            // Use my cache avatar
            var filename = $"{Application.persistentDataPath}/{ProfileViewModel.instance.myProfile.Id}.jpg";
            // If no cached file exists, the method returns and _profile stays null after
            // forceUpdate, so a later non-forced SetProfile loads normally.
            if (!File.Exists(filename)) { return; }
            var data = File.ReadAllBytes(filename);
            // The 640x640 size is only initial; LoadImage resizes the texture to the decoded
            // image.
            Texture2D texture = new Texture2D(640, 640);
            texture.LoadImage(data);
            Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(.5f, .5f));
            _profile = mProfile;
            LoadImgWithSprite(sprite);
        }
        else
        {
            _profile = mProfile;
            LoadImg();
        }
        
    }

    /// <summary>
    /// On re-enable the image reloads only if the avatar URL changed, because LoadImg compares it
    /// with _previousURL.
    /// </summary>
    void OnEnable()
    {
        if (_profile != null)
        {
            LoadImg();
        }
    }

    public void ClearUI()
    {
        LeanTween.cancel(_fadeInId);
        avatarImage.sprite = null;
        avatarCanvasGroup.alpha = 0;
        if (indicator != null)
        {
            indicator.SetActive(false);
        }
    }

    /// <summary>
    /// Derives a request size from the LayoutElement's minimum size, or else from the
    /// RectTransform's world corners, then requests the avatar unless its URL was already
    /// requested.
    /// </summary>
    void LoadImg()
    {
        LeanTween.cancel(delayedCallId);
        ShowIndicator();

        int height;
        int width;

        LayoutElement le = GetComponent<LayoutElement>();

        if (le != null)
        {
            width = (int)le.minWidth;
            height = (int)le.minHeight;
        }
        else
        {
            Vector3[] v = new Vector3[4];
            RectTransform rt = GetComponent<RectTransform>();
            // Corners 0 and 2 are bottom-left and top-right, so corners at (100,200) and (228,328)
            // give 128 by 128.
            rt.GetWorldCorners(v);
            height = (int)Math.Abs(v[0].y - v[2].y);
            width = (int)Math.Abs(v[0].x - v[2].x);
        }

        // True when nothing has been requested yet or the avatar URL differs from the last one
        // requested.
        if (_previousURL == null || _previousURL != null && _profile.AvatarURL != _previousURL)
        {
            indicator.SetActive(true);
            HideIndicatorDelayed();
            HTTPAPI.instance.LoadAvatar(_profile.Id, _profile.AvatarURL, width, height, SetSprite, (string s) =>
            {
            });
            // Recorded when the request is sent, not when it succeeds.
            _previousURL = _profile.AvatarURL;
        }
        else if (indicator != null)
        {
            indicator.SetActive(false);
        }
    }

    /// <summary>
    /// Same URL check as LoadImg, but applies an already decoded sprite at once, under the local
    /// player's id.
    /// </summary>
    void LoadImgWithSprite(Sprite sprite)
    {
        LeanTween.cancel(delayedCallId);
        ShowIndicator();

        int height;
        int width;

        LayoutElement le = GetComponent<LayoutElement>();

        if (le != null)
        {
            width = (int)le.minWidth;
            height = (int)le.minHeight;
        }
        else
        {
            Vector3[] v = new Vector3[4];
            RectTransform rt = GetComponent<RectTransform>();
            rt.GetWorldCorners(v);
            height = (int)Math.Abs(v[0].y - v[2].y);
            width = (int)Math.Abs(v[0].x - v[2].x);
        }

        if (_previousURL == null || _previousURL != null && _profile.AvatarURL != _previousURL)
        {
            indicator.SetActive(true);
            HideIndicatorDelayed();
            SetSprite(sprite, ProfileViewModel.instance.myProfile.Id);
            _previousURL = _profile.AvatarURL;
        }
        else if (indicator != null)
        {
            indicator.SetActive(false);
        }
    }

    /// <summary>
    /// Continues when only indicator or avatarCanvasGroup is missing; returns only if this
    /// component is destroyed.
    /// </summary>
    void SetSprite(Sprite sprite, string id)
    {
        if (this == null || gameObject == null || indicator == null || avatarCanvasGroup == null)
        {
            if(this == null || gameObject == null)
                return;
        }

        if (indicator != null)
        {
            indicator.SetActive(false);
        }

        // The id check drops a late response for a profile this loader no longer shows.
        if (avatarImage != null && !avatarImage.IsDestroyed() && _profile != null && id == _profile.Id)
        {
            avatarCanvasGroup.alpha = 0;
            avatarImage.sprite = sprite;
            // Fades the avatar from 0 to 1 over one second; ClearUI cancels this tween.
            _fadeInId = LeanTween.alphaCanvas(avatarCanvasGroup, 1, 1).setEase(LeanTweenType.easeOutBack).id;
        }
    }

    void ShowIndicator()
    {
        indicator.SetActive(true);
    }

    void HideIndicatorDelayed()
    {
        LeanTween.cancel(delayedCallId);
        // Hides the indicator after 10 seconds even if no load callback arrives.
        delayedCallId = LeanTween.delayedCall(10f, HideIndicator).id;
    }

    void HideIndicator()
    {
        if (this == null || gameObject == null || indicator == null  )
        {
            return;
        }
        indicator.SetActive(false);
    }

    /// <summary>
    /// Requests the avatar at 1000x1000; the error callback logs, clears the pending flag and hides
    /// the indicator so the user can try again.
    /// </summary>
    public void ShowFullImage()
    {
        if (_profile == null) { return; }
        if (didClickToShowFullImage) { return; }
        
        didClickToShowFullImage = true;
        ShowIndicator();
        indicator.SetActive(true);
        HTTPAPI.instance.LoadAvatar(_profile.Id, _profile.AvatarURL, 1000, 1000, SetFullImage, (string s) =>
        {
            LogManager.Msg("Download Avatar Image Error: " + s);
            didClickToShowFullImage = false;
            HideIndicator();
        });
    }

    void SetFullImage(Sprite sprite, string id)
    {
        // Cleared first so a new request is possible even when the panel is missing.
        didClickToShowFullImage = false;
        if (this == null || gameObject == null || FullImage == null || FullImagePanel == null)
        {
            return;
        }

        if (indicator != null)
        {
            indicator.SetActive(false);
        }

        // Alpha is reset before activation, so the panel fades in from transparent over 0.3 s.
        FullImagePanel.GetComponent<CanvasGroup>().alpha = 0;
        FullImage.sprite = sprite;
        FullImagePanel.SetActive(true);
        LeanTween.alphaCanvas(FullImagePanel.GetComponent<CanvasGroup>(), 1, 0.3f);
    }

    public void CloseFullImage()
    {
        // Fades out over 0.3 s and deactivates the panel only when the fade completes, if the
        // objects still exist.
        LeanTween.alphaCanvas(FullImagePanel.GetComponent<CanvasGroup>(), 0, 0.3f).setOnComplete(() =>
        {
            if (this == null || gameObject == null || FullImagePanel == null)
            {
                return;
            }

            FullImagePanel.SetActive(false);
        });
    }
}
