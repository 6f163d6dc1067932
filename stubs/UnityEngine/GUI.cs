// Stand-in for the Unity engine's immediate-mode GUI: GUI.Button is true in the frame the pointer is released inside its
// rect, when the press began inside it too (GUI y runs down from the top of the screen); GUI.Window calls its function and returns the rect.
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { if (other != null) { fontSize = other.fontSize; alignment = other.alignment; normal = other.normal; } }
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }
    public class GUIStyleState { public Color textColor { get; set; } = Color.white; public Texture2D background { get; set; } }
    public class GUISkin : Object
    {
        public GUIStyle label { get; set; } = new GUIStyle();
        public GUIStyle button { get; set; } = new GUIStyle();
        public GUIStyle window { get; set; } = new GUIStyle();
    }
    public class GUIContent
    {
        public string text;
        public Texture image;
        public GUIContent(string text) { this.text = text; }
        public GUIContent(Texture image) { this.image = image; }
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);
        public static Color color { get; set; } = Color.white;
        public static GUISkin skin { get; set; } = new GUISkin();
        public static int depth { get; set; }
        /// <summary>The labels drawn in the last frame.</summary>
        public static readonly List<string> Labels = new List<string>();
        /// <summary>The rects of the buttons drawn in the last frame.</summary>
        public static readonly List<Rect> Buttons = new List<Rect>();
        static Vector2 _pressedAt;
        internal static void ResetGUI() { color = Color.white; skin = new GUISkin(); Labels.Clear(); Buttons.Clear(); }
        internal static void BeginFrame()
        {
            Labels.Clear(); Buttons.Clear();
            if (Input.mouseDown && !Input.mouseWasDown) _pressedAt = Pointer;
        }
        static Vector2 Pointer => new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
        static bool Clicked(Rect r) { Buttons.Add(r); return Input.GetMouseButtonUp(0) && r.Contains(Pointer) && r.Contains(_pressedAt); }
        public static bool Button(Rect r, string text) => Clicked(r);
        public static bool Button(Rect r, Texture image) => Clicked(r);
        public static bool Button(Rect r, string text, GUIStyle style) => Clicked(r);
        public static bool Button(Rect r, Texture image, GUIStyle style) => Clicked(r);
        public static bool Button(Rect r, GUIContent content, GUIStyle style) => Clicked(r);
        public static void Label(Rect r, string text) => Labels.Add(text);
        public static void Label(Rect r, string text, GUIStyle style) => Labels.Add(text);
        public static void Box(Rect r, string text) => Labels.Add(text);
        public static Rect Window(int id, Rect r, WindowFunction func, string title) { func(id); return r; }
        public static void DragWindow() { }
        public static void DragWindow(Rect r) { }
    }
}
