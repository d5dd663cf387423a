namespace Magic.Gui.Unity.Controls
{
  using System.Xml;
  using global::Magic.Gui.Unity.Reader;
  using UnityEngine;
  using Utilities;

  /// <summary>
  /// A control that shows a text with a style copied from the GUI skin. A layout text written as
  /// @Resource(key='Some.Key') is the translation of that key and is translated again on a refresh;
  /// any other layout text is shown as written.
  /// </summary>
  public class TextControl : Control
  {
    /// <summary>
    /// The control's style, a copy of the skin style named at construction.
    /// </summary>
    public GUIStyle Style;

    public float PaddingLeft;

    public float PaddingRight;

    public float PaddingTop;

    public float PaddingBottom;

    /// <summary>
    /// Text colour of the enabled control, as the layout gave it.
    /// </summary>
    public Color EnabledTextColor;

    private readonly string baseStyleName;

    private string textKey;

    private int fontSize;

    protected TextControl(State state, XmlNode node, string baseStyleName)
      : base(state, node)
    {
      this.baseStyleName = baseStyleName;
      this.Style = GuiHelper.GetBuiltinStyle(baseStyleName) ?? new GUIStyle();
      this.EnabledTextColor = this.Style.normal.textColor;
    }

    public TextControl(TextControl other)
      : base(other)
    {
      this.baseStyleName = other.baseStyleName;
      this.Style = new GUIStyle(other.Style);
      this.PaddingLeft = other.PaddingLeft;
      this.PaddingRight = other.PaddingRight;
      this.PaddingTop = other.PaddingTop;
      this.PaddingBottom = other.PaddingBottom;
      this.EnabledTextColor = other.EnabledTextColor;
      this.textKey = other.textKey;
      this.fontSize = other.fontSize;
      this.Text = other.Text;
    }

    public string Text { get; set; }

    public void TextColor(Color color)
    {
      this.Style.normal.textColor = color;
    }

    public Color GetTextColor()
    {
      return this.Style.normal.textColor;
    }

    /// <summary>
    /// Reads the text (attribute text, or label as Flex buttons write it), its colour and font size.
    /// </summary>
    public override void ReadAttributes()
    {
      base.ReadAttributes();
      if (this.XmlNodeReferenced == null)
      {
        return;
      }

      string text, label, color;
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "label", out label, string.Empty);
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "text", out text, label);
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "color", out color, string.Empty);
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "fontSize", out this.fontSize, this.Style.fontSize);
      this.textKey = GuiReader.GetResourceKey(text);
      this.Text = this.textKey == null ? text : Localizer.Translate(this.textKey);
      if (!string.IsNullOrEmpty(color))
      {
        this.TextColor(GuiHelper.ConvertHexTo(color));
        this.EnabledTextColor = this.GetTextColor();
      }

      this.Style.fontSize = this.fontSize;
    }

    /// <summary>
    /// Sets the layout font size again and translates a resource text again (after a language change).
    /// </summary>
    public virtual void ReloadStyle()
    {
      this.Style.fontSize = this.fontSize;
      if (this.textKey != null)
      {
        this.Text = Localizer.Translate(this.textKey);
      }
    }

    /// <summary>
    /// The size the text takes with the control's style.
    /// </summary>
    public override Vector2 GetPreferredSize()
    {
      return this.Style.CalcSize(new GUIContent(this.Text));
    }

    /// <summary>
    /// Name of the skin style whose font the control uses.
    /// </summary>
    protected virtual string GetStyleName()
    {
      return this.baseStyleName;
    }

    /// <summary>
    /// Takes the font of the skin style named by GetStyleName.
    /// </summary>
    protected override void ApplyStyleFont(int width, int height, bool rescale)
    {
      base.ApplyStyleFont(width, height, rescale);
      GUIStyle fontStyle = GuiHelper.GetBuiltinStyle(this.GetStyleName());
      if (fontStyle != null && fontStyle.font != null)
      {
        this.Style.font = fontStyle.font;
      }
    }
  }
}
