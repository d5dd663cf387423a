namespace Magic.Game.Common.Profile
{
  using System.Collections.Generic;
  using System.Xml.Serialization;

  /// <summary>
  /// The offline profiles save: one profile per nickname that played on this device.
  /// </summary>
  [XmlType("OfflineProfiles")]
  public class XmlOfflineProfiles : XmlSection
  {
    [XmlAttribute]
    public int CurrentProfile;

    [XmlAttribute]
    public bool MultiGhost;

    [XmlAttribute]
    public bool ShowControls;

    public List<XmlOfflineProfile> ProfilList = new List<XmlOfflineProfile>();
  }
}
