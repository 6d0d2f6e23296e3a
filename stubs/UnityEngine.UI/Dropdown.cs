// Stand-in for UnityEngine.UI.Dropdown (Unity UI): the option list and the chosen index as plain values (the index
// is kept within the options; a new one calls onValueChanged).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {

            public OptionData(string text) { this.text = text; }

            public string text { get; set; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        List<OptionData> optionList = new List<OptionData>();
        int index;

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        public List<OptionData> options
        {
            get { return optionList; }
            set
            {
                optionList = value ?? new List<OptionData>();
                // This clamps value without calling onValueChanged; Unity's setter leaves value
                // unchanged.
                index = Mathf.Clamp(index, 0, Math.Max(0, optionList.Count - 1));
            }
        }

        public int value
        {
            get { return index; }
            set
            {
                int next = Mathf.Clamp(value, 0, Math.Max(0, optionList.Count - 1));
                if (next == index) return;
                index = next;
                onValueChanged.Invoke(index);
            }
        }
    }
}
