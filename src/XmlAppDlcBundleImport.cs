/*
 * Holds the Id of one imported DLC bundle, taken from element text.
 */
using ProtoBuf;
using System.Xml;
using System.Xml.Serialization;

[ProtoContract]
public class XmlAppDlcBundleImport
{
    [XmlText, ProtoMember(1)]
    public string Id;
}
