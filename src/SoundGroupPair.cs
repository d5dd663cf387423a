using System.Xml.Serialization;

/// <summary>
/// The volume of one sound group ("VOLUME" is the master volume).
/// </summary>
[XmlType("SoundVolume")]
public class SoundGroupPair
{
	[XmlAttribute]
	public string Id;

	[XmlAttribute]
	public float Value;
}
