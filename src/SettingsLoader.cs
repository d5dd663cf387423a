using System.IO;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Loads a settings document from the resources: the XML text asset named after the type.
/// </summary>
public static class SettingsLoader
{
    /// <summary>
    /// The settings of type T, or null when there is no such document.
    /// </summary>
    public static T Load<T>() where T : class
    {
        TextAsset asset = Resources.Load(typeof(T).Name) as TextAsset;
        if (asset == null)
        {
            return null;
        }
        using (StringReader reader = new StringReader(asset.text))
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }
    }
}
