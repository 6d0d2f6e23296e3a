/*
 * Turns the child toggles into a tab bar where one tab is always on. Awake reuses or adds a
 * ToggleGroup, forbids switching every tab off, joins each child Toggle to the group and caches
 * each tab's label in the same order. OnValueChanged and SelectIndex store the index, notify the
 * handler and recolor the labels.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using BaseClasses;

public class Tabbar : BaseMonoBehaviour
{
    public UnityAction<int> OnValueChangedHandler;

    ToggleGroup _tg;
    public int selectedIndex;

    public bool isDeselectedLabelDark = true;
    /// <summary>
    /// A gray used for unselected labels, applied only when isDeselectedLabelDark is set.
    /// </summary>
    private Color _deselectedColor = new Color(0.47843137f, 0.45882353f, 0.45882353f, 1);
    private Color _selectedColor = Color.white;

    private List<Text> _labels = new List<Text>();

    void OnDestroy()
    {
        base.OnDestroy();
        OnValueChangedHandler = null;
    }

    void Awake()
    {
        base.Awake();
        _tg = GetComponent<ToggleGroup>();
        if (_tg == null)
        {
            _tg = gameObject.AddComponent<ToggleGroup>();
        }
        _tg.allowSwitchOff = false;

        Toggle[] tabs = GetComponentsInChildren<Toggle>();
        foreach (var tab in tabs)
        {
            tab.group = _tg;
            // A tab without a Text adds null here, so indexes keep matching toggle order; the
            // recolor loops skip the null.
            _labels.Add(tab.GetComponentInChildren<Text>());
        }
    }

    public void OnValueChanged(int selectedIndex)
    {
        this.selectedIndex = selectedIndex;
        if (OnValueChangedHandler != null)
        {
            OnValueChangedHandler(selectedIndex);
        }
        // When this is off, nothing is reset to gray, so a previously selected label stays white.
        if (isDeselectedLabelDark)
        {
            foreach (var label in _labels)
            {
                if (label != null)
                {
                    label.color = _deselectedColor;
                }
            }
        }
        
        // An index past the labels leaves all labels gray. For example, index 5 with four tabs.
        if (selectedIndex < _labels.Count && _labels[selectedIndex] != null)
        {
            _labels[selectedIndex].color = _selectedColor;
        }
    }

    public void SelectIndex(int selectedIndex)
    {
        OnValueChanged(selectedIndex);
    }
}
