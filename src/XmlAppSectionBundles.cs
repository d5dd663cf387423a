/*
 * Holds the app's bundle list for one section and looks up a bundle by Id and build target. The
 * list mixes asset, scene and DLC bundles, which share the XmlAppBundle base.
 */
using ProtoBuf;
using System;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;


[XmlType("AppSectionBundles"), ProtoContract(Name = "3")]
public class XmlAppSectionBundles : XmlSection
{
    /// <summary>
    /// Each element name picks the concrete subclass that the XML serializer creates: AssetBundle,
    /// SceneBundle or DlcBundle.
    /// </summary>
    [XmlArray, XmlArrayItem(typeof(XmlAppAssetBundle), ElementName = "AssetBundle"), XmlArrayItem(typeof(XmlAppSceneBundle), ElementName = "SceneBundle"), XmlArrayItem(typeof(XmlAppDlcBundle), ElementName = "DlcBundle"), ProtoMember(1)]
    public XmlAppBundle[] Bundles;

    /// <summary>
    /// Returns the first bundle whose Id matches exactly and that supports the target, or null if
    /// none does. Bundles must not be null.
    /// </summary>
    public XmlAppBundle GetBundle(MagicBuildTarget buildTarget, string bundleId)
    {
        // OfType skips null entries, so a gap in the array is never matched.
        return (from o in Bundles.OfType<XmlAppBundle>()
                where o.Id.Equals(bundleId) && o.IsPlatformSupported(buildTarget)
                select o).FirstOrDefault<XmlAppBundle>();
    }
}
