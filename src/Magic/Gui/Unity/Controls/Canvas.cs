namespace Magic.Gui.Unity.Controls
{
  using System.Xml;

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
    }

    public static Control CreateFromXml(State state, XmlNode node)
    {
      return node == null || node.Name != "mx:Canvas" ? null : new Canvas(state, node);
    }
  }
}
