// The engine stand-in (UnityEngine): not the engine; only what src calls.
using System;
using System.Collections.Generic;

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
            this.onHover = new GUIStyleState();
            this.onActive = new GUIStyleState();
            this.onFocused = new GUIStyleState();
            this.border = new RectOffset();
            this.padding = new RectOffset();
            this.margin = new RectOffset();
            this.overflow = new RectOffset();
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
            this.onHover = new GUIStyleState(other.onHover);
            this.onActive = new GUIStyleState(other.onActive);
            this.onFocused = new GUIStyleState(other.onFocused);
            this.border = new RectOffset(other.border);
            this.padding = new RectOffset(other.padding);
            this.margin = new RectOffset(other.margin);
            this.overflow = new RectOffset(other.overflow);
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
        public GUIStyleState onHover { get; set; }
        public GUIStyleState onActive { get; set; }
        public GUIStyleState onFocused { get; set; }
        public RectOffset border { get; set; }
        public RectOffset padding { get; set; }
        public RectOffset margin { get; set; }
        public RectOffset overflow { get; set; }
        public TextAnchor alignment { get; set; }
        public Font font { get; set; }
        public int fontSize { get; set; }
        public bool wordWrap { get; set; }
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }

        public static GUIStyle none
        {
            get { return new GUIStyle(); }
        }

        /// <summary>The size the content would take: an image's size, or the text at about 0.55 × font size a character.</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            float w = 0f, h = 0f;
            if (content != null && content.image != null)
            {
                w = content.image.width;
                h = content.image.height;
            }
            if (content != null && !string.IsNullOrEmpty(content.text))
            {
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
            this.tooltip = string.Empty;
        }

        public GUIContent(string text) : this()
        {
            this.text = text;
        }

        public GUIContent(string text, string tooltip) : this(text)
        {
            this.tooltip = tooltip;
        }

        public GUIContent(Texture image) : this()
        {
            this.image = image;
        }

        public GUIContent(string text, Texture image) : this(text)
        {
            this.image = image;
        }

        public string text { get; set; }
        public Texture image { get; set; }
        public string tooltip { get; set; }

        public static GUIContent none
        {
            get { return new GUIContent(); }
        }
    }

    /// <summary>The styles of the built-in controls and named custom ones.</summary>
    public sealed class GUISkin : Object
    {
        public GUISkin()
        {
            this.box = Named("box");
            this.button = Named("button");
            this.label = Named("label");
            this.textField = Named("textfield");
            this.textArea = Named("textarea");
            this.toggle = Named("toggle");
            this.window = Named("window");
            this.horizontalSlider = Named("horizontalslider");
            this.horizontalSliderThumb = Named("horizontalsliderthumb");
            this.verticalSlider = Named("verticalslider");
            this.verticalSliderThumb = Named("verticalsliderthumb");
            this.customStyles = new GUIStyle[0];
            this.settings = new GUISettings();
        }

        private static GUIStyle Named(string name)
        {
            GUIStyle style = new GUIStyle();
            style.name = name;
            return style;
        }

        public Font font { get; set; }
        public GUIStyle box { get; set; }
        public GUIStyle button { get; set; }
        public GUIStyle label { get; set; }
        public GUIStyle textField { get; set; }
        public GUIStyle textArea { get; set; }
        public GUIStyle toggle { get; set; }
        public GUIStyle window { get; set; }
        public GUIStyle horizontalSlider { get; set; }
        public GUIStyle horizontalSliderThumb { get; set; }
        public GUIStyle verticalSlider { get; set; }
        public GUIStyle verticalSliderThumb { get; set; }
        public GUIStyle[] customStyles { get; set; }
        public GUISettings settings { get; private set; }

        /// <summary>The style of that name (built-in or custom, case ignored), or null.</summary>
        public GUIStyle FindStyle(string styleName)
        {
            List<GUIStyle> all = new List<GUIStyle> { this.box, this.button, this.label, this.textField, this.textArea, this.toggle,
                this.window, this.horizontalSlider, this.horizontalSliderThumb, this.verticalSlider, this.verticalSliderThumb };
            all.AddRange(this.customStyles);
            foreach (GUIStyle style in all)
            {
                if (style != null && string.Equals(style.name, styleName, StringComparison.OrdinalIgnoreCase))
                    return style;
            }
            return null;
        }

        public GUIStyle GetStyle(string styleName)
        {
            GUIStyle style = this.FindStyle(styleName);
            if (style == null)
                Debug.LogError("Unable to find style '" + styleName + "' in skin '" + this.name + "'");
            return style ?? new GUIStyle();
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
