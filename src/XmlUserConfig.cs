using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// The user's settings. The config holds the defaults; UserConfigManager keeps the user's copy.
/// </summary>
[XmlType("UserConfig")]
public class XmlUserConfig : XmlSection
{
	[XmlAttribute]
	public string Language;

	[XmlArray]
	public List<SoundGroupPair> SoundVolumes = new List<SoundGroupPair>();

	/// <summary>
	/// The tutorial hint progress per menu state.
	/// </summary>
	[XmlArray]
	public List<UiHintPair> UiHints = new List<UiHintPair>();
}
