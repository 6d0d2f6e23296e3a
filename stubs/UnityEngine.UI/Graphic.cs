// Stand-in for UnityEngine.UI.Graphic (Unity UI): the base of the drawn UI components, with its colour and
// raycast flag as plain values (nothing is drawn).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public virtual bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform { get { return transform as RectTransform; } }

        // fades the drawn alpha, not the colour; nothing is drawn here
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { }
    }
}
