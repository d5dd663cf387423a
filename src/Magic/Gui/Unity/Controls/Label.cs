/*
 * Builds a single-line text control from an mx:Label element, styled from a copy of the skin's
 * "label" style, and draws its text over its bounds.
 */
namespace Magic.Gui.Unity.Controls
{
  using System.Xml;
  using UnityEngine;

  /// <summary>
  /// A single-line text (mx:Label).
  /// </summary>
  public class Label : TextControl
  {
    protected Label(State state, XmlNode node)
      : base(state, node, "label")
    {
    }

    public Label(Label other)
      : base(other)
    {
    }

    public static Control CreateFromXml(State state, XmlNode node)
    {
      // A null result for any other element lets GuiReader try its next factory.
      return node == null || node.Name != "mx:Label" ? null : new Label(state, node);
    }

    public override void Render()
    {
      base.Render();
      GUI.Label(this.Bounds, this.Text, this.Adapt(this.Style));
    }
  }
}
