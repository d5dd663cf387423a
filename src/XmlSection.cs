/*
 * Base for section types; it keeps the xsi:noNamespaceSchemaLocation attribute.
 */
using System.Xml.Serialization;


[XmlType("Section")]
public class XmlSection
{
    [XmlAttribute("noNamespaceSchemaLocation", Namespace = "http://www.w3.org/2001/XMLSchema-instance")]
    public string IgnoreThisSchemaLocation;
}
