/*
 * The scene kind of app bundle; protobuf subtype tag 11 of its base.
 */
using ProtoBuf;

[ProtoContract]
public class XmlAppSceneBundle : XmlAppBundle
{
}
