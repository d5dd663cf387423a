/*
 * Binds a server type to its URL list, which is held as the element's text.
 */
using ProtoBuf;
using System;
using System.Xml.Serialization;

[XmlType("Server"), ProtoContract]
public class XmlAppServer
{
    [ProtoMember(1), XmlAttribute]
    public ServerType Type;

    [XmlText, ProtoMember(2)]
    public string UrlList;
}
