/*
 * Links a dress id to a shirt texture id, as XML attributes and protobuf tags 1 and 2.
 */
using System.Xml.Serialization;
using ProtoBuf;

#pragma warning disable 1591

[ProtoBuf.ProtoContract]
[XmlTypeAttribute("Shirt")]
public class XmlGameShirt
{
	[XmlAttribute]
	[ProtoMember(1)]
	public int DressId;

	[XmlAttribute]
	[ProtoMember(2)]
	public string TextureId;
}
