/*
 * Models one version entry: its Id, flags, servers and list of bundles. Bundles are added, found
 * by Id, updated in place or cleared. CreateNode turns the whole object into a node for another
 * XmlDocument by serializing it with XmlSerializer and reading it back.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;



[XmlType("Version")]
public class XmlVersion
{
    /// <summary>
    /// Defaults to Id 0, both flags true and an empty server array. BundleList stays null until
    /// AddBundle runs.
    /// </summary>
    public XmlVersion() : this(0, true, true, new XmlAppServer[0])
    {
    }
    public XmlVersion(int id, bool mainBundleChanged, bool mandatory, XmlAppServer[] servers)
    {
        this.Id = id;
        this.MainBundleChanged = mainBundleChanged;
        this.Mandatory = mandatory;
        this.Servers = servers;
    }

    [XmlArray("Bundles"), XmlArrayItem("Bundle")]
    public List<XmlBundle> BundleList { get; set; }

    [XmlAttribute]
    public int Id { get; set; }

    [XmlAttribute]
    public bool MainBundleChanged { get; set; }

    [XmlAttribute]
    public bool Mandatory { get; set; }

    [XmlArray, XmlArrayItem("Server")]
    public XmlAppServer[] Servers;

    /// <summary>
    /// Creates the list on first use, so a default instance can take bundles. Duplicate Ids are not
    /// checked.
    /// </summary>
    public void AddBundle(XmlBundle bundle)
    {
        if (this.BundleList == null)
        {
            this.BundleList = new List<XmlBundle>();
        }
        this.BundleList.Add(bundle);
    }

    /// <summary>
    /// Serializes the runtime type, so subclasses keep their own shape, into memory. It then
    /// rewinds and reads the root element into the given document. The node is not appended.
    /// </summary>
    public XmlNode CreateNode(XmlDocument document)
    {
        XmlNode result;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            using (XmlWriter xmlWriter = XmlWriter.Create(memoryStream))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(base.GetType());
                xmlSerializer.Serialize(xmlWriter, this);
            }
            // Rewinds the stream; without this, the reader would start at the end and find no
            // content.
            memoryStream.Seek(0L, SeekOrigin.Begin);
            using (XmlReader xmlReader = XmlReader.Create(memoryStream))
            {
                // Skips the XML declaration so ReadNode gets the root element.
                xmlReader.MoveToContent();
                result = document.ReadNode(xmlReader);
            }
        }
        return result;
    }

    /// <summary>
    /// Empties the list but keeps the instance; a null list stays null.
    /// </summary>
    public void RemoveAllBundles()
    {
        if (this.BundleList != null)
        {
            this.BundleList.Clear();
        }
    }

    /// <summary>
    /// Changes only the first bundle with a matching Id, and does nothing if none matches.
    /// </summary>
    public void UpdateMd5(string bundle, string md5)
    {
        var xmlBundle = FindBundle(bundle);
        if (xmlBundle != null)
        {
            xmlBundle.Md5 = md5;
        }
    }

    public void UpdateSize(string bundle, long size)
    {
        var xmlBundle = FindBundle(bundle);
        if (xmlBundle != null)
        {
            xmlBundle.Size = size;
        }
    }

    /// <summary>
    /// Returns the first bundle whose Id equals the argument exactly, or null if the list is null
    /// or has no match. A bundle with a null Id makes this throw.
    /// </summary>
    internal XmlBundle FindBundle(string bundle)
    {
        XmlBundle result = null;
        if (BundleList != null)
        {
            result = BundleList.FirstOrDefault((XmlBundle b) => b.Id.Equals(bundle));
        }
        return result;
    }
}
