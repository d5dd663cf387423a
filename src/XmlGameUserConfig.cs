using System.Xml.Serialization;

[XmlDynamicType]
[XmlType("GameUserConfig")]
public class XmlGameUserConfig : XmlUserConfig
{
	/// <summary>
	/// The game server's address (no trailing slash).
	/// </summary>
	[XmlAttribute]
	public string ServerURL;
}
