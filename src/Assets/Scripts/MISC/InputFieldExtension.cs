/*
 * An InputField that invokes onKeyboardDone when the on-screen keyboard reports done without being
 * cancelled; Update polls the inherited keyboard each frame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class InputFieldExtension : InputField
{    
    /// <summary>
    /// SerializeField together with the Serializable event class lets listeners be assigned in the
    /// Inspector.
    /// </summary>
    [SerializeField] private KeyboardDoneEvent m_keyboardDone = new KeyboardDoneEvent();    
    
    public KeyboardDoneEvent onKeyboardDone  
    {
        get
        {
            return m_keyboardDone;
        }
        set
        {
            m_keyboardDone = value;
        }
    }
    [System.Serializable]
    public class KeyboardDoneEvent : UnityEvent {}                     
    
    void Update ()
    {
        if (m_Keyboard != null && m_Keyboard.done && !m_Keyboard.wasCanceled)
        {
            m_keyboardDone.Invoke();
        }
    }
}
