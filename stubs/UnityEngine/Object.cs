// Stand-in for the Unity engine's object model: Object ("fake null"), GameObject, Component, Behaviour, MonoBehaviour,
// ScriptableObject and the script attributes. The life cycle itself is driven by Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Object's equality and bool conversion treat a destroyed object as null. GameObject keeps its
    /// Transform as the first entry of its component list and answers component lookups from the
    /// components not yet destroyed. Creation, destruction, activation changes, messages and
    /// coroutines are handed on to Engine.
    /// </summary>
    public class Object
    {
        internal bool destroyed;
        string _name = "";
        static int _nextId;
        readonly int _id = ++_nextId;

        public virtual string name { get => _name; set => _name = value; }
        internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object other ? this == other : o == null && IsNull(this);
        public override int GetHashCode() => _id;
        public override string ToString() => $"{name} ({GetType().Name})";

        public static Object Instantiate(Object original) => Engine.Clone(original, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Engine.Clone(original, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, null);
        public static void Destroy(Object o) => Engine.Destroy(o, 0);
        public static void Destroy(Object o, float t) => Engine.Destroy(o, t);
        public static void DestroyImmediate(Object o) => Engine.DestroyNow(o);
        /// <summary>
        /// The allowDestroyingAssets flag is ignored in this stub, unlike Unity, which refuses to
        /// destroy an asset unless the flag is true.
        /// </summary>
        public static void DestroyImmediate(Object o, bool allowDestroyingAssets) => Engine.DestroyNow(o);
        public static void DontDestroyOnLoad(Object o)
        {
            var go = o as GameObject ?? (o as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.keep = true;
        }
        public static Object[] FindObjectsOfType(Type t) => Engine.SceneObjects(t, false).ToArray();
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.SceneObjects(typeof(T), false).Cast<T>().ToArray();
        public static Object FindObjectOfType(Type t) => Engine.SceneObjects(t, false).FirstOrDefault();
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true, keep, isAsset;
        int _layer;
        /// <summary>
        /// Any string can be assigned and compared here, unlike Unity, which throws when a tag that
        /// is not defined in the project is assigned.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            isAsset = Engine.BuildingAsset > 0;
            components.Add(new Transform { go = this });
            Engine.Register(this);
            foreach (var t in types) AddComponent(t);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is kept here, unlike Unity, which only accepts a layer from 0 to 31 and logs an
        /// error for other values.
        /// </summary>
        public int layer { get => _layer; set => _layer = value; }
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => !destroyed && activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public bool active { get => activeInHierarchy; set => SetActive(value); }
        public bool CompareTag(string t) => tag == t;
        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            bool before = activeInHierarchy;
            activeSelfValue = value;
            if (before != activeInHierarchy) Engine.ActiveChanged(this, activeInHierarchy);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (req != null && GetComponent(req) == null) AddComponent(req);
            var c = (Component)Activator.CreateInstance(t, true);
            c.go = this;
            components.Add(c);
            Engine.Added(c);
            return c;
        }
        internal IEnumerable<Component> Live => components.Where(c => !c.destroyed);
        public Component GetComponent(Type t) => Live.FirstOrDefault(t.IsInstanceOfType);
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(string type) => Live.FirstOrDefault(c => c.GetType().Name == type);
        public Component[] GetComponents(Type t) => Live.Where(t.IsInstanceOfType).ToArray();
        public T[] GetComponents<T>() => Live.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public Component GetComponentInChildren(Type t) => GetComponentsInChildren(t, false).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        public Component[] GetComponentsInChildren(Type t, bool includeInactive = false)
        {
            var result = new List<Component>();
            void Walk(GameObject g)
            {
                if (!includeInactive && !g.activeInHierarchy) return;
                result.AddRange(g.Live.Where(t.IsInstanceOfType));
                foreach (var child in g.transform.children.ToArray()) Walk(child.gameObject);
            }
            Walk(this);
            return result.ToArray();
        }
        public T GetComponentInParent<T>()
        {
            for (var tr = transform; tr != null; tr = tr.parent)
                if (tr.gameObject.GetComponent<T>() is T c && c != null) return c;
            return default;
        }

        public void SendMessage(string method) => SendMessage(method, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string method, object value) => SendMessage(method, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string method, SendMessageOptions options) => SendMessage(method, null, options);
        public void SendMessage(string method, object value, SendMessageOptions options)
        {
            if (!activeInHierarchy) return;
            if (!Engine.Send(this, method, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {method} has no receiver!");
        }
        /// <summary>
        /// The options argument is ignored, since every object below gets DontRequireReceiver. So
        /// no error is logged when nothing receives the message, unlike Unity with RequireReceiver.
        /// </summary>
        public void BroadcastMessage(string method, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (var g in GetComponentsInChildren<Transform>()) g.gameObject.SendMessage(method, value, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>An active object by name, or by a path "A/B" below any object A ("/A/B": A is a root).</summary>
        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                bool rooted = name.StartsWith("/");
                var parts = name.TrimStart('/').Split('/', 2);
                foreach (var top in Engine.Objects.Where(g => g.name == parts[0] && g.activeInHierarchy && (!rooted || g.transform.parent == null)).ToArray())
                    if (top.transform.Find(parts[1]) is Transform t && t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                return null;
            }
            return Engine.Objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
        public static GameObject FindGameObjectWithTag(string tag) => Engine.Objects.FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.Objects.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();

        public Rigidbody rigidbody => GetComponent<Rigidbody>();
        public Rigidbody2D rigidbody2D => GetComponent<Rigidbody2D>();
        public Collider collider => GetComponent<Collider>();
        public Collider2D collider2D => GetComponent<Collider2D>();
        public Renderer renderer => GetComponent<Renderer>();
        public Animation animation => GetComponent<Animation>();
        public AudioSource audio => GetComponent<AudioSource>();
        public Camera camera => GetComponent<Camera>();
        public ParticleSystem particleSystem => GetComponent<ParticleSystem>();
        public GUITexture guiTexture => GetComponent<GUITexture>();
        public GUIText guiText => GetComponent<GUIText>();
    }

    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken, started, enabledCalled;
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public override string name { get => go.name; set => go.name = value; }
        public string tag { get => go.tag; set => go.tag = value; }
        public bool CompareTag(string t) => go.tag == t;
        public Component GetComponent(Type t) => go.GetComponent(t);
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(string t) => go.GetComponent(t);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public Component[] GetComponents(Type t) => go.GetComponents(t);
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public void SendMessage(string m) => go.SendMessage(m);
        public void SendMessage(string m, object v) => go.SendMessage(m, v);
        public void SendMessage(string m, object v, SendMessageOptions o) => go.SendMessage(m, v, o);
        public void SendMessage(string m, SendMessageOptions o) => go.SendMessage(m, o);
        public void BroadcastMessage(string m, object v = null, SendMessageOptions o = SendMessageOptions.RequireReceiver) => go.BroadcastMessage(m, v, o);
        public Rigidbody rigidbody => go.rigidbody;
        public Rigidbody2D rigidbody2D => go.rigidbody2D;
        public Collider collider => go.collider;
        public Collider2D collider2D => go.collider2D;
        public Renderer renderer => go.renderer;
        public Animation animation => go.animation;
        public AudioSource audio => go.audio;
        public Camera camera => go.camera;
        public ParticleSystem particleSystem => go.particleSystem;
        public GUITexture guiTexture => go.guiTexture;
        public GUIText guiText => go.guiText;
        internal virtual Component CloneInto(GameObject target) => (Component)MemberwiseClone();
        internal virtual void OnEngineDestroy() { }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                Engine.EnabledChanged(this);
            }
        }
    }

    public class Coroutine : YieldInstruction
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal string methodName;
        internal bool done;
        internal object waitingOn;
        internal float wakeTime;
        internal int yieldFrame;
    }
    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine, null);
        public Coroutine StartCoroutine(string method) => StartCoroutine(method, null);
        public Coroutine StartCoroutine(string method, object value)
        {
            var m = Engine.FindMethod(GetType(), method, value == null ? 0 : 1) ?? Engine.FindMethod(GetType(), method, 1);
            if (m == null) { Debug.LogError($"Coroutine '{method}' couldn't be started!"); return null; }
            var r = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            return Engine.StartCoroutine(this, r, method);
        }
        public void StopCoroutine(string method) => Engine.StopCoroutines(this, c => c.methodName == method);
        public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutines(this, c => c.routine == routine);
        public void StopCoroutine(Coroutine routine) => Engine.StopCoroutines(this, c => c == routine);
        public void StopAllCoroutines() => Engine.StopCoroutines(this, c => true);
        public void Invoke(string method, float time) => Engine.Invokes.Add(new Engine.Invocation { target = this, method = method, time = Time.time + time, repeat = -1 });
        public void CancelInvoke() => Engine.Invokes.RemoveAll(i => i.target == this);
        public void CancelInvoke(string method) => Engine.Invokes.RemoveAll(i => i.target == this && i.method == method);
        public bool IsInvoking() => Engine.Invokes.Any(i => i.target == this);
        public bool IsInvoking(string method) => Engine.Invokes.Any(i => i.target == this && i.method == method);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type t)
        {
            var so = (ScriptableObject)Activator.CreateInstance(t, true);
            Engine.FindMethod(t, "Awake", 0)?.Invoke(so, null);
            Engine.FindMethod(t, "OnEnable", 0)?.Invoke(so, null);
            return so;
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        /// <summary>
        /// Only the one-type constructor exists here, so m_Type1 and m_Type2 always stay null.
        /// Unity also has constructors that take two or three required types.
        /// </summary>
        public RequireComponent(Type t) { m_Type0 = t; }
    }
    [AttributeUsage(AttributeTargets.Field)]
    public abstract class PropertyAttribute : Attribute { }
}
