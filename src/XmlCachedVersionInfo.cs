/*
 * Records a cached version's Id, its build Guid and whether it ran in safe mode.
 */
using System;
using System.Xml.Serialization;


[XmlType("CachedVersionInfo")]
public class XmlCachedVersionInfo
{
	[XmlAttribute]
	public int Id { get; set; }

	/// <summary>
	/// Has no XmlAttribute, so it is written as a child element.
	/// </summary>
	public Guid BuildId;

	[XmlAttribute]
	public bool SafeMode;
}
