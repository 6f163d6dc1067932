// Stand-in for UnityEngine.UI (Graphic, Text, Image, Selectable, Button, Toggle, ToggleGroup) and UnityEngine.Events
// (UnityEvent, UnityEvent<T>, UnityAction).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>Listeners added while a scene or prefab is built are the persistent ones set in the inspector: each
    /// copy made by Instantiate gets its own event with those alone, pointed at the copy's objects.</summary>
    public abstract class UnityEventBase
    {
        internal readonly List<(Delegate call, bool persistent)> calls = new List<(Delegate, bool)>();
        internal void Add(Delegate d) => calls.Add((d, Engine.Building + Engine.BuildingAsset > 0));
        internal void Remove(Delegate d) { int i = calls.FindIndex(c => Equals(c.call, d)); if (i >= 0) calls.RemoveAt(i); }
        public void RemoveAllListeners() => calls.RemoveAll(c => !c.persistent);
        internal UnityEventBase CopyFor(Dictionary<object, object> map)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType());
            foreach (var (d, _) in calls.Where(c => c.persistent))
                copy.calls.Add((d.Target is Object o && map.TryGetValue(o, out var m) ? Delegate.CreateDelegate(d.GetType(), m, d.Method) : d, true));
            return copy;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction a) => Add(a);
        public void RemoveListener(UnityAction a) => Remove(a);
        public void Invoke() { foreach (var c in calls.ToArray()) ((UnityAction)c.call)(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> a) => Add(a);
        public void RemoveListener(UnityAction<T0> a) => Remove(a);
        public void Invoke(T0 arg) { foreach (var c in calls.ToArray()) ((UnityAction<T0>)c.call)(arg); }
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
    /// <summary>
    /// This Button has no onClick event, unlike the UnityEngine.UI Button.
    /// </summary>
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
