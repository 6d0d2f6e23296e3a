// Stand-in for UnityEngine.UI.Selectable and Button (Unity UI): the interactable flag and the button's onClick
// event, which the host (or a test) invokes as a click would.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Selectable : UnityEngine.EventSystems.UIBehaviour
    {
        public bool interactable { get; set; } = true;
        /// <summary>
        /// Unity gives targetGraphic as an Image; here, the object's own Image.
        /// </summary>
        public Image image { get { return GetComponent<Image>(); } }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }
}
