/*
 * Describes a bundle import with an Id, a deploy type and a bundle level, stored in XML and
 * protobuf.
 */
using ProtoBuf;
using System;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

[ProtoContract]
public class XmlAppBundleImport
{
    public enum DeployType
    {
        DEFAULT,
        PRECACHED,
        ONDEMAND,
        LOCALFILE
    }

    [ProtoMember(1), XmlText]
    public string Id;

    [ProtoMember(2), XmlAttribute("DeployType")]
    public XmlAppBundleImport.DeployType Type;

    [ProtoMember(3), XmlAttribute("BundleLevel")]
    public int BundleLevel;

    /// <summary>
    /// Resolves the effective deploy type: an explicit type is returned as is, and DEFAULT becomes
    /// PRECACHED. The buildTarget argument is not consulted, so every target gets the same answer.
    /// </summary>
    public XmlAppBundleImport.DeployType GetDeployType(MagicBuildTarget buildTarget)
    {
        if (this.Type != XmlAppBundleImport.DeployType.DEFAULT)
        {
            return this.Type;
        }
        return XmlAppBundleImport.DeployType.PRECACHED;
    }
}
