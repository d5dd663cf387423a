using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// The tutorial hint progress of one state (by its object name): the level shown, and the keys of the
/// level's hints the user has closed.
/// </summary>
[XmlType("UiHint")]
public class UiHintPair
{
	[XmlAttribute]
	public string State;

	[XmlAttribute]
	public int Level;

	[XmlArray]
	[XmlArrayItem("Key")]
	public List<string> SeenHints = new List<string>();
}
