// Stand-in for UnityEngine.UI.Shadow (Unity UI): the drop shadow's offset as a plain value (nothing is drawn).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Shadow : UIBehaviour
    {
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
    }
}
