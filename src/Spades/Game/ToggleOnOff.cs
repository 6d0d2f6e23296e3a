/*
 * Switches between onImage and offImage to show a boolean state. Setting isOn redraws without
 * notifying. onClick flips the state, redraws and reports the new value to OnValueChangedHandler.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ToggleOnOff : MonoBehaviour
{
    public Image background;
    public Image onImage;
    public Image offImage;

    bool _isOn = false;
    public bool isOn { 
        get 
        { 
            return _isOn;
        }
        set
        {
            // Setting the value from code never raises OnValueChangedHandler; only onClick does.
            _isOn = value;
            UpdateView();
        }
    }
    public UnityAction<bool> OnValueChangedHandler;

    // Start is called before the first frame update
    void Start()
    {
        // Syncs the images with the initial state, which is off unless isOn was set first.
        UpdateView();
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void UpdateView()
    {
        if(_isOn)
        {
            onImage.gameObject.SetActive(true);
            offImage.gameObject.SetActive(false);
        }
        else
        {
            onImage.gameObject.SetActive(false);
            offImage.gameObject.SetActive(true);
        }
    }

    public void onClick()
    {
        if (_isOn)
        {
            _isOn = false;
            onImage.gameObject.SetActive(false);
            offImage.gameObject.SetActive(true);
        }
        else
        {
            _isOn = true;
            onImage.gameObject.SetActive(true);
            offImage.gameObject.SetActive(false);
        }

        // The handler receives the state after the flip: true when switched on.
        if (OnValueChangedHandler != null)
        {
            OnValueChangedHandler(_isOn);
        }
    }
}
