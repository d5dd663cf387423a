// The engine stand-in (UnityEngine): not the engine; only what src calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Immediate-mode GUI: each call reacts to Event.current as Unity's IMGUI does, and in the Repaint
    /// pass records what it draws (EngineHost.Screen).</summary>
    public static class GUI
    {
        private static GUISkin currentSkin;
        private static string nextControlName;
        internal static Dictionary<string, int> namedControls = new Dictionary<string, int>();
        internal static Dictionary<string, int> lastNamedControls = new Dictionary<string, int>();

        static GUI()
        {
            enabled = true;
            color = Color.white;
            matrix = Matrix4x4.identity;
        }

        public static bool enabled { get; set; }

        public static bool changed { get; set; }

        /// <summary>The tint of what is drawn next (the recorded screen does not show it).</summary>
        public static Color color { get; set; }

        /// <summary>The transform of what is drawn next (recorded rects and hit tests leave it out).</summary>
        public static Matrix4x4 matrix { get; set; }

        public static GUISkin skin
        {
            get { return currentSkin ?? (currentSkin = EngineHost.DefaultSkin); }
            set { currentSkin = value; }
        }

        /// <summary>What each script's OnGUI starts with, as in Unity.</summary>
        internal static void ResetState()
        {
            enabled = true;
            color = Color.white;
            matrix = Matrix4x4.identity;
            currentSkin = null;
            nextControlName = null;
        }

        internal static void BeginPass()
        {
            lastNamedControls = namedControls;
            namedControls = new Dictionary<string, int>();
            GUIUtility.controlCounter = 0;
        }

        private static bool Repainting
        {
            get { return Event.current != null && Event.current.type == EventType.Repaint; }
        }

        private static string BackgroundName(GUIStyle style)
        {
            return style != null && style.normal.background != null ? style.normal.background.name : null;
        }

        private static void Record(string kind, Rect rect, string text, string texture)
        {
            if (Repainting)
                EngineHost.RecordDraw(kind, rect, text, texture, enabled);
        }

        /// <summary>A new control id; a name set by SetNextControlName goes to it.</summary>
        private static int ControlId(FocusType focus)
        {
            int id = GUIUtility.GetControlID(focus);
            if (nextControlName != null)
            {
                namedControls[nextControlName] = id;
                nextControlName = null;
            }
            return id;
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            Label(position, new GUIContent(text), style);
        }

        public static void Label(Rect position, GUIContent content, GUIStyle style)
        {
            Record("Label", position, content.text, BackgroundName(style));
        }

        public static void Box(Rect position, string text, GUIStyle style)
        {
            Box(position, new GUIContent(text), style);
        }

        public static void Box(Rect position, GUIContent content, GUIStyle style)
        {
            Record("Box", position, content.text, BackgroundName(style));
        }

        public static void DrawTexture(Rect position, Texture image)
        {
            DrawTexture(position, image, ScaleMode.StretchToFill, true);
        }

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode)
        {
            DrawTexture(position, image, scaleMode, true);
        }

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend)
        {
            // The scale mode and alpha blending are ignored in this stub: the whole rect is
            // recorded with the texture's name, unlike Unity, which fits the image into the rect
            // according to scaleMode.
            if (image != null)
                Record("Texture", position, null, image.name);
        }

        /// <summary>The part texCoords (fractions of the image) of the image, drawn over position.</summary>
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords)
        {
            // texCoords is ignored in this stub, and the whole image is recorded over position,
            // unlike Unity, which draws only that part of the image.
            if (image != null)
                Record("Texture", position, null, image.name);
        }

        public static bool Button(Rect position, string text)
        {
            return Button(position, new GUIContent(text), skin.button);
        }

        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            return DoButton("Button", position, content, style, false);
        }

        public static bool RepeatButton(Rect position, GUIContent content, GUIStyle style)
        {
            return DoButton("RepeatButton", position, content, style, true);
        }

        /// <summary>Pressed inside: this control holds the mouse; released: true if still inside. A repeat button
        /// is also true on each repaint while held inside.</summary>
        private static bool DoButton(string kind, Rect position, GUIContent content, GUIStyle style, bool repeat)
        {
            int id = ControlId(FocusType.Passive);
            Event e = Event.current;
            if (e == null)
                return false;
            switch (e.type)
            {
                case EventType.MouseDown:
                    if (enabled && position.Contains(e.mousePosition))
                    {
                        GUIUtility.hotControl = id;
                        e.Use();
                    }
                    return false;
                case EventType.MouseUp:
                    if (GUIUtility.hotControl == id)
                    {
                        GUIUtility.hotControl = 0;
                        e.Use();
                        return position.Contains(e.mousePosition);
                    }
                    return false;
                case EventType.MouseDrag:
                    if (GUIUtility.hotControl == id)
                        e.Use();
                    return false;
                case EventType.Repaint:
                    Record(kind, position, content.text, BackgroundName(style));
                    return repeat && GUIUtility.hotControl == id && position.Contains(e.mousePosition);
            }
            return false;
        }

        public static void SetNextControlName(string name)
        {
            nextControlName = name;
        }

        /// <summary>Gives the keyboard focus to the control of that name (drawn in this pass or the last).</summary>
        public static void FocusControl(string name)
        {
            int id;
            if (name != null && (namedControls.TryGetValue(name, out id) || lastNamedControls.TryGetValue(name, out id)))
                GUIUtility.keyboardControl = id;
            else
                GUIUtility.keyboardControl = 0;
        }

        public static string GetNameOfFocusedControl()
        {
            int focus = GUIUtility.keyboardControl;
            if (focus == 0)
                return string.Empty;
            foreach (KeyValuePair<string, int> pair in namedControls)
            {
                if (pair.Value == focus)
                    return pair.Key;
            }
            foreach (KeyValuePair<string, int> pair in lastNamedControls)
            {
                if (pair.Value == focus)
                    return pair.Key;
            }
            return string.Empty;
        }

        public static string TextField(Rect position, string text, GUIStyle style)
        {
            return DoTextField("TextField", position, text, style, '\0');
        }

        public static string PasswordField(Rect position, string password, char maskChar, GUIStyle style)
        {
            return DoTextField("PasswordField", position, password, style, maskChar);
        }

        /// <summary>A click inside gives it the keyboard focus; while focused, typed characters go in at the
        /// cursor, Backspace and Delete remove, arrows and Home/End move the cursor.</summary>
        private static string DoTextField(string kind, Rect position, string text, GUIStyle style, char mask)
        {
            int id = ControlId(FocusType.Keyboard);
            text = text ?? string.Empty;
            Event e = Event.current;
            if (e == null)
                return text;
            TextEditor editor = (TextEditor)GUIUtility.GetStateObject(typeof(TextEditor), id);
            editor.text = text;
            editor.pos = Mathf.Clamp(editor.pos, 0, text.Length);
            editor.selectPos = Mathf.Clamp(editor.selectPos, 0, text.Length);
            switch (e.type)
            {
                case EventType.MouseDown:
                    if (enabled && position.Contains(e.mousePosition))
                    {
                        // A click gives the focus with the cursor at the end of the text
                        // (OnFocus), and a click on a field that already has the focus leaves the
                        // cursor where it was; unlike Unity, the click never puts the cursor at
                        // the clicked character.
                        if (GUIUtility.keyboardControl != id)
                        {
                            GUIUtility.keyboardControl = id;
                            editor.OnFocus();
                        }
                        GUIUtility.hotControl = id;
                        e.Use();
                    }
                    break;
                case EventType.MouseUp:
                    if (GUIUtility.hotControl == id)
                    {
                        GUIUtility.hotControl = 0;
                        e.Use();
                    }
                    break;
                case EventType.KeyDown:
                    if (enabled && GUIUtility.keyboardControl == id && editor.HandleKey(e))
                    {
                        e.Use();
                        if (editor.text != text)
                        {
                            changed = true;
                            return editor.text;
                        }
                    }
                    break;
                case EventType.Repaint:
                    Record(kind, position, mask != '\0' ? new string(mask, text.Length) : text, BackgroundName(style));
                    break;
            }
            return text;
        }

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb)
        {
            // The thumb style is ignored in this stub, and the value spans the full width of
            // position, unlike Unity, which draws the thumb with its own style and leaves room for
            // its width.
            return DoSlider("HorizontalSlider", position, value, leftValue, rightValue, slider);
        }

        /// <summary>Pressed inside or dragged while held: the value under the mouse.</summary>
        private static float DoSlider(string kind, Rect position, float value, float start, float end, GUIStyle style)
        {
            int id = ControlId(FocusType.Passive);
            Event e = Event.current;
            if (e == null)
                return value;
            switch (e.type)
            {
                case EventType.MouseDown:
                case EventType.MouseDrag:
                    if (enabled && ((e.type == EventType.MouseDown && position.Contains(e.mousePosition)) ||
                        (e.type == EventType.MouseDrag && GUIUtility.hotControl == id)))
                    {
                        GUIUtility.hotControl = id;
                        e.Use();
                        float t = (e.mousePosition.x - position.x) / position.width;
                        float v = start + Mathf.Clamp01(t) * (end - start);
                        if (v != value)
                            changed = true;
                        return v;
                    }
                    break;
                case EventType.MouseUp:
                    if (GUIUtility.hotControl == id)
                    {
                        GUIUtility.hotControl = 0;
                        e.Use();
                    }
                    break;
                case EventType.Repaint:
                    Record(kind, position, value.ToString(System.Globalization.CultureInfo.InvariantCulture), BackgroundName(style));
                    break;
            }
            return value;
        }
    }

    public static class GUIUtility
    {
        internal static int controlCounter;
        private static readonly Dictionary<int, object> stateObjects = new Dictionary<int, object>();

        /// <summary>The control that holds the mouse (0: none).</summary>
        public static int hotControl { get; set; }

        /// <summary>The control with the keyboard focus (0: none).</summary>
        public static int keyboardControl { get; set; }

        /// <summary>Ids are handed out in drawing order, from 1 in each GUI pass, so a control keeps its id from
        /// one pass to the next as long as the same controls are drawn.</summary>
        public static int GetControlID(FocusType focus)
        {
            return ++controlCounter;
        }

        /// <summary>Rotates what is drawn next by angle degrees (clockwise on screen) around pivot (GUI points).</summary>
        public static void RotateAroundPivot(float angle, Vector2 pivot)
        {
            Quaternion rotation = Quaternion.AngleAxis(angle, Vector3.forward);
            Vector3 point = new Vector3(pivot.x, pivot.y, 0f);
            GUI.matrix = Matrix4x4.TRS(point - (rotation * point), rotation, Vector3.one) * GUI.matrix;
        }

        /// <summary>One object of the type per control id, kept across frames.</summary>
        public static object GetStateObject(Type t, int controlID)
        {
            object state;
            if (!stateObjects.TryGetValue(controlID, out state) || state == null || state.GetType() != t)
                stateObjects[controlID] = state = Activator.CreateInstance(t);
            return state;
        }

        internal static void Reset()
        {
            hotControl = 0;
            keyboardControl = 0;
            controlCounter = 0;
            stateObjects.Clear();
        }
    }

    /// <summary>The editing state of a text field: its text, the cursor and the selection start.</summary>
    public class TextEditor
    {
        public int pos;
        public int selectPos;
        private string content = string.Empty;

        public string text
        {
            get { return this.content; }
            set { this.content = value ?? string.Empty; }
        }

        public void SelectNone()
        {
            this.selectPos = this.pos;
        }

        public void OnFocus()
        {
            this.pos = this.selectPos = this.content.Length;
        }

        public void OnLostFocus()
        {
            this.SelectNone();
        }

        /// <summary>One key press; false if it means nothing to a single-line field.</summary>
        internal bool HandleKey(Event e)
        {
            int from = Math.Min(this.pos, this.selectPos), to = Math.Max(this.pos, this.selectPos);
            // Only these keys and plain characters are handled here. Shift does not extend the
            // selection, and there is no copy, paste or select-all, unlike Unity's text editing,
            // which supports them.
            switch (e.keyCode)
            {
                case KeyCode.Backspace:
                    if (to > from)
                        this.Replace(from, to, string.Empty);
                    else if (this.pos > 0)
                        this.Replace(this.pos - 1, this.pos, string.Empty);
                    return true;
                case KeyCode.Delete:
                    if (to > from)
                        this.Replace(from, to, string.Empty);
                    else if (this.pos < this.content.Length)
                        this.Replace(this.pos, this.pos + 1, string.Empty);
                    return true;
                case KeyCode.LeftArrow:
                    this.pos = this.selectPos = Math.Max(0, this.pos - 1);
                    return true;
                case KeyCode.RightArrow:
                    this.pos = this.selectPos = Math.Min(this.content.Length, this.pos + 1);
                    return true;
                case KeyCode.Home:
                    this.pos = this.selectPos = 0;
                    return true;
                case KeyCode.End:
                    this.pos = this.selectPos = this.content.Length;
                    return true;
            }
            if (e.character == '\0' || e.character == '\n' || e.character == '\r' || e.character == '\t' || char.IsControl(e.character))
                return false;
            this.Replace(from, to, e.character.ToString());
            return true;
        }

        private void Replace(int from, int to, string with)
        {
            this.content = this.content.Substring(0, from) + with + this.content.Substring(to);
            this.pos = this.selectPos = from + with.Length;
        }
    }
}
