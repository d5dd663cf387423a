using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;

namespace Utilities
{
	/// <summary>
	/// Translates keys through the string tables of the "Strings" bundle. A table's root element may
	/// name conditions on the variables (language, edition, platform, package), e.g.
	/// &lt;Strings language="de"&gt;; it applies while every condition matches. Where several applying
	/// tables hold a key, the one with the most conditions wins (the later one on a tie); a key that
	/// no applying table holds translates to itself.
	/// </summary>
	public static class Localizer
	{
		private class Table
		{
			public readonly Dictionary<string, string> Conditions = new Dictionary<string, string>();

			public readonly Dictionary<string, string> Strings = new Dictionary<string, string>();
		}

		private static readonly List<Table> tables = new List<Table>();

		private static readonly Dictionary<string, string> variables = new Dictionary<string, string>();

		/// <summary>
		/// Loads the string tables from the "Strings" bundle (added to those already loaded).
		/// </summary>
		public static void LoadTables()
		{
			foreach (string text in AssetBundleManager.GetTextAssets("Strings"))
			{
				Localizer.AddTable(text);
			}
			UnityEngine.Debug.Log("Localizer: " + Localizer.tables.Count + " string tables loaded");
		}

		/// <summary>
		/// Reads the string tables again.
		/// </summary>
		public static void ReloadTables()
		{
			Localizer.tables.Clear();
			Localizer.LoadTables();
		}

		/// <summary>
		/// Clears the variables.
		/// </summary>
		public static void ClearVariables()
		{
			Localizer.variables.Clear();
		}

		/// <summary>
		/// Sets a variable; tables that name it apply while their condition matches its value.
		/// </summary>
		public static void SetVariable(string name, string value)
		{
			Localizer.variables[name] = value;
		}

		/// <summary>
		/// Drops the string tables and the variables.
		/// </summary>
		public static void Reset()
		{
			Localizer.tables.Clear();
			Localizer.variables.Clear();
		}

		public static string Translate(string key)
		{
			string value;
			return Localizer.TryTranslate(key, out value) ? value : key;
		}

		/// <summary>
		/// The translation, or fallback when no applying table holds the key.
		/// </summary>
		public static string Translate(string key, string fallback)
		{
			string value;
			return Localizer.TryTranslate(key, out value) ? value : fallback;
		}

		/// <summary>
		/// The keys matching the regular expression, with their translations, in table order.
		/// </summary>
		public static List<KeyValuePair<string, string>> Search(string keyPattern)
		{
			Regex regex = new Regex(keyPattern);
			List<KeyValuePair<string, string>> result = new List<KeyValuePair<string, string>>();
			HashSet<string> seen = new HashSet<string>();
			foreach (Table table in Localizer.tables)
			{
				if (!Localizer.Applies(table))
				{
					continue;
				}
				foreach (string key in table.Strings.Keys)
				{
					if (regex.IsMatch(key) && seen.Add(key))
					{
						result.Add(new KeyValuePair<string, string>(key, Localizer.Translate(key)));
					}
				}
			}
			return result;
		}

		private static bool TryTranslate(string key, out string value)
		{
			value = null;
			int best = -1;
			foreach (Table table in Localizer.tables)
			{
				string text;
				if (table.Conditions.Count >= best && Localizer.Applies(table) && table.Strings.TryGetValue(key, out text))
				{
					value = text;
					best = table.Conditions.Count;
				}
			}
			return best >= 0;
		}

		private static bool Applies(Table table)
		{
			foreach (KeyValuePair<string, string> condition in table.Conditions)
			{
				string value;
				if (!Localizer.variables.TryGetValue(condition.Key, out value) || !string.Equals(value, condition.Value, StringComparison.OrdinalIgnoreCase))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// A table: &lt;Strings [variable="value" ...]&gt;&lt;String Key="..."&gt;text&lt;/String&gt;...&lt;/Strings&gt;
		/// </summary>
		private static void AddTable(string text)
		{
			XmlDocument document = new XmlDocument();
			document.LoadXml(text);
			Table table = new Table();
			foreach (XmlAttribute attribute in document.DocumentElement.Attributes)
			{
				table.Conditions[attribute.Name] = attribute.Value;
			}
			foreach (XmlElement element in document.DocumentElement.GetElementsByTagName("String"))
			{
				table.Strings[element.GetAttribute("Key")] = element.InnerText;
			}
			Localizer.tables.Add(table);
		}
	}
}
