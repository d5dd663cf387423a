using ProtoBuf;
using System.Xml.Serialization;

/// <summary>
/// The air friction that applies from a track distance on.
/// </summary>
[ProtoContract]
[XmlType("Airfriction")]
public class XmlAppTrackAirfriction
{
	[ProtoMember(1)]
	[XmlAttribute]
	public double Position;

	[ProtoMember(2)]
	[XmlAttribute]
	public double Friction;
}
