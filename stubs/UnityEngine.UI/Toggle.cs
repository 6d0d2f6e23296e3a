// Stand-in for UnityEngine.UI.Toggle and ToggleGroup (Unity UI): a toggle's isOn calls onValueChanged when it
// changes; in a group, turning one on turns the others off, and unless the group allows switching off, its last
// toggle that is on stays on.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        bool on;
        ToggleGroup toggleGroup;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value) return;
                // Applies even for an inactive group; Unity applies it only while group and toggle
                // are active.
                if (!value && toggleGroup != null && !toggleGroup.allowSwitchOff && !toggleGroup.AnyOtherOn(this)) return;
                on = value;
                if (on && toggleGroup != null) toggleGroup.TurnOthersOff(this);
                onValueChanged.Invoke(on);
            }
        }

        public ToggleGroup group
        {
            get { return toggleGroup; }
            set
            {
                if (toggleGroup != null) toggleGroup.toggles.Remove(this);
                toggleGroup = value;
                if (toggleGroup == null) return;
                if (!toggleGroup.toggles.Contains(this)) toggleGroup.toggles.Add(this);
                if (on) toggleGroup.TurnOthersOff(this);
            }
        }
    }

    public class ToggleGroup : UnityEngine.EventSystems.UIBehaviour
    {
        internal readonly List<Toggle> toggles = new List<Toggle>();

        public bool allowSwitchOff { get; set; }

        internal bool AnyOtherOn(Toggle toggle)
        {
            return toggles.Exists(t => t != null && t != toggle && t.isOn);
        }

        internal void TurnOthersOff(Toggle toggle)
        {
            foreach (var t in toggles.ToArray())
                if (t != null && t != toggle && t.isOn) t.isOn = false;
        }
    }
}
