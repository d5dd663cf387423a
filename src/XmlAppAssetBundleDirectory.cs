/*
 * Maps one asset bundle directory: its path comes from the element's text and NoSubdirectories
 * from an attribute.
 */
using ProtoBuf;
using System.Xml.Serialization;

[ProtoContract]
public class XmlAppAssetBundleDirectory
{
    [XmlText, ProtoMember(1)]
    public string Directory;

    [XmlAttribute, ProtoMember(2)]
    public bool NoSubdirectories;
}
