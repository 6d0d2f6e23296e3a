// Stand-in for the UnityEngine.UI layout components (Unity UI): LayoutElement, ContentSizeFitter and
// VerticalLayoutGroup, with their sizes as plain values (-1 is "not set"); nothing is laid out.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        public float minWidth { get; set; } = -1f;
        public float minHeight { get; set; } = -1f;
        public float preferredWidth { get; set; } = -1f;
    }

    public class ContentSizeFitter : UIBehaviour { }

    public abstract class LayoutGroup : UIBehaviour { }

    public class VerticalLayoutGroup : LayoutGroup { }
}
