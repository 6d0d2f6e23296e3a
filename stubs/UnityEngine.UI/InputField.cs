// Stand-in for UnityEngine.UI.InputField (Unity UI): the typed text (cut to characterLimit when there is one);
// setting a new text calls onValueChanged, and whoever ends the editing (the host, a test) calls onEndEdit. No
// on-screen keyboard opens here, so m_Keyboard stays null.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        protected TouchScreenKeyboard m_Keyboard;
        string current = "";

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public int characterLimit { get; set; }

        public string text
        {
            get { return current; }
            set
            {
                string next = value ?? "";
                if (characterLimit > 0 && next.Length > characterLimit) next = next.Substring(0, characterLimit);
                if (next == current) return;
                current = next;
                onValueChanged.Invoke(next);
            }
        }
    }
}
