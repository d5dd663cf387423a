/*
 * Defines one named build constant with a value and the condition under which it applies.
 */
using ProtoBuf;
using System.Xml.Serialization;

[ProtoContract]
public class XmlBuildConstant
{
    /// <summary>
    /// ALWAYS applies the constant in every build; DEVBUILD is the dev-build condition.
    /// </summary>
    public enum ECondition
    {
        ALWAYS,
        DEVBUILD
    }

    [ProtoMember(1), XmlAttribute]
    public XmlBuildConstant.ECondition Condition;

    [ProtoMember(2), XmlAttribute]
    public string Id;

    [ProtoMember(3), XmlAttribute]
    public string Value;
}
