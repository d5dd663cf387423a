namespace Magic.Gui.Unity.Reader
{
  using System;
  using System.Globalization;
  using System.Text.RegularExpressions;
  using System.Xml;
  using global::Magic.Gui.Unity.Controls;
  using UnityEngine;
  using Utilities;
  using Canvas = global::Magic.Gui.Unity.Controls.Canvas;
  using Image = global::Magic.Gui.Unity.Controls.Image;
  using Text = global::Magic.Gui.Unity.Controls.Text;

  /// <summary>
  /// Reads the MXML layouts of the Gui bundle into control trees, and the attributes of their elements.
  /// </summary>
  public static class GuiReader
  {
    /// <summary>
    /// One factory per control type; each returns null for elements it does not build.
    /// </summary>
    private static readonly Func<State, XmlNode, Control>[] Factories =
    {
      Button.CreateFromXml, RadioButton.CreateFromXml, TextInput.CreateFromXml, Slider.Create,
      Canvas.CreateFromXml, Image.CreateFromXml, Label.CreateFromXml, Text.CreateFromXml,
    };

    /// <summary>
    /// Reads the layout "Gui/&lt;layoutName&gt;.mxml" for the state: one control per element, attributes
    /// read, children added in document order.
    /// </summary>
    /// <returns>The layout root, or null if the layout is missing or not valid XML.</returns>
    public static GuiLayout ReadRoot(State owner, string layoutName)
    {
      TextAsset asset = AssetBundleManager.LoadAsset(owner, "Gui/" + layoutName + ".mxml", true) as TextAsset;
      if (asset == null)
      {
        AppGlobals.LogErrorCategory(LogCat.GUI, "GuiReader: layout " + layoutName + " not found", null);
        return null;
      }

      XmlDocument document = new XmlDocument();
      try
      {
        document.LoadXml(asset.text);
      }
      catch (XmlException e)
      {
        AppGlobals.LogErrorCategory(LogCat.GUI, "GuiReader: layout " + layoutName + " is not valid: " + e.Message, null);
        return null;
      }

      GuiLayout root = new GuiLayout(owner, document.DocumentElement, layoutName);
      root.ReadAttributes();
      ReadChildren(owner, root, document.DocumentElement);
      return root;
    }

    public static void AssignIfHasAttribute(XmlNode node, string name, out string value, string defaultValue)
    {
      XmlAttribute attribute = node != null && node.Attributes != null ? node.Attributes[name] : null;
      value = attribute != null ? attribute.Value : defaultValue;
    }

    public static void AssignIfHasAttribute(XmlNode node, string name, out bool value, bool defaultValue)
    {
      string text;
      AssignIfHasAttribute(node, name, out text, null);
      value = text != null ? string.Equals(text.Trim(), "true", StringComparison.OrdinalIgnoreCase) : defaultValue;
    }

    public static void AssignIfHasAttribute(XmlNode node, string name, out int value, int defaultValue)
    {
      float? number;
      AssignIfHasAttribute(node, name, out number);
      value = number.HasValue ? (int)number.Value : defaultValue;
    }

    public static void AssignIfHasAttribute(XmlNode node, string name, out float value, float defaultValue)
    {
      float? number;
      AssignIfHasAttribute(node, name, out number);
      value = number ?? defaultValue;
    }

    /// <summary>
    /// Reads a number attribute; null if it is absent or not a number.
    /// </summary>
    public static void AssignIfHasAttribute(XmlNode node, string name, out float? value)
    {
      string text;
      float number;
      AssignIfHasAttribute(node, name, out text, null);
      value = text != null && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ?
        number : (float?)null;
    }

    /// <summary>
    /// The key of a text written as @Resource(key='Some.Key') (bundle= may come first; ' or "), else null.
    /// </summary>
    public static string GetResourceKey(string text)
    {
      Match match = Regex.Match(text ?? string.Empty, @"^@Resource\(.*\bkey\s*=\s*['""]([^'""]*)['""].*\)$");
      return match.Success ? match.Groups[1].Value : null;
    }

    private static void ReadChildren(State owner, Control parent, XmlNode node)
    {
      foreach (XmlNode element in node.ChildNodes)
      {
        if (element.NodeType != XmlNodeType.Element)
        {
          continue;
        }

        Control control = null;
        for (int i = 0; control == null && i < Factories.Length; i++)
        {
          control = Factories[i](owner, element);
        }

        if (control == null)
        {
          AppGlobals.LogErrorCategory(LogCat.GUI, "GuiReader: no control for element " + element.Name, null);
          continue;
        }

        control.ReadAttributes();
        parent.Add(control);
        ReadChildren(owner, control, element);
      }
    }
  }
}
