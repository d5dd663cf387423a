/*
 * The asset kind of app bundle; protobuf subtype tag 10 of its base.
 */
using ProtoBuf;

[ProtoContract]
public class XmlAppAssetBundle : XmlAppBundle
{
}
