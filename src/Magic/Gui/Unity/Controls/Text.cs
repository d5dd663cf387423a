namespace Magic.Gui.Unity.Controls
{
  using System.Xml;
  using UnityEngine;

  /// <summary>
  /// A multi-line, word-wrapped text (mx:Text); without a height in the layout it is as high as its text.
  /// </summary>
  public class Text : TextControl
  {
    protected Text(State state, XmlNode node)
      : base(state, node, "label")
    {
      this.Style.wordWrap = true;
    }

    public Text(Text other)
      : base(other)
    {
    }

    public static Control CreateFromXml(State state, XmlNode node)
    {
      return node == null || node.Name != "mx:Text" ? null : new Text(state, node);
    }

    public override void Render()
    {
      base.Render();
      GUI.Label(this.Bounds, this.Text, this.Adapt(this.Style));
    }
  }
}
