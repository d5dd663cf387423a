/*
 * One location record, holding an Id and a Flag, serializable as protobuf or XML attributes.
 */
using ProtoBuf;
using System.Xml.Serialization;

[ProtoContract, XmlType("Location")]
public class XmlAppLocation
{
	[ProtoMember(1), XmlAttribute]
	public string Flag;

	[ProtoMember(2), XmlAttribute]
	public int Id;
}
