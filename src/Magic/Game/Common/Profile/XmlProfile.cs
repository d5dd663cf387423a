namespace Magic.Game.Common.Profile
{
  using Magic.Game.Common.Profile;
  using ProtoBuf;
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Xml.Serialization;
  using System.Xml;
  using UnityEngine;

  /// <summary>
  /// Profile of the current player, serialized and deserialized via Protobuf.
  /// Stores all progression data and player settings.
  /// </summary>
  [ProtoContract]
  [XmlType("Profile")]
  public class XmlProfile
  {
    /// <summary>
    /// Progress dictionaries, used for all progression stuff.
    /// </summary>
    [ProtoMember(5)]
    public XmlProgress Progress = new XmlProgress();

    /// <summary>
    /// Player name and avatar data.
    /// </summary>
    [ProtoMember(2)]
    public XmlPlayer Player;

    /// <summary>
    /// Control settings of the player.
    /// </summary>
    [ProtoMember(1)]
    public XmlDictionary<string> Controls = new XmlDictionary<string>();

    /// <summary>
    /// Various settings of the player.
    /// </summary>
    private XmlDictionary<string> _settings = new XmlDictionary<string>();

    /// <summary>
    /// Cached achievement progress dictionary.
    /// </summary>
    [XmlIgnore]
    private XmlDictServerSync _achProgress;

    /// <summary>
    /// Initializes a new instance of the <see cref="XmlProfile" /> class.
    /// </summary>
    public XmlProfile()
    {
    }

    /// <summary>
    /// Gets or sets the persistent settings dictionary of the player. The value of "PtStartsLeft" is kept when the dictionary is replaced.
    /// </summary>
    [ProtoMember(3)]
    public XmlDictionary<string> Settings
    {
      get
      {
        return this._settings;
      }

      set
      {
        // Keeps the current "PtStartsLeft" value across a replace, so a deserialized or assigned
        // dictionary cannot remove or overwrite it; an empty value is not carried over.
        string oldPtStarts = null;
        if (this._settings != null)
        {
          this._settings.TryGetValue("PtStartsLeft", out oldPtStarts);
        }

        // A null value is stored as is, and a kept "PtStartsLeft" would then be written into null.
        this._settings = value;
        if (!string.IsNullOrEmpty(oldPtStarts))
        {
          this._settings["PtStartsLeft"] = oldPtStarts;
        }
      }
    }

    /// <summary>
    /// Returns the achievement progress dictionary, creating it if needed.
    /// </summary>
    [XmlIgnore]
    public XmlDictServerSync AchProgress
    {
      get
      {
        // The dictionary is created on first access under the player nickname, so Player must be
        // set before this is read.
        if (this._achProgress == null)
        {
          XmlDictServerSync dict = this.Progress.Get("ach");
          if (dict == null)
          {
            dict = this.Progress.Add("ach", this.Player.Nickname, null);
          }

          this._achProgress = dict;
          // Policies are applied once, when the dictionary is cached.
          this._achProgress.SetPolicies(this.GetPolicies("ach"));
        }

        return this._achProgress;
      }
    }

    /// <summary>
    /// Gets a flag whether the profile is the DefaultUser one.
    /// </summary>
    [XmlIgnore]
    public bool IsDefaultProfile
    {
      get
      {
        // Throws if Player or its nickname is null.
        return IsDefaultNickname(this.Player.Nickname);
      }
    }

    /// <summary>
    /// Creates a color from a string.
    /// </summary>
    /// <param name="colorString">String of format "0.2-0.2-0.2"</param>
    /// <returns>Converted typed Color.</returns>
    public static Color ColorFromString(string colorString)
    {
      // A string without "-" is logged and gives white.
      if (string.IsNullOrEmpty(colorString) || !colorString.Contains("-"))
      {
        Utilities.AppGlobals.LogError("ColorFromString: Error - corrupt colorString: '" + colorString + "'", null);
        return Color.white;
      }

      string[] split = colorString.Split('-');
      List<float> values = new List<float>();
      // Exactly three components are read; missing or unparsable ones become 1, so "0.2-x" gives
      // (0.2, 1, 1).
      for (int i = 0; i < 3; i++)
      {
        bool success = false;
        if (split.Length > i)
        {
          float value;
          success = float.TryParse(split[i].Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
          if (success)
          {
            values.Add(value);
          }
        }

        if (!success)
        {
          values.Add(1.0f);
        }
      }

      return new Color(values[0], values[1], values[2], 1.0f);
    }

    /// <summary>
    /// Converts a color into formatted string.
    /// </summary>
    /// <param name="c">Color to convert.</param>
    /// <returns>String of format "0.2-0.2-0.2".</returns>
    public static string ColorToString(Color c)
    {
      // Written with a decimal point on every device; ColorFromString also reads the decimal comma
      // of older saves.
      return c.r.ToString(CultureInfo.InvariantCulture) + "-" + c.g.ToString(CultureInfo.InvariantCulture) + "-" + c.b.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Returns the policies to be used for the different progression dictionaries.
    /// </summary>
    /// <param name="id">The id.</param>
    /// <returns>MergePolicy to use.</returns>
    public virtual Dictionary<string, XmlDictServerSync.MergePolicy> GetPolicies(string id)
    {
      return new Dictionary<string, XmlDictServerSync.MergePolicy>();
    }
    
    /// <summary>Determines if given string is the Default name for a user profile</summary>
    /// <param name="nickname">Name to check against.</param>
    /// <returns>True if it is the default nickname.</returns>
    public static bool IsDefaultNickname(string nickname)
    {
      // Throws on a null nickname; the comparison is case-sensitive.
      return nickname.Equals("DefaultUser");
    }
  }
}
