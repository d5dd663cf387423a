/*
 * Names the asset bundles and scenes to precache, with no protobuf mapping.
 */
using ProtoBuf;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;


public class XmlPrecachedBundles
{
	[XmlArray]
	public List<string> AssetBundles;
	[XmlArray]
	public XmlAppSceneImport[] Scenes;
}
