/*
 * Names one scene import by path and Id, each falling back to the other when missing.
 */
using ProtoBuf;
using System;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

[ProtoContract]
public class XmlAppSceneImport
{
    [ProtoMember(1), XmlText]
    public string ResourcePath;

    [ProtoMember(2), XmlAttribute("Id")]
    public string SceneId;

    /// <summary>
    /// Returns the text after the last '/' of the resource path, or the whole path if it has no
    /// slash. For example, "Scenes/Level1" gives "Level1". If ResourcePath and SceneId are both
    /// null, this throws.
    /// </summary>
    public string GetResourceId()
    {
        string resourcePath = GetResourcePath();

        int slashIndex = resourcePath.LastIndexOf('/');
        if (slashIndex < 0)
        {
            return resourcePath;
        }
        return resourcePath.Substring(slashIndex + 1);
    }

    /// <summary>
    /// Prefers ResourcePath and falls back to SceneId, so a scene given only by Id still has a
    /// path.
    /// </summary>
    public string GetResourcePath()
    {
        return ResourcePath ?? SceneId;
    }

    /// <summary>
    /// The mirror of GetResourcePath: prefers SceneId and falls back to ResourcePath.
    /// </summary>
    public string GetSceneId()
    {
        return SceneId ?? ResourcePath;
    }
}
