namespace Magic.Gui.Unity.Controls
{
  using System.Xml;
  using global::Magic.Gui.Unity.Reader;
  using UnityEngine;

  /// <summary>
  /// A picture (mx:Image) from the texture named by its source attribute (a path under Gui/), stretched
  /// over its bounds.
  /// </summary>
  public class Image : Control
  {
    private Texture2D texture;

    protected Image(State state, XmlNode node)
      : base(state, node)
    {
    }

    public Image(Image other)
      : base(other)
    {
      this.texture = other.texture;
      this.UnscaledBounds = other.UnscaledBounds;
    }

    /// <summary>
    /// The part of the picture that is shown, as fractions of its width and height (all of it by
    /// default); it keeps its scale, so it covers the same part of the bounds.
    /// </summary>
    public Rect UnscaledBounds = new Rect(0f, 0f, 1f, 1f);

    public static Control CreateFromXml(State state, XmlNode node)
    {
      return node == null || node.Name != "mx:Image" ? null : new Image(state, node);
    }

    public override void ReadAttributes()
    {
      base.ReadAttributes();
      string source;
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "source", out source, string.Empty);
      this.texture = GuiHelper.GetTextureImage(this.AdaptedState, source, true);
    }

    public void SetImage(Texture2D image)
    {
      this.texture = image;
    }

    public override Vector2 GetPreferredSize()
    {
      return this.texture != null ? new Vector2(this.texture.width, this.texture.height) : base.GetPreferredSize();
    }

    public override void Render()
    {
      base.Render();
      if (this.texture != null)
      {
        Rect shown = this.UnscaledBounds;
        GUI.DrawTextureWithTexCoords(new Rect(this.Bounds.x + (this.Bounds.width * shown.x), this.Bounds.y + (this.Bounds.height * shown.y),
          this.Bounds.width * shown.width, this.Bounds.height * shown.height), this.texture, shown);
      }
    }
  }
}
