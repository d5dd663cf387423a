/*
 * Lists asset names as a plain XML array with no protobuf mapping.
 */
using System.Xml.Serialization;


public class XmlAssetBundleContent
{
    [XmlArray]
    public string[] Names;
}
