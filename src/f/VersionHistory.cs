using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace f
{
	/// <summary>
	/// The content versions: &lt;VersionHistory&gt;&lt;Version Id=".." ...&gt;&lt;Bundles&gt;&lt;Bundle .../&gt;...
	/// Each version lists the bundles it changed; a bundle's current form is the one of the newest
	/// version that lists it.
	/// </summary>
	public class VersionHistory
	{
		private readonly List<XmlVersion> versions = new List<XmlVersion>();

		public VersionHistory()
		{
		}

		public VersionHistory(string filePath) : this(File.ReadAllBytes(filePath))
		{
		}

		public VersionHistory(byte[] data)
		{
			XmlDocument document = new XmlDocument();
			using (MemoryStream stream = new MemoryStream(data))
			{
				document.Load(stream);
			}
			XmlSerializer serializer = new XmlSerializer(typeof(XmlVersion));
			foreach (XmlNode node in document.DocumentElement.SelectNodes("Version"))
			{
				this.versions.Add((XmlVersion)serializer.Deserialize(new XmlNodeReader(node)));
			}
		}

		/// <summary>
		/// Adds a version after the newest one (the first one: 1), without bundles.
		/// </summary>
		public void AddVersion(bool mainBundleChanged, bool mandatory, XmlAppServer[] servers)
		{
			XmlVersion latest = this.GetLatestVersion();
			this.versions.Add(new XmlVersion((latest != null) ? latest.Id + 1 : 1, mainBundleChanged, mandatory, servers));
		}

		/// <summary>
		/// The newest version, or null.
		/// </summary>
		public XmlVersion GetLatestVersion()
		{
			return this.versions.OrderByDescending(version => version.Id).FirstOrDefault();
		}

		/// <summary>
		/// The newest version that changed the main bundle (from it on a newer client is needed), or 0.
		/// </summary>
		public int GetLatestMainBundleVersion()
		{
			XmlVersion version = this.versions.Where(candidate => candidate.MainBundleChanged).OrderByDescending(candidate => candidate.Id).FirstOrDefault();
			return (version != null) ? version.Id : 0;
		}

		/// <summary>
		/// The names of the bundles that version lists.
		/// </summary>
		public IEnumerable<string> GetBundleNames(int versionId)
		{
			XmlVersion version = this.versions.Find(candidate => candidate.Id == versionId);
			if (version == null || version.BundleList == null)
			{
				return Enumerable.Empty<string>();
			}
			return version.BundleList.Select(bundle => bundle.Id);
		}

		/// <summary>
		/// The bundle as the newest version up to maxVersion lists it, or null; foundVersion is that
		/// version (0 when none).
		/// </summary>
		public XmlBundle FindBundle(string bundleName, int maxVersion, out int foundVersion)
		{
			foreach (XmlVersion version in this.versions.Where(candidate => candidate.Id <= maxVersion).OrderByDescending(candidate => candidate.Id))
			{
				XmlBundle bundle = (version.BundleList != null) ? version.FindBundle(bundleName) : null;
				if (bundle != null)
				{
					foundVersion = version.Id;
					return bundle;
				}
			}
			foundVersion = 0;
			return null;
		}
	}
}
