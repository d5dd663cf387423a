namespace Magic.Gui.Unity.Controls
{
  using System.Xml;
  using global::Magic.Gui.Unity.Reader;

  /// <summary>
  /// A container (mx:Canvas): its children are placed relative to it and hidden with it.
  /// </summary>
  public class Canvas : Control
  {
    protected Canvas(State state, XmlNode node)
      : base(state, node)
    {
    }

    public Canvas(Canvas other)
      : base(other)
    {
      this.CanvasX = other.CanvasX;
      this.CanvasY = other.CanvasY;
      this.CanvasWidth = other.CanvasWidth;
    }

    /// <summary>
    /// Position and width as the layout gives them, in design units (null where it gives none).
    /// </summary>
    public float? CanvasX { get; private set; }

    public float? CanvasY { get; private set; }

    public float? CanvasWidth { get; private set; }

    public override void ReadAttributes()
    {
      base.ReadAttributes();
      float? x, y, width;
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "x", out x);
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "y", out y);
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "width", out width);
      this.CanvasX = x;
      this.CanvasY = y;
      this.CanvasWidth = width;
    }

    public static Control CreateFromXml(State state, XmlNode node)
    {
      return node == null || node.Name != "mx:Canvas" ? null : new Canvas(state, node);
    }
  }
}
