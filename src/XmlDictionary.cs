/*
 * Maps string keys to string or int values and stores them as one text of "key:value" pairs joined
 * by commas. When Nickname is set, that text goes through EntryCodec. XML keeps the text, nickname
 * and OnlineSaved flag as attributes. For protobuf, OnSerializing builds ProtoValue before writing
 * and OnDeserialized parses it after reading, so entries and ProtoValue agree only at those two
 * points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Utilities;
using h;
using Nullables;
using ProtoBuf;
using UnityEngine;

[ProtoContract]
public class XmlDictionary<TValue> : IXmlSerializable
{
	[ProtoMember(3)]
	public string Nickname;

	[ProtoMember(2)]
	public NullableValue<bool> OnlineSaved;

	[ProtoMember(1)]
	public string ProtoValue;

	protected Dictionary<string, TValue> entries = new Dictionary<string, TValue>();

	private static char[] Delimiters = new char[] { ',', ':' };

    public Dictionary<string, TValue> Dictionary
	{
		get
		{
			return entries;
		}
	}
	
	/// <summary>
	/// The getter throws when the key is missing; use TryGetValue for optional keys.
	/// </summary>
	public TValue this[string key]
	{
		get
		{
			return entries[key];
		}
		set
		{
			entries[key] = value;
		}
	}
	
	public XmlDictionary()
	{
		Nickname = string.Empty;
	}
	
	public XmlDictionary(string nickname)
	{
		Nickname = nickname;
	}
	
	public XmlSchema GetSchema()
	{
		return null;
	}

	[OnDeserialized]
	private void OnDeserialized()
	{
		ParseEntries(ProtoValue);
	}
			
	[OnSerialized]
	private void OnSerialized()
	{
	}

	[OnSerializing]
	private void OnSerializing()
	{
		ProtoValue = BuildEntryString();
	}
	
	public void ReadXml(XmlReader reader)
	{
		Nickname = reader.GetAttribute("nickname");
		string text = reader.GetAttribute("entries");
		ParseEntries(text);
		text = reader.GetAttribute("OnlineSaved");
		if (string.IsNullOrEmpty(text))
		{
			OnlineSaved.Clear();
		}
		else
		{
			// Any text other than "False" counts as true, so "false" in lower case sets true.
			OnlineSaved.SetValue(text != false.ToString());
		}
		reader.Read();
	}
	
	public void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString("entries", BuildEntryString());
		writer.WriteAttributeString("nickname", Nickname);

		if (OnlineSaved.HasValue())
		{
			writer.WriteAttributeString("OnlineSaved", OnlineSaved.GetValue().ToString());
		}
	}
	
	public override string ToString()
	{
		return BuildEntryString();
	}
	
	public static XmlDictionary<TValue> Deserialize(string s, string nickname = null)
	{
		XmlDictionary<TValue> xmlDictionary = new XmlDictionary<TValue>(nickname);
		// An empty or malformed string gives null instead of an empty dictionary.
		if (!xmlDictionary.ParseEntries(s))
		{
			return null;
		}
		return xmlDictionary;
	}

	/// <summary>
	/// Splitting on both ',' and ':' gives key, value, key, value...: "a:1,b:2" gives four pieces.
	/// An odd count rejects the whole string. Existing entries are kept, and duplicate keys keep
	/// the last value.
	/// </summary>
	protected bool ParseEntries(string s)
	{
		if (string.IsNullOrEmpty(s))
		{
			return false;
		}
		string plain = Descramble(s);
		string[] pieces = plain.Split(Delimiters);
		int count = pieces.Length;
		if (count % 2 != 0)
		{
			AppGlobals.LogError(GetType().Name + ": inconsistent attribute count, string = " + plain, null);
			return false;
		}
		int index = 0;
		while (index < count)
		{
			string key = pieces[index++];
			string valueText = pieces[index++];
			object value = Convert(valueText);
            entries[key] = (TValue)value;
		}
		return true;
	}

	/// <summary>
	/// Pairs whose key or value text contains ',' or ':' are reported in a trace message; the join
	/// below still writes every pair.
	/// </summary>
	protected virtual string BuildEntryString()
	{
		var items = from key in entries.Keys
			where containsDelimiters(key)
			select key;
		foreach (string current in items)
		{
			AppGlobals.TraceMessage(string.Format("{0}: key-value pair isn't allowed to contain delimiter elements ({1}:{2})", GetType().Name, current, entries[current]), null);
		}
        string s = Enumerable.Aggregate<string, string>(entries.Keys, string.Empty,
			(joined, key) =>
			{
				return joined + string.Format("{0}:{1},", key, entries[key]);
			});
		// Removes the trailing comma, so "a:1,b:2," becomes "a:1,b:2".
		s = s.Trim(new char[]
		{
			','
		});
		return Scramble(s);
	}
	
	public bool TryGetValue(string key, out TValue value)
	{
		return entries.TryGetValue(key, out value);
	}
	/// <summary>
	/// Only string and int are handled; any other type fails an assertion.
	/// </summary>
	private object Convert(string s)
	{
		if (typeof(TValue) == typeof(string))
		{
			return s;
		}
		if (typeof(TValue) == typeof(int))
		{
			return int.Parse(s);
		}
		AppGlobals.AssertFail("XmlDictionary supports only string and int values");
		return null;
	}

	private string Descramble(string s)
	{
		// Without a nickname the text is stored as it is.
		if (string.IsNullOrEmpty(Nickname))
		{
			return s;
		}
		EntryCodec scrambler = new EntryCodec(Nickname, true);
		return scrambler.Decode(s);
	}
	
	private string Scramble(string s)
	{
		if (string.IsNullOrEmpty(Nickname))
		{
			return s;
		}
		EntryCodec scrambler = new EntryCodec(Nickname, true);
		return scrambler.Encode(s);
	}

	private bool containsDelimiters(string key)
	{
        return Delimiters.Any(c => (key + entries[key]).Contains(c));
	}
}
