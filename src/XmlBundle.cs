/*
 * Describes one downloadable bundle with its Id, live and test URLs, MD5 and size. It can be
 * written out in two ways: as an attribute-style string from ToString, or as an XmlNode from
 * CreateNode. Both use the attribute names MD5, UrlLive and so on that the XmlSerializer
 * attributes declare.
 */
using System.Text;
using System.Xml;
using System.Xml.Serialization;



[XmlType("Bundle")]
public class XmlBundle
{
    /// <summary>
    /// Starts with empty strings and a size of 0 rather than nulls; the XML serializer needs this
    /// parameterless constructor.
    /// </summary>
    public XmlBundle() : this(string.Empty, string.Empty, string.Empty, string.Empty, 0L) { }

    public XmlBundle(string id, string urlLive, string urlTest, string md5, long size)
    {
        this.Id = id;
        UrlLive = urlLive;
        UrlTest = urlTest;
        Size = size;
        Md5 = md5;
    }

    [XmlAttribute]
    public string Id { get; set; }

    [XmlAttribute("MD5")]
    public string Md5 { get; set; }

    [XmlAttribute]
    public long Size { get; set; }

    [XmlAttribute]
    public string UrlLive { get; set; }

    [XmlAttribute]
    public string UrlTest { get; set; }

    /// <summary>
    /// Builds the element text by concatenation, so values are written exactly as they are held.
    /// For example, Id "core" with Size 1024 gives `&lt;Bundle Id="core" ... Size="1024" /&gt;`.
    /// </summary>
    public override string ToString()
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.Append("<Bundle Id=\"").Append(Id).Append("\" UrlLive=\"").Append(UrlLive).Append("\" UrlTest=\"").Append(UrlTest).Append("\" MD5=\"").Append(Md5).Append("\" Size=\"").Append(Size).Append("\" />");
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Creates a Bundle element owned by the given document but does not append it; the caller must
    /// insert it. Attributes are added in the order Id, UrlLive, UrlTest, MD5, Size, matching
    /// ToString.
    /// </summary>
    public XmlNode CreateNode(XmlDocument document)
    {
        var xmlElement = document.CreateElement("Bundle");
        var idAttribute = document.CreateAttribute("Id");
        idAttribute.Value = Id;
        xmlElement.Attributes.Append(idAttribute);
        var urlLiveAttribute = document.CreateAttribute("UrlLive");
        urlLiveAttribute.Value = UrlLive;
        xmlElement.Attributes.Append(urlLiveAttribute);
        var urlTestAttribute = document.CreateAttribute("UrlTest");
        urlTestAttribute.Value = UrlTest;
        xmlElement.Attributes.Append(urlTestAttribute);
        var md5Attribute = document.CreateAttribute("MD5");
        md5Attribute.Value = Md5;
        xmlElement.Attributes.Append(md5Attribute);
        var sizeAttribute = document.CreateAttribute("Size");
        sizeAttribute.Value = Size.ToString();
        xmlElement.Attributes.Append(sizeAttribute);
        return xmlElement;
    }
}
