using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;

/// <summary>
/// The progress dictionaries of a profile, one per id ("game", "stats", "ach").
/// </summary>
[ProtoContract]
[XmlType("Progress")]
public class XmlProgress
{
	[ProtoMember(1)]
	[XmlElement("Dict")]
	public List<XmlDictServerSync> Dicts = new List<XmlDictServerSync>();

	/// <summary>
	/// Null when no dictionary has that id.
	/// </summary>
	public XmlDictServerSync Get(string id)
	{
		return this.Dicts.Find(dict => dict.Id == id);
	}

	public XmlDictServerSync Add(string id, string nickname, Dictionary<string, XmlDictServerSync.MergePolicy> policies)
	{
		XmlDictServerSync dict = new XmlDictServerSync(id, nickname, policies);
		this.Dicts.Add(dict);
		return dict;
	}
}
