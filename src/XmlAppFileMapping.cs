using System;
using System.Xml.Serialization;
using ProtoBuf;

/// <summary>
/// Plain data record, serialized both as an XML "FileMapping" element with attributes and as a
/// protobuf message. It names a reference, source, target, delivery stage, target platforms and
/// copy mode.
/// </summary>
[XmlType("FileMapping")]
[ProtoContract]
public class XmlAppFileMapping
{
	public enum FileMappingType
	{
		COPY_AND_CLEAN,
		OVERWRITE_EXISTING,
		PATCH,
		RAWFILE_COPY_AND_CLEAN
	}

	/// <summary>
	/// Protobuf member numbers 1 to 6 identify the fields in serialized data, so they must stay
	/// unchanged.
	/// </summary>
	[ProtoMember(1), XmlArray, XmlArrayItem("Platform")]
	public MagicBuildTarget[] Platforms;

	[ProtoMember(2), XmlAttribute]
	public string Reference;

	[ProtoMember(3), XmlAttribute]
	public string Source;

	[XmlAttribute, ProtoMember(4)]
	public global::Nullables.DeliveryStage Stage;

	[XmlAttribute, ProtoMember(5)]
	public string Target;

	[ProtoMember(6), XmlAttribute]
	public XmlAppFileMapping.FileMappingType Type;
}
