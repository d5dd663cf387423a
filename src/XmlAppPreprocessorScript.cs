/*
 * Describes a preprocessor script run with a file name and arguments, limited to listed platforms
 * and a delivery stage.
 */
using ProtoBuf;
using System.Xml.Serialization;
using UnityEngine;

[ProtoContract, XmlType("PreprocessorScript")]
public class XmlAppPreprocessorScript
{
    [XmlAttribute, ProtoMember(1)]
    public string Args;

    [XmlAttribute, ProtoMember(2)]
    public string FileName;

    [XmlArray, XmlArrayItem("Platform"), ProtoMember(3)]
    public MagicBuildTarget[] Platforms;

    /// <summary>
    /// Starts at DeliveryStage.aez unless the input sets it.
    /// </summary>
    [ProtoMember(4), XmlAttribute]
    public Nullables.DeliveryStage Stage = Nullables.DeliveryStage.aez;
}
