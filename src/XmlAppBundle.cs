using ProtoBuf;
using System.Xml.Serialization;
using Utilities;

/// <summary>
/// A bundle of the app (AppSectionBundles): its id and the platforms it is built for. The
/// element name in the section picks the kind (asset, scene or DLC bundle).
/// </summary>
[ProtoContract, ProtoInclude(10, typeof(XmlAppAssetBundle)), ProtoInclude(11, typeof(XmlAppSceneBundle)), ProtoInclude(12, typeof(XmlAppDlcBundle))]
public class XmlAppBundle
{
    [XmlAttribute, ProtoMember(1)]
    public string Id;

    [XmlArray, XmlArrayItem("Platform"), ProtoMember(2)]
    public MagicBuildTarget[] Platforms;

    public bool IsPlatformSupported(MagicBuildTarget buildTarget)
    {
        return this.Platforms.Contains(buildTarget);
    }
}
