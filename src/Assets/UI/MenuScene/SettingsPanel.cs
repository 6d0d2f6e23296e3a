/*
 * Settings panel. On Start it copies the sound, vibration and invite flags from SettingsManager
 * into its toggles and wires each toggle to write changes back. It then shows the Facebook button
 * only for a guest login, slides in and registers itself as an open view. Close removes that
 * registration at once and destroys the panel after the slide-out; the Facebook, logout and
 * contact actions each close first and then hand off.
 */
using BaseClasses;
using Managers;
using UnityEngine;
using UnityEngine.Events;
using CoreManagers;

public class SettingsPanel : BaseMonoBehaviour
{
    public ToggleOnOff soundToggle;
    public ToggleOnOff vibrationToggle;
    public ToggleOnOff inviteToggle;
    public GameObject facebookButton;

    public UnityAction FBClicked;
    public UnityAction LogoutClicked;

    void Start()
    {
        base.Start();

        soundToggle.isOn = SettingsManager.instance.IsSoundEnabled;
        vibrationToggle.isOn = SettingsManager.instance.IsVibrateEnabled;
        inviteToggle.isOn = SettingsManager.instance.IsInviteEnabled;

        // The handlers are attached after the stored values are loaded into the toggles, so that
        // loading is not written back through them.
        soundToggle.OnValueChangedHandler = SoundChanged;
        vibrationToggle.OnValueChangedHandler = VibrationChanged;
        inviteToggle.OnValueChangedHandler = InviteChanged;

        Credentials credentials = UserManager.instance.Credentials;
        // Null credentials hide the button, as does any login type other than Guest.
        facebookButton.SetActive(credentials != null && credentials.LoginType == SPConstants.LoginType.Guest);

        SendToTop();
        SlideIn();

        SceneManager.instance.AddToOpenViews(gameObject.name);
    }

    void Update()
    {
        base.Update();

        if (Input.GetKeyDown(KeyCode.Escape) && AmIOnTop())
        {
            Close();
        }
    }

    public void LoginWithFacebook()
    {
        Close();

        if (FBClicked != null)
        {
            FBClicked();
        }
    }

    public void Logout()
    {
        Close();

        if (LogoutClicked != null)
        {
            LogoutClicked();
        }
    }

    public void Contact()
    {
        Close();

        Instantiate(Resources.Load<ContactPanel>("ContactPanel"), transform.parent);
    }

    public void Close()
    {
        SceneManager.instance.RemoveFromOpenViews(gameObject.name);
        SlideOut(() =>
        {
            // The panel may already be destroyed when the slide-out ends; Unity's overloaded null
            // check catches that.
            if (this == null || gameObject == null) return;
            Destroy(gameObject);
        });
    }

    void SoundChanged(bool isOn)
    {
        SettingsManager.instance.IsSoundEnabled = isOn;
    }

    void VibrationChanged(bool isOn)
    {
        SettingsManager.instance.IsVibrateEnabled = isOn;
    }

    void InviteChanged(bool isOn)
    {
        SettingsManager.instance.IsInviteEnabled = isOn;
    }
}
