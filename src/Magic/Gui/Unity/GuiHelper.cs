namespace Magic.Gui.Unity
{
  using System.Collections.Generic;
  using System.Globalization;
  using System.Text.RegularExpressions;
  using UnityEngine;
  using Utilities;

  /// <summary>
  /// Textures under Gui/, colours and skin styles for the GUI controls.
  /// </summary>
  public static class GuiHelper
  {
    public static Texture2D GetTextureImage(State owner, string file, bool mandatory)
    {
      return GetTextureImage(owner, file, null, mandatory);
    }

    /// <summary>
    /// Loads the texture "Gui/&lt;file&gt;". The file may be written as Flex embeds it,
    /// @Embed(source='Textures/a.png', scaleGridLeft='4', ...): the other values of that header go into
    /// borderInfo.
    /// </summary>
    /// <param name="mandatory">True if a missing texture is an error to log.</param>
    /// <returns>The texture, or null if file is empty or the texture is missing.</returns>
    public static Texture2D GetTextureImage(State owner, string file, Dictionary<string, string> borderInfo, bool mandatory)
    {
      if (string.IsNullOrEmpty(file))
      {
        return null;
      }

      Match embed = Regex.Match(file, @"^@Embed\((.*)\)$");
      if (embed.Success)
      {
        file = string.Empty;
        foreach (Match pair in Regex.Matches(embed.Groups[1].Value, @"(\w+)\s*=\s*['""]([^'""]*)['""]"))
        {
          if (pair.Groups[1].Value == "source")
          {
            file = pair.Groups[2].Value;
          }
          else if (borderInfo != null)
          {
            borderInfo[pair.Groups[1].Value] = pair.Groups[2].Value;
          }
        }
      }

      return AssetBundleManager.LoadAsset(owner, "Gui/" + file, !mandatory) as Texture2D;
    }

    /// <summary>
    /// Sets the 9-slice border of a style from the scale grid of the texture (scaleGridLeft/Top are the
    /// left and top borders, scaleGridRight/Bottom the lines where the right and bottom borders start).
    /// </summary>
    public static void GetBorder(Dictionary<string, string> borderInfo, Texture2D texture, RectOffset border)
    {
      int value;
      if (texture == null || borderInfo == null)
      {
        return;
      }

      if (TryGet(borderInfo, "scaleGridLeft", out value))
      {
        border.left = value;
      }

      if (TryGet(borderInfo, "scaleGridTop", out value))
      {
        border.top = value;
      }

      if (TryGet(borderInfo, "scaleGridRight", out value))
      {
        border.right = texture.width - value;
      }

      if (TryGet(borderInfo, "scaleGridBottom", out value))
      {
        border.bottom = texture.height - value;
      }
    }

    /// <summary>
    /// A colour from hex RRGGBB or RRGGBBAA, written with #, 0x or nothing before it; white if unreadable.
    /// </summary>
    public static Color ConvertHexTo(string hex)
    {
      string digits = Regex.Replace(hex ?? string.Empty, "^(#|0x)", string.Empty);
      uint value;
      if ((digits.Length != 6 && digits.Length != 8) ||
        !uint.TryParse(digits, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
      {
        AppGlobals.LogErrorCategory(LogCat.GUI, "GuiHelper: not a colour: " + hex, null);
        return Color.white;
      }

      if (digits.Length == 6)
      {
        value = (value << 8) | 0xFF;
      }

      return new Color(((value >> 24) & 0xFF) / 255f, ((value >> 16) & 0xFF) / 255f, ((value >> 8) & 0xFF) / 255f, (value & 0xFF) / 255f);
    }

    /// <summary>
    /// A copy of the GUI skin's style of that name (button, label, textfield, horizontalslider...), or null.
    /// </summary>
    public static GUIStyle GetBuiltinStyle(string name)
    {
      GUIStyle style = GUI.skin.FindStyle(name);
      return style != null ? new GUIStyle(style) : null;
    }

    private static bool TryGet(Dictionary<string, string> values, string key, out int value)
    {
      string text;
      value = 0;
      return values.TryGetValue(key, out text) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
    }
  }
}
