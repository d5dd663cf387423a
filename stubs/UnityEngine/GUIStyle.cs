// The engine stand-in (UnityEngine): not the engine; only what src calls.
using System;

namespace UnityEngine
{
    /// <summary>How a GUI control looks; the stand-in only keeps the settings and measures text roughly.</summary>
    public sealed class GUIStyle
    {
        public GUIStyle()
        {
            this.name = string.Empty;
            this.normal = new GUIStyleState();
            this.hover = new GUIStyleState();
            this.active = new GUIStyleState();
            this.focused = new GUIStyleState();
            this.onNormal = new GUIStyleState();
            this.border = new RectOffset();
            this.padding = new RectOffset();
        }

        /// <summary>A copy; its states and offsets are copies too.</summary>
        public GUIStyle(GUIStyle other) : this()
        {
            if (other == null)
                return;
            this.name = other.name;
            this.normal = new GUIStyleState(other.normal);
            this.hover = new GUIStyleState(other.hover);
            this.active = new GUIStyleState(other.active);
            this.focused = new GUIStyleState(other.focused);
            this.onNormal = new GUIStyleState(other.onNormal);
            this.border = new RectOffset(other.border);
            this.padding = new RectOffset(other.padding);
            this.alignment = other.alignment;
            this.font = other.font;
            this.fontSize = other.fontSize;
            this.wordWrap = other.wordWrap;
            this.fixedWidth = other.fixedWidth;
            this.fixedHeight = other.fixedHeight;
        }

        public string name { get; set; }
        public GUIStyleState normal { get; set; }
        public GUIStyleState hover { get; set; }
        public GUIStyleState active { get; set; }
        public GUIStyleState focused { get; set; }
        public GUIStyleState onNormal { get; set; }
        public RectOffset border { get; set; }
        public RectOffset padding { get; set; }
        public TextAnchor alignment { get; set; }
        public Font font { get; set; }
        public int fontSize { get; set; }
        public bool wordWrap { get; set; }
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }

        /// <summary>The size the text would take, at about 0.55 × font size a character.</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            float w = 0f, h = 0f;
            if (content != null && !string.IsNullOrEmpty(content.text))
            {
                // The font property plays no part in this stub's measurement, unlike Unity, which
                // measures the text with the font's own glyph widths.
                int size = this.fontSize > 0 ? this.fontSize : 13;
                string[] lines = content.text.Split('\n');
                int longest = 0;
                foreach (string line in lines)
                    longest = Math.Max(longest, line.Length);
                w += longest * size * 0.55f;
                h = Math.Max(h, lines.Length * size * 1.25f);
            }
            w += this.padding.horizontal;
            h += this.padding.vertical;
            return new Vector2(this.fixedWidth > 0f ? this.fixedWidth : w, this.fixedHeight > 0f ? this.fixedHeight : h);
        }
    }

    public sealed class GUIStyleState
    {
        public GUIStyleState()
        {
            this.textColor = Color.black;
        }

        internal GUIStyleState(GUIStyleState other)
        {
            this.background = other.background;
            this.textColor = other.textColor;
        }

        public Texture2D background { get; set; }
        public Color textColor { get; set; }
    }

    public sealed class RectOffset
    {
        public RectOffset()
        {
        }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        internal RectOffset(RectOffset other) : this(other.left, other.right, other.top, other.bottom)
        {
        }

        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }

        public int horizontal
        {
            get { return this.left + this.right; }
        }

        public int vertical
        {
            get { return this.top + this.bottom; }
        }
    }

    public class GUIContent
    {
        public GUIContent()
        {
            this.text = string.Empty;
        }

        public GUIContent(string text) : this()
        {
            this.text = text;
        }

        /// <summary>
        /// The tooltip is dropped in this stub, unlike Unity, where GUIContent keeps it in its
        /// tooltip property.
        /// </summary>
        public GUIContent(string text, string tooltip) : this(text)
        {
        }

        public string text { get; set; }
    }

    /// <summary>The styles of the built-in controls.</summary>
    public sealed class GUISkin : Object
    {
        public GUISkin()
        {
            this.button = Named("button");
            this.label = Named("label");
            this.textField = Named("textfield");
            this.horizontalSlider = Named("horizontalslider");
            this.horizontalSliderThumb = Named("horizontalsliderthumb");
            this.settings = new GUISettings();
        }

        private static GUIStyle Named(string name)
        {
            GUIStyle style = new GUIStyle();
            style.name = name;
            return style;
        }

        public GUIStyle button { get; set; }
        public GUIStyle label { get; set; }
        public GUIStyle textField { get; set; }
        public GUIStyle horizontalSlider { get; set; }
        public GUIStyle horizontalSliderThumb { get; set; }
        public GUISettings settings { get; private set; }

        /// <summary>The built-in style of that name (case ignored), or null.</summary>
        public GUIStyle FindStyle(string styleName)
        {
            // Only these five styles can be found in this stub, unlike Unity's skin, which also
            // holds others such as box, toggle and window, and its custom styles.
            foreach (GUIStyle style in new[] { this.button, this.label, this.textField, this.horizontalSlider, this.horizontalSliderThumb })
            {
                if (style != null && string.Equals(style.name, styleName, StringComparison.OrdinalIgnoreCase))
                    return style;
            }
            return null;
        }
    }

    public sealed class GUISettings
    {
        public GUISettings()
        {
            this.cursorColor = Color.white;
            this.selectionColor = new Color(0.5f, 0.5f, 1f, 1f);
        }

        public Color cursorColor { get; set; }
        public Color selectionColor { get; set; }
    }

    public sealed class Font : Object
    {
    }

    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8,
    }

    public enum FocusType
    {
        Native = 0,
        Keyboard = 1,
        Passive = 2,
    }

    public enum ScaleMode
    {
        StretchToFill = 0,
        ScaleAndCrop = 1,
        ScaleToFit = 2,
    }
}
