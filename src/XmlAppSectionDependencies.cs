/*
 * Lists the section's dependency names in two string arrays, one for plain dependencies and one
 * for Alchemy dependencies.
 */
using ProtoBuf;
using System.Xml.Serialization;

[XmlType("AppSectionDependencies"), ProtoContract(Name = "6")]
public class XmlAppSectionDependencies : XmlSection
{
    [XmlArray, XmlArrayItem("Dependency"), ProtoMember(1)]
    public string[] Dependencies;

    [XmlArrayItem("AlchemyDependency"), XmlArray, ProtoMember(2)]
    public string[] AlchemyDependencies;
}
