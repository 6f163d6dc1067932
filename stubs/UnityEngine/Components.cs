// Stand-in for the Unity engine's state-holding components and assets: audio, legacy animation with clip events,
// Animator, particles, renderers and materials, meshes, textures (PNG), TextMesh, Camera projection, GUITexture/GUIText.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }
    public class AudioClip : Object
    {
        public float length { get; internal set; } = 1;
        public int samples => (int)(length * frequency);
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        /// <summary>A clip of lengthSamples samples at frequency Hz.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
            => new AudioClip { name = name, channels = channels, frequency = frequency, length = (float)lengthSamples / frequency };
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => Create(name, lengthSamples, channels, frequency, false, stream);
    }

    public class AudioSource : Behaviour
    {
        float _startedAt = float.NegativeInfinity;
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1;
        public float pitch { get; set; } = 1;
        public int priority { get; set; } = 128;
        public bool playOnAwake { get; set; } = true;
        public float maxDistance { get; set; } = 500;
        public AudioRolloffMode rolloffMode { get; set; }
        /// <summary>Every clip this source started, in order (one-shots too).</summary>
        public readonly List<AudioClip> Played = new List<AudioClip>();
        /// <summary>Raised when this source starts or stops a clip; the host's console uses it.</summary>
        public static Action<AudioSource, AudioClip, bool> OnSound;
        public bool isPlaying => !float.IsNegativeInfinity(_startedAt) && clip != null && Time.time >= _startedAt && (loop || Time.time < _startedAt + clip.length / Math.Max(Math.Abs(pitch), 0.01f));
        public float time => isPlaying ? Time.time - _startedAt : 0;
        public void Play() { _startedAt = Time.time; if (clip != null) { Played.Add(clip); OnSound?.Invoke(this, clip, true); } }
        public void Play(ulong delay) => Play();
        public void PlayDelayed(float delay) { _startedAt = Time.time + delay; if (clip != null) { Played.Add(clip); OnSound?.Invoke(this, clip, true); } }
        public void PlayOneShot(AudioClip c) { if (c != null) { Played.Add(c); OnSound?.Invoke(this, c, true); } }
        public void PlayOneShot(AudioClip c, float volumeScale) => PlayOneShot(c);
        public void Stop() { if (isPlaying) OnSound?.Invoke(this, clip, false); _startedAt = float.NegativeInfinity; }
        public void Pause() => Stop();
        internal override Component CloneInto(GameObject target) { var c = (AudioSource)base.CloneInto(target); c.Played.Clear(); return c; }
    }

    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public sealed class AnimationEvent
    {
        public float time { get; set; }
        public string functionName { get; set; }
        public string stringParameter { get; set; }
        public int intParameter { get; set; }
        public Object objectReferenceParameter { get; set; }
    }
    public class AnimationClip : Object
    {
        internal readonly List<AnimationEvent> events = new List<AnimationEvent>();
        public float length { get; set; } = 1;
        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; } = true;
        public void AddEvent(AnimationEvent e) => events.Add(e);
    }
    public class AnimationState
    {
        internal AnimationClip clip;
        public string name { get; internal set; }
        public float speed { get; set; } = 1;
        public float length => clip.length;
        public float time { get; set; }
        public WrapMode wrapMode { get; set; }
        public bool enabled { get; set; }
        public float weight { get; set; } = 1;
    }
    public class Animation : Behaviour, IEnumerable
    {
        Dictionary<string, AnimationState> _states = new Dictionary<string, AnimationState>();
        AnimationState _playing;
        public AnimationClip clip { get; set; }
        public WrapMode wrapMode { get; set; }
        public bool playAutomatically { get; set; } = true;
        /// <summary>Names of the clips this animation started, in order.</summary>
        public readonly List<string> Played = new List<string>();
        public void AddClip(AnimationClip c, string name)
        {
            c.name = name;
            _states[name] = new AnimationState { clip = c, name = name };
            if (clip == null) clip = c;
        }
        public AnimationState this[string name] => State(name);
        AnimationState State(string name)
        {
            if (!_states.TryGetValue(name, out var s) && clip != null && clip.name == name) AddClip(clip, name);
            return _states.TryGetValue(name, out s) ? s : null;
        }
        public bool Play() => clip != null && Play(clip.name);
        public bool Play(PlayMode mode) => Play();
        public bool Play(string name, PlayMode mode) => Play(name);
        public bool Play(string name)
        {
            var s = State(name);
            if (s == null) { Debug.LogWarning($"The animation state {name} could not be played because it couldn't be found!"); return false; }
            if (_playing != s) Stop(); // the clip already playing goes on from where it is
            _playing = s; s.enabled = true;
            Played.Add(name);
            return true;
        }
        public void Stop() { if (_playing != null) { _playing.enabled = false; _playing.time = 0; } _playing = null; }
        public void Stop(string name) { if (_playing?.name == name) Stop(); }
        public bool isPlaying => _playing != null && _playing.enabled;
        public bool IsPlaying(string name) => isPlaying && _playing.name == name;
        public IEnumerator GetEnumerator() => _states.Values.GetEnumerator();
        /// <summary>Advances the playing clip and fires the events its time passes.</summary>
        internal void Tick()
        {
            var s = _playing;
            if (s == null || !s.enabled) return;
            float from = s.time;
            s.time += Time.deltaTime * s.speed;
            var mode = s.wrapMode != WrapMode.Default ? s.wrapMode : wrapMode != WrapMode.Default ? wrapMode : s.clip.wrapMode;
            foreach (var e in s.clip.events.ToArray())
                if (e.time > from - 1e-6f && e.time <= s.time || from == 0 && e.time == 0)
                    Fire(e);
            if (s.speed >= 0 ? s.time >= s.clip.length : s.time < 0) // a clip played backwards ends at time 0
            {
                float length = Math.Max(s.clip.length, 1e-4f);
                if (mode == WrapMode.Loop) s.time = (s.time % length + length) % length;
                else if (mode != WrapMode.ClampForever) Stop();
            }
        }
        void Fire(AnimationEvent e)
        {
            object arg = e.objectReferenceParameter ?? (object)e.stringParameter ?? (e.intParameter != 0 ? e.intParameter : (object)null);
            Engine.Send(gameObject, e.functionName, arg);
        }
        internal override Component CloneInto(GameObject target)
        {
            var c = (Animation)base.CloneInto(target);
            c._states = _states.ToDictionary(p => p.Key, p => new AnimationState { clip = p.Value.clip, name = p.Key, speed = p.Value.speed, wrapMode = p.Value.wrapMode });
            c._playing = null;
            return c;
        }
    }

    public class Animator : Behaviour
    {
        /// <summary>Triggers set on this animator, in order.</summary>
        public readonly List<string> Triggers = new List<string>();
        public float speed { get; set; } = 1;
        public void SetTrigger(string name) => Triggers.Add(name);
        public void Play(string state) => Triggers.Add(state);
    }

    public class ParticleSystem : Component
    {
        public bool enableEmission { get; set; } = true;
        public float emissionRate { get; set; } = 10;
        public bool loop { get; set; } = true;
        public bool playOnAwake { get; set; } = true;
        public bool isPlaying { get; private set; }
        public float startLifetime { get; set; } = 1;
        public float startSpeed { get; set; } = 1;
        public int particleCount { get; private set; }
        /// <summary>Particles emitted so far (by Emit, or by the rate while playing and emitting).</summary>
        public int Emitted { get; private set; }
        float _carry;
        public void Play() => isPlaying = true;
        public void Play(bool withChildren) => Play();
        public void Stop() => isPlaying = false;
        public void Stop(bool withChildren) => Stop();
        public void Pause() => isPlaying = false;
        public void Clear() => particleCount = 0;
        public void Emit(int count) { Emitted += count; particleCount += count; }
        internal void Tick(float dt)
        {
            if (!isPlaying || !enableEmission) return;
            _carry += emissionRate * dt;
            int n = (int)_carry;
            _carry -= n;
            Emit(n);
        }
    }

    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }
    public class Material : Object
    {
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; mainTexture = source.mainTexture; color = source.color; mainTextureOffset = source.mainTextureOffset; mainTextureScale = source.mainTextureScale; }
        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }
        public Vector2 mainTextureOffset { get; set; }
        public Vector2 mainTextureScale { get; set; } = Vector2.one;
        public Color color { get; set; } = Color.white;
        public void SetTexture(string n, Texture t) => mainTexture = t;
        public void SetFloat(string n, float v) { }
    }

    public class Renderer : Component
    {
        Material _material;
        bool _instanced;
        public bool enabled { get; set; } = true;
        internal virtual Vector3 size => Vector3.one;
        /// <summary>The local size a plug-in's mesh gave this renderer (a sprite's or a text's), when it built one.</summary>
        internal Vector3? meshSize;
        public Bounds bounds
        {
            get { var s = Vector3.Scale(meshSize ?? size, transform.lossyScale); return new Bounds(transform.position, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z))); }
        }
        public Material sharedMaterial { get => _material; set { _material = value; _instanced = false; } }
        public Material material
        {
            get
            {
                if (!_instanced) { _material = _material == null ? new Material((Shader)null) : new Material(_material); _instanced = true; }
                return _material;
            }
            set { _material = value; _instanced = true; }
        }
        public Material[] materials { get => new[] { material }; set => material = value.FirstOrDefault(); }
    }
    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
        public Mesh sharedMesh { get => mesh; set => mesh = value; }
    }
    public class MeshRenderer : Renderer
    {
        internal override Vector3 size => GetComponent<TextMesh>() is TextMesh t
            ? new Vector3(t.text.Length * TextMesh.CharacterWidth * t.characterSize, TextMesh.CharacterWidth * 2 * t.characterSize, 0)
            : GetComponent<MeshFilter>()?.mesh is Mesh m && m ? m.bounds.size : Vector3.one;
    }
    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones { get; set; } = new Transform[0];
        public Mesh sharedMesh { get; set; }
        public Bounds localBounds { get; set; }
        internal override Vector3 size => localBounds.size;
    }
    public class Sprite : Object
    {
        public Texture2D texture { get; set; }
        public Rect rect { get; set; }
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / 100f, rect.height / 100f, 0));
        public static Sprite Create(Texture2D t, Rect r, Vector2 pivot) => new Sprite { texture = t, rect = r };
    }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        internal override Vector3 size => sprite != null ? sprite.bounds.size : Vector3.zero;
    }

    public struct BoneWeight
    {
        public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
        public float weight0, weight1, weight2, weight3;
    }
    public class Mesh : Object
    {
        int[] _triangles = new int[0];
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public int[] triangles { get => _triangles; set => _triangles = value; }
        public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
        public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];
        public Bounds bounds { get; set; }
        public int vertexCount => vertices.Length;
        public void SetTriangles(int[] t, int submesh)
        {
            if (t.Length % 3 != 0) { Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3."); return; }
            _triangles = t;
        }
        /// <summary>Each index after the first two makes a triangle with the two before it, every other one turned round.</summary>
        public void SetTriangleStrip(int[] s, int submesh) =>
            _triangles = Enumerable.Range(0, Math.Max(0, s.Length - 2)).SelectMany(i => i % 2 == 0 ? new[] { s[i], s[i + 1], s[i + 2] } : new[] { s[i + 1], s[i], s[i + 2] }).ToArray();
        public void RecalculateNormals() => normals = vertices.Select(_ => Vector3.back).ToArray();
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (var v in vertices) b.Encapsulate(v);
            bounds = b;
        }
        public void Clear() { vertices = new Vector3[0]; _triangles = new int[0]; uv = new Vector2[0]; boneWeights = new BoneWeight[0]; }
    }

    public enum TextureWrapMode { Repeat, Clamp }
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }
    public class Texture2D : Texture
    {
        Color[] _pixels;
        public Texture2D(int width, int height) { this.width = width; this.height = height; _pixels = new Color[width * height]; }
        /// <summary>Reads a PNG's size from its IHDR chunk; false (and unchanged) for other data.</summary>
        public bool LoadImage(byte[] data)
        {
            byte[] sig = { 137, 80, 78, 71, 13, 10, 26, 10 };
            if (data == null || data.Length < 24 || !sig.SequenceEqual(data.Take(8))) return false;
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            _pixels = new Color[width * height];
            return true;
        }
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) _pixels[y * width + x] = c; }
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public class TextMesh : Component
    {
        /// <summary>The width of one character, in local units: its MeshRenderer is as wide as the text.</summary>
        public const float CharacterWidth = 0.1f;
        string _text = "";
        public string text { get => _text; set => _text = value ?? ""; }
        public Color color { get; set; } = Color.white;
        public float characterSize { get; set; } = 1;
        public int fontSize { get; set; }
        public TextAnchor anchor { get; set; }
    }

    public class Camera : Behaviour
    {
        public static Camera main => Engine.Objects.Where(g => g.activeInHierarchy && g.tag == "MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
        public static Camera current => main;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5;
        public float fieldOfView { get; set; } = 60;
        public float nearClipPlane { get; set; } = 0.3f;
        public float depth { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        float _aspect = -1;
        public float aspect { get => _aspect > 0 ? _aspect : (float)pixelWidth / pixelHeight; set => _aspect = value; }
        /// <summary>The view-space point (x right, y up, z forward) for a screen point at depth z.</summary>
        Vector3 ViewPoint(Vector3 p)
        {
            float nx = p.x / pixelWidth * 2 - 1, ny = p.y / pixelHeight * 2 - 1;
            if (orthographic) return new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, p.z);
            float h = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2) * p.z;
            return new Vector3(nx * h * aspect, ny * h, p.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 p) => transform.position + transform.rotation * ViewPoint(p);
        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (w - transform.position);
            float hy = orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2) * v.z;
            return new Vector3((v.x / (hy * aspect) + 1) / 2 * pixelWidth, (v.y / hy + 1) / 2 * pixelHeight, v.z);
        }
        public Ray ScreenPointToRay(Vector3 p)
        {
            if (orthographic) return new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane)), transform.forward);
            Vector3 far = ScreenToWorldPoint(new Vector3(p.x, p.y, 1));
            return new Ray(transform.position, far - transform.position);
        }
    }

    public class GUIElement : Behaviour { }
    public class GUITexture : GUIElement
    {
        public Color color { get; set; } = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        public Texture texture { get; set; }
    }
    public class GUIText : GUIElement
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
    }
}
