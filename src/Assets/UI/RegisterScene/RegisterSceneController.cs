/*
 * Handles the register screen's login buttons and a fading black overlay. GuestLogin asks
 * RegisterLoginManager whether the device is already known. If it is, login starts; otherwise the
 * nickname panel opens, and its delegateAction calls ContinueGuestLogin to register and then log
 * in. Notifications add overlay children under this transform, or fade them out and destroy them.
 */
using UnityEngine;
using BaseClasses;
using Managers;
using CoreManagers;

public class RegisterSceneController : BaseSceneController
{
    public GuestInputPanel guestInputPanel;

    void Awake()
    {
        base.Awake();
    }

	void Start ()
    {
        base.Start();
        // Wiring the panel here means that submitting a nickname goes straight into guest
        // registration.
        guestInputPanel.delegateAction = this.ContinueGuestLogin;
        SubscribeToNotificationWithSelector(SPConstants.NotificationType.ShowBlackBackground, ShowBlackOverlay);
        SubscribeToNotificationWithSelector(SPConstants.NotificationType.RemoveBlackBackground, RemoveBlackOverlay);
    }

    private void ShowBlackOverlay(Managers.Notification n)
    {
        GameObject blackbgPrefab = Resources.Load<GameObject>("PFBlackBackground");
        // Parented to this transform so that RemoveBlackOverlay can find it among the children.
        GameObject bgGO = Instantiate<GameObject>(blackbgPrefab, this.transform);
        bgGO.GetComponent<PFBlackBackground>().CG.alpha = 0f;
        LeanTween.alphaCanvas(bgGO.GetComponent<PFBlackBackground>().CG, 1f, 0.25f);
    }

    private void RemoveBlackOverlay(Managers.Notification n)
    {
        foreach (Transform child in transform)
        {
            if (child.gameObject.GetComponent<PFBlackBackground>() != null)
            {
                // Each matching child is destroyed only after its own 0.25 s fade finishes, so
                // several stacked overlays are all removed.
                LeanTween.alphaCanvas(child.gameObject.GetComponent<PFBlackBackground>().CG, 0f, 0.25f).setOnComplete(() =>
                {
                    Destroy(child.gameObject);
                });
            }
        }
    }

    public void GuestLogin()
    {
        showOverlay();
        RegisterLoginManager.instance.CheckDevice((result) => {

            if (result)
            {
                RegisterLoginManager.instance.StartLoginProcess();
            }
            else
            {
                hideOverylay();
                guestInputPanel.Show();
            }
        });
    }
	
    public void ContinueGuestLogin(string nickname)
    {
        showOverlay();
        RegisterLoginManager.instance.RegisterAsGuest(nickname, (o) =>
        {
            RegisterLoginManager.instance.StartLoginProcess();
        });
    }

    public void FacebookLogin()
    {
        showOverlay();
        RegisterLoginManager.instance.RegisterAsFacebook((result) =>
        {
            if (result)
            {
                RegisterLoginManager.instance.StartLoginProcess();
            }
        }, (loginError) =>
        {
                // Only the error callback hides the overlay here.
                hideOverylay();
        });
    }
}
