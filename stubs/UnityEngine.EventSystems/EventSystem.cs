// Stand-in for UnityEngine.EventSystems.EventSystem (Unity UI): the scene's event system. `current` is the first
// enabled one; it keeps the selected object. No input is read (the host calls the components directly).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> enabledSystems = new List<EventSystem>();
        GameObject selected;

        public static EventSystem current
        {
            get { return enabledSystems.Count > 0 ? enabledSystems[0] : null; }
            set
            {
                enabledSystems.Remove(value);
                if (value != null) enabledSystems.Insert(0, value);
            }
        }

        public GameObject currentSelectedGameObject { get { return selected; } }


        void OnEnable()
        {
            if (!enabledSystems.Contains(this)) enabledSystems.Add(this);
        }

        void OnDisable()
        {
            enabledSystems.Remove(this);
        }
    }
}
