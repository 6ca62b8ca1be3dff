// Stand-in for Unity's immediate-mode GUI (IMGUI): nothing is drawn; controls return the "no interaction" result (buttons false, fields their input value).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, DragUpdated = 9, DragPerform = 10, Ignore = 11, Used = 12, ValidateCommand = 13, ExecuteCommand = 14, DragExited = 15, ContextClick = 16 }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
    public enum ImagePosition { ImageLeft, ImageAbove, ImageOnly, TextOnly }
    public enum TextAlignment { Left = 0, Center = 1, Right = 2 }

    public class Event
    {
        /// <summary>
        /// Never null here, starting as a Layout event, whereas Unity's Event.current is null
        /// outside an OnGUI pass.
        /// </summary>
        public static Event current { get; set; } = new Event { type = EventType.Layout };
        public EventType type { get; set; } = EventType.Ignore;
        /// <summary>
        /// Mirrors type, so after Use() this reads Used; Unity's rawType keeps the original event
        /// type after the event is used.
        /// </summary>
        public EventType rawType => type;
        public Vector2 mousePosition { get; set; }
        public Vector2 delta { get; set; }
        public int button { get; set; }
        public int clickCount { get; set; }
        public char character { get; set; }
        public string commandName { get; set; }
        public bool shift { get; set; }
        public bool control { get; set; }
        public bool alt { get; set; }
        public bool command { get; set; }
        public bool isMouse => type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseMove || type == EventType.MouseDrag;
        public bool isKey => type == EventType.KeyDown || type == EventType.KeyUp;
        public void Use() => type = EventType.Used;
    }

    public class GUIContent
    {
        public static GUIContent none => new GUIContent(string.Empty);
        public string text { get; set; } = string.Empty;
        public Texture image { get; set; }
        public string tooltip { get; set; } = string.Empty;

        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public GUIContent(Texture image) { this.image = image; }
        public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
        public GUIContent(Texture image, string tooltip) { this.image = image; this.tooltip = tooltip; }
        public GUIContent(string text, Texture image, string tooltip) { this.text = text; this.image = image; this.tooltip = tooltip; }
        public GUIContent(GUIContent src) { text = src.text; image = src.image; tooltip = src.tooltip; }
    }

    public class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; } = new Color(0f, 0f, 0f, 1f);
    }

    public sealed class GUIStyle
    {
        public static GUIStyle none => new GUIStyle { name = "none" };
        public string name { get; set; } = string.Empty;
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public GUIStyleState focused { get; set; } = new GUIStyleState();
        public GUIStyleState onNormal { get; set; } = new GUIStyleState();
        public RectOffset border { get; set; } = new RectOffset();
        public RectOffset margin { get; set; } = new RectOffset();
        public RectOffset padding { get; set; } = new RectOffset();
        public RectOffset overflow { get; set; } = new RectOffset();
        public int fontSize { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; } = true;
        public bool stretchWidth { get; set; } = true;
        public bool stretchHeight { get; set; }
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }
        public ImagePosition imagePosition { get; set; }
        public Vector2 contentOffset { get; set; }
        /// <summary>Approximate line height for a default font of fontSize (13 when unset).</summary>
        public float lineHeight => (fontSize > 0 ? fontSize : 13) * 1.2f;

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            // The style states and RectOffsets are shared with the source, not copied, so setting
            // copy.normal.textColor also changes the source; Unity's copy constructor gives the
            // new style its own states.
            name = other.name; normal = other.normal; hover = other.hover; active = other.active; focused = other.focused; onNormal = other.onNormal;
            border = other.border; margin = other.margin; padding = other.padding; overflow = other.overflow; fontSize = other.fontSize;
            wordWrap = other.wordWrap; richText = other.richText; stretchWidth = other.stretchWidth; stretchHeight = other.stretchHeight;
            fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight; imagePosition = other.imagePosition; contentOffset = other.contentOffset;
        }

        /// <summary>Rough text size: 0.6 em per character, one line per newline.</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            var text = content?.text ?? string.Empty;
            var lines = text.Split('\n');
            int longest = 0;
            foreach (var l in lines) longest = Math.Max(longest, l.Length);
            float em = fontSize > 0 ? fontSize : 13;
            // Width comes from the character count, not from font glyph metrics as in Unity: for
            // "ab\ncde" with fontSize 0, em is 13 and the longest line has 3 characters, so width
            // is 3 × 13 × 0.6 = 23.4 and height is 2 × 15.6 = 31.2, each plus padding.
            return new Vector2(longest * em * 0.6f + padding.horizontal, lines.Length * lineHeight + padding.vertical);
        }

        public float CalcHeight(GUIContent content, float width)
        {
            var s = CalcSize(content);
            if (!wordWrap || width <= 0f || s.x <= width) return s.y;
            // Wrapped lines are the padded width divided by the target width and rounded up,
            // ignoring newlines and word breaks: an s.x of 100 at width 40 gives 3 lines, so 3 ×
            // 15.6 = 46.8 plus vertical padding; Unity wraps at word boundaries using the font.
            return (float)Math.Ceiling(s.x / width) * lineHeight + padding.vertical;
        }

        public void Draw(Rect position, GUIContent content, bool isHover, bool isActive, bool on, bool hasKeyboardFocus) { }
        public void Draw(Rect position, bool isHover, bool isActive, bool on, bool hasKeyboardFocus) { }
        /// <summary>
        /// Creates a new default style that carries only the name, while Unity's conversion looks
        /// the name up in the current skin.
        /// </summary>
        public static implicit operator GUIStyle(string str) => new GUIStyle { name = str };
    }

    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle box { get; set; } = new GUIStyle { name = "box" };
        public GUIStyle label { get; set; } = new GUIStyle { name = "label" };
        public GUIStyle textField { get; set; } = new GUIStyle { name = "textfield" };
        public GUIStyle textArea { get; set; } = new GUIStyle { name = "textarea" };
        public GUIStyle button { get; set; } = new GUIStyle { name = "button" };
        public GUIStyle toggle { get; set; } = new GUIStyle { name = "toggle" };
        public GUIStyle window { get; set; } = new GUIStyle { name = "window" };
        public GUIStyle horizontalSlider { get; set; } = new GUIStyle { name = "horizontalslider" };
        public GUIStyle horizontalSliderThumb { get; set; } = new GUIStyle { name = "horizontalsliderthumb" };
        public GUIStyle verticalScrollbar { get; set; } = new GUIStyle { name = "verticalscrollbar" };
        public GUIStyle scrollView { get; set; } = new GUIStyle { name = "scrollview" };
        public GUIStyle[] customStyles { get; set; } = new GUIStyle[0];
        /// <summary>
        /// A name found in no style silently yields a fresh default style, whereas Unity logs a
        /// warning for a missing style.
        /// </summary>
        public GUIStyle GetStyle(string styleName) => FindStyle(styleName) ?? new GUIStyle { name = styleName };
        public GUIStyle FindStyle(string styleName)
        {
            foreach (var s in new[] { box, label, textField, textArea, button, toggle, window, horizontalSlider, horizontalSliderThumb, verticalScrollbar, scrollView })
                if (string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
            foreach (var s in customStyles) if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
            return null;
        }
    }

    public static class GUIUtility
    {
        private static int s_NextId;
        public static int hotControl { get; set; }
        public static int keyboardControl { get; set; }
        public static string systemCopyBuffer { get; set; } = string.Empty;
        /// <summary>
        /// Each call returns a new number, so the same control gets a different ID every frame;
        /// Unity gives the same ID to the same call order in each GUI pass, which comparisons with
        /// hotControl and keyboardControl rely on.
        /// </summary>
        public static int GetControlID(FocusType focus) => ++s_NextId;
        public static int GetControlID(int hint, FocusType focus) => ++s_NextId;
        /// <summary>
        /// Both conversions return the point unchanged, ignoring GUI.matrix and group offsets,
        /// which Unity applies.
        /// </summary>
        public static Vector2 GUIToScreenPoint(Vector2 guiPoint) => guiPoint;
        public static Vector2 ScreenToGUIPoint(Vector2 screenPoint) => screenPoint;
        /// <summary>
        /// Returns normally, so code after this call keeps running; Unity throws ExitGUIException
        /// to end the current GUI pass.
        /// </summary>
        public static void ExitGUI() { }
    }

    public enum FocusType { Passive = 2, Keyboard = 1 }

    public static class GUI
    {
        private static GUISkin s_Skin;
        public static GUISkin skin { get => s_Skin ?? (s_Skin = ScriptableObject.CreateInstance<GUISkin>()); set => s_Skin = value; }
        public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
        public static Color backgroundColor { get; set; } = new Color(1f, 1f, 1f, 1f);
        public static Color contentColor { get; set; } = new Color(1f, 1f, 1f, 1f);
        public static bool enabled { get; set; } = true;
        public static bool changed { get; set; }
        public static int depth { get; set; }
        public static string tooltip { get; set; } = string.Empty;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void Label(Rect position, GUIContent content) { }
        public static void Label(Rect position, GUIContent content, GUIStyle style) { }
        public static void Label(Rect position, Texture image) { }
        public static void Box(Rect position, string text) { }
        public static void Box(Rect position, string text, GUIStyle style) { }
        public static void Box(Rect position, GUIContent content) { }
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }
        public static bool Button(Rect position, string text) => false;
        public static bool Button(Rect position, string text, GUIStyle style) => false;
        public static bool Button(Rect position, GUIContent content) => false;
        public static bool Button(Rect position, GUIContent content, GUIStyle style) => false;
        public static bool Button(Rect position, Texture image) => false;
        public static bool RepeatButton(Rect position, string text) => false;
        public static bool Toggle(Rect position, bool value, string text) => value;
        public static bool Toggle(Rect position, bool value, GUIContent content) => value;
        public static bool Toggle(Rect position, bool value, string text, GUIStyle style) => value;
        public static string TextField(Rect position, string text) => text;
        public static string TextField(Rect position, string text, int maxLength) => text;
        public static string TextField(Rect position, string text, GUIStyle style) => text;
        public static string TextArea(Rect position, string text) => text;
        public static string PasswordField(Rect position, string password, char maskChar) => password;
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) => value;
        public static float VerticalSlider(Rect position, float value, float topValue, float bottomValue) => value;
        public static int Toolbar(Rect position, int selected, string[] texts) => selected;
        public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount) => selected;
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) => scrollPosition;
        public static void EndScrollView() { }
        public static void BeginGroup(Rect position) { }
        public static void EndGroup() { }
        public static void BeginClip(Rect position) { }
        public static void EndClip() { }
        /// <summary>
        /// The window function is never called, so the code that builds the window's contents never
        /// runs, whereas Unity calls it to lay out the window.
        /// </summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) => clientRect;
        public static Rect Window(int id, Rect clientRect, WindowFunction func, GUIContent content) => clientRect;
        public static void DragWindow() { }
        public static void DragWindow(Rect position) { }
        public static void FocusControl(string name) { }
        public static void SetNextControlName(string name) { }
        /// <summary>
        /// Always empty, because SetNextControlName and FocusControl store nothing; Unity returns
        /// the name given to the focused control.
        /// </summary>
        public static string GetNameOfFocusedControl() => string.Empty;
        public delegate void WindowFunction(int id);
    }

    public sealed class GUILayoutOption
    {
        internal enum Type { FixedWidth, FixedHeight, MinWidth, MaxWidth, MinHeight, MaxHeight, StretchWidth, StretchHeight }
        internal readonly Type type;
        internal readonly object value;
        internal GUILayoutOption(Type type, object value) { this.type = type; this.value = value; }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) => new GUILayoutOption(GUILayoutOption.Type.FixedWidth, width);
        public static GUILayoutOption Height(float height) => new GUILayoutOption(GUILayoutOption.Type.FixedHeight, height);
        public static GUILayoutOption MinWidth(float minWidth) => new GUILayoutOption(GUILayoutOption.Type.MinWidth, minWidth);
        public static GUILayoutOption MaxWidth(float maxWidth) => new GUILayoutOption(GUILayoutOption.Type.MaxWidth, maxWidth);
        public static GUILayoutOption MinHeight(float minHeight) => new GUILayoutOption(GUILayoutOption.Type.MinHeight, minHeight);
        public static GUILayoutOption MaxHeight(float maxHeight) => new GUILayoutOption(GUILayoutOption.Type.MaxHeight, maxHeight);
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption(GUILayoutOption.Type.StretchWidth, expand);
        public static GUILayoutOption ExpandHeight(bool expand) => new GUILayoutOption(GUILayoutOption.Type.StretchHeight, expand);

        public static void Label(string text, params GUILayoutOption[] options) { }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
        public static void Label(GUIContent content, params GUILayoutOption[] options) { }
        public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { }
        public static void Label(Texture image, params GUILayoutOption[] options) { }
        public static void Box(string text, params GUILayoutOption[] options) { }
        public static void Box(GUIContent content, params GUILayoutOption[] options) { }
        public static bool Button(string text, params GUILayoutOption[] options) => false;
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => false;
        public static bool Button(GUIContent content, params GUILayoutOption[] options) => false;
        public static bool Button(Texture image, params GUILayoutOption[] options) => false;
        public static bool RepeatButton(string text, params GUILayoutOption[] options) => false;
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => value;
        public static bool Toggle(bool value, GUIContent content, params GUILayoutOption[] options) => value;
        public static string TextField(string text, params GUILayoutOption[] options) => text;
        public static string TextField(string text, int maxLength, params GUILayoutOption[] options) => text;
        public static string TextArea(string text, params GUILayoutOption[] options) => text;
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) => value;
        public static float VerticalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) => value;
        public static int Toolbar(int selected, string[] texts, params GUILayoutOption[] options) => selected;
        public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options) => selected;
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void BeginArea(Rect screenRect) { }
        public static void BeginArea(Rect screenRect, string text) { }
        public static void BeginArea(Rect screenRect, GUIStyle style) { }
        public static void EndArea() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle style, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options) => screenRect;
    }
}
