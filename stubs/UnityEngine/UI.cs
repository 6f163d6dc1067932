// Stand-in for UnityEngine.UI (Graphic, Text, Image, Selectable, Button, Toggle, ToggleGroup) and UnityEngine.Events
// (UnityEvent, UnityEvent<T>, UnityAction).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class UnityEvent
    {
        readonly List<UnityAction> _listeners = new List<UnityAction>();
        public void AddListener(UnityAction a) => _listeners.Add(a);
        public void RemoveListener(UnityAction a) => _listeners.Remove(a);
        public void RemoveAllListeners() => _listeners.Clear();
        public void Invoke() { foreach (var l in _listeners.ToArray()) l(); }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> a) => _listeners.Add(a);
        public void RemoveListener(UnityAction<T0> a) => _listeners.Remove(a);
        public void RemoveAllListeners() => _listeners.Clear();
        public void Invoke(T0 arg) { foreach (var l in _listeners.ToArray()) l(arg); }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class UIBehaviour : MonoBehaviour { }
    public class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
    }
    public class Text : Graphic
    {
        public string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
    }
    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
    }
    public class Button : Selectable
    {
    }
    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        bool _isOn;
        ToggleGroup _group;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        public ToggleGroup group
        {
            get => _group;
            set { _group?.toggles.Remove(this); _group = value; _group?.toggles.Add(this); if (_isOn) _group?.NotifyToggleOn(this); }
        }
        public bool isOn
        {
            get => _isOn;
            set
            {
                if (_isOn == value) return;
                if (!value && _group != null && !_group.allowSwitchOff && _group.toggles.All(t => t == this || !t._isOn)) return;
                _isOn = value;
                if (value) _group?.NotifyToggleOn(this);
                onValueChanged.Invoke(value);
            }
        }
        internal void SwitchOff() { _isOn = false; onValueChanged.Invoke(false); }
    }
    public class ToggleGroup : UIBehaviour
    {
        internal readonly List<Toggle> toggles = new List<Toggle>();
        public bool allowSwitchOff { get; set; }
        public void NotifyToggleOn(Toggle on) { foreach (var t in toggles.ToArray()) if (t != on && t.isOn) t.SwitchOff(); }
    }
}
