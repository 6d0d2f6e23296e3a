/*
 * A dialog window whose buttons call Yes, No, Ok or OkAndReturnValue, and each of these runs its
 * optional callback and then calls Close. Close does nothing unless CanClose is true. Otherwise it
 * invokes OnClose, asks DialogManager.instance to check the next dialog, and destroys the window's
 * GameObject. Setting DialogType switches which buttons are active, so the button references must
 * be assigned before the setter runs.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace BaseClasses{
    public class BaseDialogWindow : MonoBehaviour
    {
        /// <summary>
        /// While false, the button handlers still run their callbacks, but Close returns early and
        /// the window stays open.
        /// </summary>
        internal Boolean CanClose;
        internal Action OnClose;
        internal Action OnYes;
        internal Action OnNo;
        internal Action OnOk;
        internal Action<object> OnOkWithValue;
        internal object Value;
        internal SPConstants.DialogAnimatonSide AnimationSide;

        public GameObject OkButton;
        public GameObject YesButton;
        public GameObject NoButton;
        public GameObject CloseButton;

        SPConstants.DialogType _dialogType;
        SPConstants.DialogType _canClose;
    
        internal SPConstants.DialogType DialogType{
            get{ return _dialogType; }
            // Info, Error and Warning show only Ok, and Question shows Yes and No with Ok hidden.
            // Any other value is stored but leaves the buttons as they were.
            set{
                _dialogType = value;
                if (value == SPConstants.DialogType.Info) {
                    YesButton.SetActive (false);
                    NoButton.SetActive (false);
                    OkButton.SetActive (true);
                } else if (value == SPConstants.DialogType.Error) {
                    YesButton.SetActive (false);
                    NoButton.SetActive (false);
                    OkButton.SetActive (true);
                } else if (value == SPConstants.DialogType.Warning) {
                    YesButton.SetActive (false);
                    NoButton.SetActive (false);
                    OkButton.SetActive (true);
                } else if (value == SPConstants.DialogType.Question) {
                    YesButton.SetActive (true);
                    NoButton.SetActive (true);
                    OkButton.SetActive (false);
                }
            }
        }

        public void Awake(){
        }

        public void Close()
        {
            if (!CanClose) {
            	return;
            }

            if (OnClose != null) {
                OnClose();
            }

            // This runs while the window still exists, since Unity's Destroy takes effect at the
            // end of the frame.
            DialogManager.instance.CheckNextDialog ();
            Destroy(gameObject);
        }

        public void Yes()
        {
            if(OnYes != null)
            {
                OnYes();
            }
            Close();
        }

        public void No()
        {
            if(OnNo != null)
            {
                OnNo();
            }
            Close();
        }

        public void Ok()
        {
            if(OnOk != null)
            {
                OnOk();
                Debug.LogWarning ("ok clicked");
            }
            Close();
        }

        public void OkAndReturnValue()
        {
            if(OnOkWithValue != null)
            {
                // Value is passed as it stands at click time and may be null.
                OnOkWithValue(Value);
            }
            Close();
        }

    }
}
