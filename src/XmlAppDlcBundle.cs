/*
 * The DLC kind of app bundle; protobuf subtype tag 12 of its base.
 */
using ProtoBuf;

[ProtoContract]
public class XmlAppDlcBundle : XmlAppBundle
{
}
