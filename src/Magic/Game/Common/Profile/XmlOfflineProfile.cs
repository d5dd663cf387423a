namespace Magic.Game.Common.Profile
{
  using Magic.Game.Common.Profile;
  using System.Xml.Serialization;
  using ProtoBuf;

  /// <summary>
  /// This class defines the local offline profile with the player's nickname and token.
  /// </summary>
  [ProtoContract]
  [XmlType("OfflineProfile")]
  public class XmlOfflineProfile
  {
    /// <summary>
    /// Player nickname.
    /// </summary>
    [ProtoMember(1)]
    public string Nickname;

    /// <summary>
    /// Authentication token. The value is "NULL" when no token is set.
    /// </summary>
    [ProtoMember(2)]
    public string Token;

    /// <summary>
    /// Initializes a new instance of the <see cref="XmlOfflineProfile" /> class.
    /// </summary>
    public XmlOfflineProfile()
    {
      // Token holds the text "NULL" as its marker for no token.
      this.Token = "NULL";
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="XmlOfflineProfile" /> class.
    /// </summary>
    /// <param name="nickname">The nickname.</param>
    public XmlOfflineProfile(string nickname)
    {
      this.Nickname = nickname;
      this.Token = "NULL";
    }

    /// <summary>
    /// Gets a value indicating whether the nickname is "DefaultUser"
    /// </summary>
    [XmlIgnore]
    public bool IsDefaultProfile
    {
      get
      {
        // Case-sensitive, and unlike XmlProfile it gives false for a null nickname.
        return this.Nickname == "DefaultUser";
      }
    }
  }
}
