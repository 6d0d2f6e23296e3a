/*
 * Provides one reusable modal alert panel, loaded from the "AlertWindowPanel" resource on first
 * request and re-parented under a scene Canvas on every call to Instance. Each Show method posts
 * ShowBlackBackground, activates the panel, starts the slide-in, fills header and description,
 * rebinds the buttons it shows so the caller's action is registered before ClosePanel, and chooses
 * which of the four buttons are visible. ClosePanel starts ExitAnimation, and that tween's
 * completion callback cleanUpAfterExitAnim posts RemoveBlackBackground, deactivates the panel and
 * removes it from SceneManager's open views. The show and exit paths share the tweenId and shown
 * fields.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using BaseClasses;
using Managers;

public class AlertWindow : BaseMonoBehaviour
{
    /// <summary>
    /// Cached panel returned by Instance; Unity's overloaded equality makes a destroyed object
    /// compare equal to null, so a panel lost with its scene is loaded again.
    /// </summary>
    static AlertWindow alertWindow;
    public GameObject alertWindowObject;
    public GameObject Container;
    public Text header;
    public Text description;
    public Text yesButtonText;
    public Text noButtonText;
    public Text fbButtonText;

    public Button yesButton;
    public Button noButton;
    public Button cancelButton;
    public Button fbButton;
    /// <summary>
    /// Id of the current LeanTween move, cancelled before each new show or exit tween so the two
    /// never run together.
    /// </summary>
    int tweenId;
    /// <summary>
    /// Set by StartAnimation, so that Start does not hide a panel that a Show call already opened
    /// before Start ran.
    /// </summary>
    bool shown;

    /// <summary>
    /// Re-parents the panel on every call, not only on creation, so it sits under the Canvas that
    /// is current; worldPositionStays false keeps the prefab's local layout.
    /// </summary>
    public static AlertWindow Instance()
    {

        if (alertWindow == null)
        {
            GameObject panel = Instantiate(Resources.Load("AlertWindowPanel")) as GameObject;
            alertWindow = panel.GetComponent<AlertWindow>();
        }

        var canvas = FindObjectOfType(typeof(Canvas)) as Canvas;
        alertWindow.gameObject.transform.SetParent(canvas.transform, false);
        return alertWindow;
    }

    void Start()
    {
        // A freshly instantiated panel stays hidden unless a Show call has already opened it.
        base.Start();
        if (!shown)
        {
            gameObject.SetActive(false);
        }
    }

    // Update is called once per frame
    void Update()
    {
        base.Update();

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape dismisses the panel only when the base-class AmIOnTop check passes.
            if (AmIOnTop())
            {
                ClosePanel();
            }
        }

    }

    void OnEnable()
    {
        // As the last sibling the panel draws above the other children of its parent.
        transform.SetAsLastSibling();
    }

    #region ShowAlertPanel
    /// <summary>
    /// Yes and No each run the caller's action and then ClosePanel; a null action just makes that
    /// button close the panel. Labels come from the "kYes" and "kNo" localization keys.
    /// </summary>
    public void ShowAlertYesNo(string headerStr, string descriptionStr, UnityAction yesAction, UnityAction noAction = null)
    {
        // A destroyed component compares equal to null in Unity, so a call through a stale
        // reference returns without doing anything.
        if (this == null || gameObject == null) return;
        NotificationCenter.instance.PostNotification(this, SPConstants.NotificationType.ShowBlackBackground);

        gameObject.SetActive(true);
        StartAnimation();
        header.text = headerStr;
        description.text = descriptionStr;

        // The panel is reused, so the previous alert's listeners must be removed, or their
        // callbacks would also fire on this click.
        yesButton.onClick.RemoveAllListeners();
        if (yesAction != null)
        {
            yesButton.onClick.AddListener(yesAction);
        }
        // Registered after the caller's action, so ClosePanel comes after it in the listener list.
        yesButton.onClick.AddListener(ClosePanel);
        yesButtonText.text = LocalizationManager.instance.GetLocalizedValue("kYes");
        noButtonText.text = LocalizationManager.instance.GetLocalizedValue("kNo");

        noButton.onClick.RemoveAllListeners();
        if (noAction != null)
        {
            noButton.onClick.AddListener(noAction);
        }
        noButton.onClick.AddListener(ClosePanel);

        yesButton.gameObject.SetActive(true);
        noButton.gameObject.SetActive(true);
        cancelButton.gameObject.SetActive(false);
        fbButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// One-button variant using yesButton with the "kOKC" label; the other buttons are hidden, not
    /// rebound.
    /// </summary>
    public void ShowAlertOk(string headerStr, string descriptionStr, UnityAction okAction = null)
    {
        if (this == null || gameObject == null) return;
        NotificationCenter.instance.PostNotification(this, SPConstants.NotificationType.ShowBlackBackground);
        gameObject.SetActive(true);
        StartAnimation();
        header.text = headerStr;
        description.text = descriptionStr;

        yesButton.onClick.RemoveAllListeners();
        if (okAction != null)
        {
            yesButton.onClick.AddListener(okAction);
        }
        yesButton.onClick.AddListener(ClosePanel);
        yesButtonText.text = LocalizationManager.instance.GetLocalizedValue("kOKC");

        yesButton.gameObject.SetActive(true);
        noButton.gameObject.SetActive(false);
        cancelButton.gameObject.SetActive(false);
        fbButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// OK uses yesButton and Cancel uses cancelButton; the cancel label is left as it is in the
    /// prefab.
    /// </summary>
    public void ShowAlertOkCancel(string headerStr, string descriptionStr, UnityAction okAction, UnityAction cancelAction)
    {
        if (this == null || gameObject == null) return;
        NotificationCenter.instance.PostNotification(this, SPConstants.NotificationType.ShowBlackBackground);
        gameObject.SetActive(true);
        StartAnimation();
        header.text = headerStr;
        description.text = descriptionStr;

        yesButton.onClick.RemoveAllListeners();
        if (okAction != null)
        {
            yesButton.onClick.AddListener(okAction);
        }
        yesButton.onClick.AddListener(ClosePanel);
        yesButtonText.text = LocalizationManager.instance.GetLocalizedValue("kOKC");

        cancelButton.onClick.RemoveAllListeners();
        if (cancelAction != null)
        {
            cancelButton.onClick.AddListener(cancelAction);
        }
        cancelButton.onClick.AddListener(ClosePanel);

        yesButton.gameObject.SetActive(true);
        noButton.gameObject.SetActive(false);
        cancelButton.gameObject.SetActive(true);
        fbButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Same layout as ShowAlertYesNo, but the caller's strings replace the localized labels.
    /// </summary>
    public void ShowCustomAlertWithTwoButton(string headerStr, string descriptionStr, string button1Text, string button2Text, UnityAction yesAction, UnityAction noAction)
    {
        if (this == null || gameObject == null) return;
        NotificationCenter.instance.PostNotification(this, SPConstants.NotificationType.ShowBlackBackground);
        gameObject.SetActive(true);
        StartAnimation();
        header.text = headerStr;
        description.text = descriptionStr;

        yesButton.onClick.RemoveAllListeners();
        if (yesAction != null)
        {
            yesButton.onClick.AddListener(yesAction);
        }
        yesButton.onClick.AddListener(ClosePanel);
        yesButtonText.text = button1Text;

        noButton.onClick.RemoveAllListeners();
        if (noAction != null)
        {
            noButton.onClick.AddListener(noAction);
        }
        noButton.onClick.AddListener(ClosePanel);
        noButtonText.text = button2Text;

        yesButton.gameObject.SetActive(true);
        noButton.gameObject.SetActive(true);
        cancelButton.gameObject.SetActive(false);
        fbButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Single yesButton with a caller-supplied label; the other three buttons are hidden.
    /// </summary>
    public void ShowCustomAlertWithOneButton(string headerStr, string descriptionStr, string button1Text, UnityAction okAction)
    {
        if (this == null || gameObject == null) return;
        NotificationCenter.instance.PostNotification(this, SPConstants.NotificationType.ShowBlackBackground);
        gameObject.SetActive(true);
        StartAnimation();
        header.text = headerStr;
        description.text = descriptionStr;

        yesButton.onClick.RemoveAllListeners();
        if (okAction != null)
        {
            yesButton.onClick.AddListener(okAction);
        }

        yesButton.onClick.AddListener(ClosePanel);
        yesButtonText.text = button1Text;
        yesButton.gameObject.SetActive(true);
        noButton.gameObject.SetActive(false);
        cancelButton.gameObject.SetActive(false);
        fbButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// yesButton with a caller-supplied label plus cancelButton; noButton and fbButton are hidden.
    /// </summary>
    public void ShowCustomAlertWithOneButtonAndCancel(string headerStr, string descriptionStr, string button1Text, UnityAction okAction, UnityAction cancelAction)
    {
        if (this == null || gameObject == null) return;
        NotificationCenter.instance.PostNotification(this, SPConstants.NotificationType.ShowBlackBackground);
        gameObject.SetActive(true);
        StartAnimation();
        header.text = headerStr;
        description.text = descriptionStr;

        yesButton.onClick.RemoveAllListeners();
        if (okAction != null)
        {
            yesButton.onClick.AddListener(okAction);
        }

        yesButton.onClick.AddListener(ClosePanel);
        yesButtonText.text = button1Text;

        cancelButton.onClick.RemoveAllListeners();
        if (cancelAction != null)
        {
            cancelButton.onClick.AddListener(cancelAction);
        }
        cancelButton.onClick.AddListener(ClosePanel);

        yesButton.gameObject.SetActive(true);
        noButton.gameObject.SetActive(false);
        cancelButton.gameObject.SetActive(true);
        fbButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Only fbButton and cancelButton are shown; yes and no are hidden.
    /// </summary>
    public void ShowRegisterWithFacebook(string headerStr, string descriptionStr, string button1Text, UnityAction fbAction, UnityAction cancelAction)
    {
        if (this == null || gameObject == null) return;
        NotificationCenter.instance.PostNotification(this, SPConstants.NotificationType.ShowBlackBackground);
        gameObject.SetActive(true);
        StartAnimation();
        header.text = headerStr;
        description.text = descriptionStr;

        fbButton.onClick.RemoveAllListeners();
        if (fbAction != null)
        {
            fbButton.onClick.AddListener(fbAction);
        }

        fbButton.onClick.AddListener(ClosePanel);
        fbButtonText.text = button1Text;

        cancelButton.onClick.RemoveAllListeners();
        if (cancelAction != null)
        {
            cancelButton.onClick.AddListener(cancelAction);
        }
        cancelButton.onClick.AddListener(ClosePanel);

        yesButton.gameObject.SetActive(false);
        noButton.gameObject.SetActive(false);
        cancelButton.gameObject.SetActive(true);
        fbButton.gameObject.SetActive(true);
    }

    #endregion

    #region Animation
    /// <summary>
    /// Only starts the exit tween; the panel stays active until that tween completes.
    /// </summary>
    public void ClosePanel()
    {
        ExitAnimation();
    }

    void StartAnimation()
    {

        if (this == null || gameObject == null) return;
        shown = true;
        // Cancelling here stops a still-running exit tween, so its completion callback cannot hide
        // the panel that is being shown.
        LeanTween.cancel(tweenId);
        // The zero-duration fade snaps the backdrop image to transparent, and the next line then
        // fades it to 0.15 alpha over 0.2 seconds.
        gameObject.GetComponent<Image>().CrossFadeAlpha(0, 0, false);
        gameObject.GetComponent<Image>().CrossFadeAlpha(0.15f, 0.2f, false);

        // Starts the container half a screen above the top edge; on a 1080-pixel-high screen it
        // begins at y 1620 and slides to 540 over 0.5 s, with easeOutBack overshooting slightly.
        Container.transform.position = new Vector2(Screen.width / 2, Screen.height * 1.5f);
        tweenId = LeanTween.moveY(Container.gameObject, Screen.height / 2, .5f)
        .setEase(LeanTweenType.easeOutBack).id;
        this.gameObject.SetActive(true);
        this.transform.SetAsLastSibling();
        // Registers by GameObject name; cleanUpAfterExitAnim removes the same name.
        SceneManager.instance.AddToOpenViews(this.gameObject.name);
    }

    /// <summary>
    /// Fades the backdrop out over 0.2 s and slides the container back above the screen over 0.3 s;
    /// deactivation happens only in the onComplete callback.
    /// </summary>
    void ExitAnimation()
    {
        if(this == null || gameObject == null) return;
        gameObject.GetComponent<Image>().CrossFadeAlpha(0, 0.2f, false);
        LeanTween.cancel(tweenId);
        tweenId = LeanTween.moveY(Container.gameObject, Screen.height * 1.5f, .3f)
        .setEase(LeanTweenType.easeInBack)
        .setOnComplete(cleanUpAfterExitAnim).id;
    }

    void cleanUpAfterExitAnim()
    {
        LeanTween.cancel(tweenId);
        // Posted before the null check, so the black background is removed even if the panel has
        // been destroyed.
        NotificationCenter.instance.PostNotification(this, SPConstants.NotificationType.RemoveBlackBackground);
        if (this != null && gameObject != null)
        {
            gameObject.SetActive(false);
            // Moves the hidden panel to the front of the sibling list, behind its siblings, until
            // OnEnable or StartAnimation moves it back to the end.
            this.transform.SetAsFirstSibling();
            SceneManager.instance.RemoveFromOpenViews(this.gameObject.name);
        }
    }

    /// <summary>
    /// Sets the alertWindowObject image alpha to 0.15 at once, then yields one frame; it runs only
    /// when started as a coroutine.
    /// </summary>
    IEnumerator FadeInAlpha()
    {
        Color resetColor = alertWindowObject.GetComponent<Image>().color;
        resetColor.a = 0.15f;
        alertWindowObject.GetComponent<Image>().color = resetColor;
        // Wait one frame
        yield return null;
    }
    /// <summary>
    /// Same as FadeInAlpha, but sets the alpha to 0.
    /// </summary>
    IEnumerator FadeOutAlpha()
    {
        Color resetColor = alertWindowObject.GetComponent<Image>().color;
        resetColor.a = 0f;
        alertWindowObject.GetComponent<Image>().color = resetColor;
        // Wait one frame
        yield return null;
    }
    #endregion //Animation
}
