/*
 * Carries build identity fields; with no XML attributes, each field serializes as a child element.
 */
using System;
using System.Xml.Serialization;


public class XmlBuildInfo
{
    public Guid BuildId;
    public string DefaultEdition;
    public int MainBundleVersion;
    public string ProductIdentifier;
    public string SubBuildTarget;
    public string SvnRevision;
}
