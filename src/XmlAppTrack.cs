/*
 * Describes one track, serializable both as an XML "Track" element and as a protobuf message. The
 * ProtoMember numbers identify fields on the wire, independent of declaration order, so each must
 * stay unique and unchanged for stored data to read back.
 */
using ProtoBuf;
using Magic.Game;
using System.Xml.Serialization;

[XmlTypeAttribute("Track")]
[ProtoContract]
public class XmlAppTrack
{
	[XmlArray]
	[ProtoMember(1)]
	public XmlAppTrackAirfriction[] Airfrictions;

	[ProtoMember(2)]
	[XmlArray]
	[XmlArrayItem("Checkpoint")]
	public int[] Checkpoints;

	[XmlAttribute]
	[ProtoMember(3)]
	public string Country;

	/// <summary>
	/// Has neither a ProtoMember nor XML serialization, so it is never serialized and always starts
	/// as a fresh default.
	/// </summary>
	[XmlIgnore]
	public XmlTrackSetting Setting = new XmlTrackSetting();

	[ProtoMember(4)]
	[XmlAttribute]
	public int Id;

	[ProtoMember(5)]
	[XmlAttribute]
	public string Name;

	/// <summary>
	/// An empty value makes asset lookups fall back to Name.
	/// </summary>
	[ProtoMember(9)]
	[XmlAttribute]
	public string UnityTrack = string.Empty;

	[XmlAttribute]
	[ProtoMember(6)]
	public bool QuadraticRadar;

	[XmlAttribute]
	[ProtoMember(7)]
	public double SplineStartPos;

	[ProtoMember(8)]
	[XmlAttribute]
	public double StartSpeed;
}
