/*
 * Default avatar item settings: a default shirt texture, a default dress id that stays -1 unless
 * set, a list of shirts, and per-category counts that start at 1. Each value except the Shirts
 * array is an XML attribute, and every value is a protobuf member. DefaultDressId is marked
 * required as tag 1.
 */
using System.Xml.Serialization;
using ProtoBuf;

#pragma warning disable 1591

[XmlTypeAttribute("FreeAvatarItems")]
[ProtoBuf.ProtoContract]
public class XmlGameFreeAvatarItems
{
	[XmlAttribute]
	[ProtoMember(2)]
	public string DefaultShirtTextureId;

	[XmlArray]
	[ProtoMember(3)]
	public XmlGameShirt[] Shirts;

	[XmlAttribute]
	[ProtoMember(1, IsRequired = true)]
	public int DefaultDressId = -1;

	[XmlAttribute]
	[ProtoMember(4)]
	public int DressCount = 1;

	[XmlAttribute]
	[ProtoMember(5)]
	public int HelmetCount = 1;

	[XmlAttribute]
	[ProtoMember(6)]
	public int BootsCount = 1;

	[XmlAttribute]
	[ProtoMember(7)]
	public int GlovesCount = 1;

	[XmlAttribute]
	[ProtoMember(8)]
	public int SkisCount = 1;

	[XmlAttribute]
	[ProtoMember(9)]
	public int BindingsCount = 1;

	[XmlAttribute]
	[ProtoMember(10)]
	public int GenderCount = 1;

	[XmlAttribute]
	[ProtoMember(11)]
	public int SkinToneCount = 1;

	[XmlAttribute]
	[ProtoMember(12)]
	public int SkiSticksBindingsCount = 1;

	[XmlAttribute]
	[ProtoMember(13)]
	public int GogglesCount = 1;
}
