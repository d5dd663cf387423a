/*
 * Holds the player's profile set for XML and protobuf serialization: the index of the current
 * profile, the profile list, a default profile and the URL used for credits. The constructor
 * starts with an empty profile list and chooses the credit URL.
 */
using System.Collections.Generic;
using System.Xml;

using ProtoBuf;
using UnityEngine;



namespace Magic.Game.Common.Profile {
  [ProtoContract(Name = "e")]
  [System.Xml.Serialization.XmlType("Profiles")]
  public class XmlProfiles : XmlSection {

    [System.Xml.Serialization.XmlAttribute()]
    [ProtoMember(1)]
    public int CurrentProfile;

    [ProtoMember(2)]
    public List<XmlProfile> ProfilList;

    [ProtoMember(3)]
    public XmlProfile DefaultProfile;

    [System.Xml.Serialization.XmlAttribute()]
    [ProtoMember(4)]
    public string CreditURL;


    public XmlProfiles() {

      // The test endpoint is chosen only when the PlayerPrefs key "ocversion" holds exactly
      // "OC21TEST". Any other value, including a missing key, selects the regular endpoint.
      if (PlayerPrefs.GetString("ocversion") != "OC21TEST") {
        CreditURL = "https://credits.example/oc21m/get3TC.php";
      } else {
        CreditURL = "https://test-server.example/test/oc21m/get3TC.php";
      }
      this.ProfilList = new List<XmlProfile>();

    }
  }
}
