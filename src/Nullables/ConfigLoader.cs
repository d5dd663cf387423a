using System.Collections.Generic;

namespace Nullables
{
	/// <summary>
	/// Holds the config documents of the "AppConfig" bundle: the edition and the sections (user
	/// config defaults, mini modes, ...), one XML document each, read by root element.
	/// </summary>
	public static class ConfigLoader
	{
		private static readonly List<object> documents = new List<object>();

		/// <summary>
		/// Reads the documents of the loaded "AppConfig" bundle; with reload false, documents read
		/// before are kept.
		/// </summary>
		public static void Load(bool reload)
		{
			if (!reload && ConfigLoader.documents.Count > 0)
			{
				return;
			}
			ConfigLoader.documents.Clear();
			foreach (string text in AssetBundleManager.GetTextAssets("AppConfig"))
			{
				ConfigLoader.documents.Add(XmlTools.ReadXml(text, null));
			}
			UnityEngine.Debug.Log("ConfigLoader: " + ConfigLoader.documents.Count + " config documents loaded");
		}

		/// <summary>
		/// The document of type T (or a subclass of it); null when the config has none.
		/// </summary>
		public static T GetDocument<T>() where T : class
		{
			foreach (object document in ConfigLoader.documents)
			{
				T section = document as T;
				if (section != null)
				{
					return section;
				}
			}
			return null;
		}
	}
}
