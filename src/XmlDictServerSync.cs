/*
 * Keeps a string-to-int dictionary that is synchronised with a server as two layers: EntriesSynced
 * holds values the server has accepted, and EntriesLocal holds changes not yet sent. Reads merge
 * the layers key by key, summing by default or taking the max or min for keys with such a policy,
 * and writes go only into the local layer. After a successful send, OnSendSuccess folds local into
 * synced, and SetFromServer replaces the synced layer. Both layers are saved as one string encoded
 * by h.EntryCodec with the nickname, through XML attributes or protobuf callbacks.
 */
using System.Xml.Serialization;
using ProtoBuf;
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Runtime.Serialization;

#pragma warning disable 1591
[XmlRoot("DictServerSync")]
[ProtoBuf.ProtoContract()]
public class XmlDictServerSync : IXmlSerializable
{
	[ProtoMember(2)]
	public string ProtoValue;

	[XmlIgnore]
	public XmlDictionary<int> EntriesLocal;

	[XmlIgnore]
	public XmlDictionary<int> EntriesSynced;

	[ProtoMember(3)]
	public string Nickname;

	[XmlAttribute]
	[ProtoMember(1)]
	public string Id;

	private Dictionary<string, MergePolicy> _dictPolicies = new Dictionary<string, MergePolicy>();

	public XmlDictServerSync() { }
	
	/// <summary>
	/// Only this constructor creates the two layers. After the parameterless one they stay null
	/// until LoadEntries finds two parts.
	/// </summary>
	public XmlDictServerSync(string id, string nickname, Dictionary<string, MergePolicy> policies)
	{
		Id = id;
		Nickname = nickname;
		EntriesLocal = new XmlDictionary<int>(Nickname);
		EntriesSynced = new XmlDictionary<int>(Nickname);

		// A null policy map keeps the empty default, and a given map is stored by reference.
		if(policies != null) _dictPolicies = policies;
	}

	public bool HasLocalChanges
	{
		get
		{
			bool changes = EntriesLocal.Dictionary.Count > 0;
			if (changes)
			{
				Utilities.AppGlobals.LogCategory(LogCat.MENU, this.Id + " has local changes");
			}

			return changes;
		}
	}

	public void OnRenamed(string nick)
	{		
		Nickname = nick;

		EntriesLocal.Nickname = nick;
		EntriesSynced.Nickname = nick;

		// The merged view becomes pending and the synced layer is emptied, so every value is sent
		// again under the new nickname.
		EntriesLocal = GetMerged();

		EntriesSynced.Dictionary.Clear();
	}

	public bool IsEmpty 
	{
		get{
			return (this.EntriesSynced.Dictionary.Count == 0 && this.EntriesLocal.Dictionary.Count == 0);
		}
	}
	
	[XmlIgnore]
	public List<string> Keys 
	{
		get{
			return this.GetMerged().Dictionary.Keys.ToList();
		}
	}

	[OnDeserialized]
	private void OnProtoDeserialized()
	{
		// Protobuf calls this after all members are read, so Nickname, which LoadEntries passes to
		// the codec, is already set.
		this.LoadEntries(this.ProtoValue);		
	}	

	[OnSerialized]
	private void OnProtoSerialized()
	{		
	}

	[OnSerializing]
	private void OnProtoSerializing()
	{		
		this.ProtoValue = this.SerializeEntries();
	}

	public XmlSchema GetSchema()
	{
		return null;
	}

	public void ReadXml(XmlReader reader)
	{
		// Nickname is read before the entries because LoadEntries builds its codec from it.
		Nickname = reader.GetAttribute("nickname");
		Id = reader.GetAttribute("id");
		string sEntries = reader.GetAttribute("entries");		
		
		LoadEntries(sEntries);
	
		reader.Read();
	}

	public void WriteXml(XmlWriter writer)
	{					
		writer.WriteAttributeString("id", Id);		
		writer.WriteAttributeString("entries", this.SerializeEntries());
		writer.WriteAttributeString("nickname", Nickname);
	}

	protected bool LoadEntries(string serializedEntries)
	{
		// Empty input leaves both layers as they were and returns false. If the decoded text does
		// not split into exactly two parts at ';', the layers also stay as they were, yet the
		// method returns true.
		if(string.IsNullOrEmpty(serializedEntries))
			return false;
			
		h.EntryCodec enc = new h.EntryCodec(Nickname, true);

		string plain = enc.Decode(serializedEntries);
		
		// Local entries come before the semicolon and synced entries after it, matching
		// SerializeEntries.
		string[] parts = plain.Split(';');
		if (parts.Length == 2)
		{
			if (string.IsNullOrEmpty(parts[0]))
			{
				EntriesLocal = new XmlDictionary<int>(Nickname);
			}
			else
			{
				EntriesLocal = XmlDictionary<int>.Deserialize(parts[0], Nickname);
			}

			if (string.IsNullOrEmpty(parts[1]))
			{
				EntriesSynced = new XmlDictionary<int>(Nickname);
			}
			else
			{
				EntriesSynced = XmlDictionary<int>.Deserialize(parts[1], Nickname);
			}
		}

		return true;
	}

	private string SerializeEntries()
	{
		StringBuilder builder = new StringBuilder();
		builder.Append(EntriesLocal.ToString());
		builder.Append(";");
		builder.Append(EntriesSynced.ToString());
		h.EntryCodec enc = new h.EntryCodec(Nickname, true);
		return enc.Encode(builder.ToString());
	}
	
	public override string ToString()
	{
		return this.SerializeEntries();
	}
	
	public void SetPolicy(string key, MergePolicy policy)
	{
		_dictPolicies[key] = policy;
	}
	
	public void Clear()
	{
		this.EntriesLocal.Dictionary.Clear();
		this.EntriesSynced.Dictionary.Clear();
	}
	
	public bool ContainsKey(string key)
	{
		return this.EntriesSynced.Dictionary.ContainsKey(key) || this.EntriesLocal.Dictionary.ContainsKey(key);
	}
	
	public void SetPolicies(Dictionary<string, MergePolicy> policies)
	{		
		if (policies == null) return;
		_dictPolicies = policies;
	}

	public int Get(string key)
	{
		int serverSyncedValue;
		this.EntriesSynced.TryGetValue(key, out serverSyncedValue);

		int serverNotSyncedValue;
		this.EntriesLocal.TryGetValue(key, out serverNotSyncedValue);
		
		return this.MergeValues(key, serverSyncedValue, serverNotSyncedValue);
	}

	public List<string> GetKeysThatStartsWith(string key)
	{
		return this.FindKeysStartingWith(key);
	}

	public XmlDictionary<int> GetMerged()
	{
		XmlDictionary<int> mergedEntries = new XmlDictionary<int>(this.EntriesLocal.Nickname);
		
		// Synced entries go in first and local ones are merged on top, so a key found in only one
		// layer is copied as is.
		this.MergeInto(this.EntriesSynced, ref mergedEntries);		
		this.MergeInto(this.EntriesLocal, ref mergedEntries);

		return mergedEntries;
	}

	public void OnSendSuccess()
	{
		this.EntriesSynced = this.GetMerged();
		this.EntriesLocal.Dictionary.Clear();
	}

	public void DeleteKey(string key)
	{
		if (this.EntriesLocal.Dictionary.ContainsKey(key))
			this.EntriesLocal.Dictionary.Remove(key);
		if (this.EntriesSynced.Dictionary.ContainsKey(key))
			this.EntriesSynced.Dictionary.Remove(key);
	}
	
	public void Overwrite(string key, int value)
	{
		// For a summed key with synced 10, Overwrite(key, 4) makes local -10 and then -6, so Get
		// returns 4. For a MAX key the synced 10 is removed and local becomes max(4, 0) = 4.
		this.SetZero(key); 
		this.Set(key, value);
	}
	
	public void Set(string key, int value)
	{		
		int localValue;
		this.EntriesLocal.TryGetValue(key, out localValue);				
		// Set merges into the pending value rather than replacing it. On a summed key, Set(k, 5)
		// twice leaves local 10; on a MAX key, the larger value is kept.
		int localValueToStore = this.MergeValues(key, value, localValue);

		this.EntriesLocal[key] = localValueToStore;
	}	

	public void SetFromServer(XmlDictionary<int> serverDict)
	{
		if (serverDict == null)
			return;

		// The given dictionary is stored by reference and local changes are kept, so reads still
		// merge pending values on top.
		this.EntriesSynced = serverDict;

		DictServerSyncUpdatedEvent arguments = new DictServerSyncUpdatedEvent();
		arguments.Id = this.Id;
		ControlNode.PostMessage(arguments, true);
	}

	public void SetFromServer(XmlDictServerSync serverSyncDict)
	{
		if (serverSyncDict == null)
			return;

		this.EntriesSynced = serverSyncDict.GetMerged();

		DictServerSyncUpdatedEvent arguments = new DictServerSyncUpdatedEvent();
		arguments.Id = this.Id;
		ControlNode.PostMessage(arguments, true);
	}

	/// <summary>
	/// For a summed key the negative local delta cancels the synced value. A MAX or MIN key cannot be
	/// cancelled by a delta, so its synced value goes and 0 is left pending. A key that is only local
	/// is dropped.
	/// </summary>
	public void SetZero(string key)
	{
		if (this.EntriesSynced.Dictionary.ContainsKey(key) && this._dictPolicies.ContainsKey(key) && this._dictPolicies[key] != MergePolicy.NONE)
		{
			this.EntriesSynced.Dictionary.Remove(key);
			this.EntriesLocal[key] = 0;
		}
		else if (this.EntriesSynced.Dictionary.ContainsKey(key))
		{			
			this.EntriesLocal[key] = -this.EntriesSynced[key];
		} 
		else 
		{
			this.EntriesLocal.Dictionary.Remove(key);
		}
	}

	public void SetZeroAllThatStartsWith(string key)
	{
		List<string> allKeys = this.FindKeysStartingWith(key);

		foreach(string k in allKeys)
			this.SetZero(k);
	}

	
	private int MergeValues(string key, int first, int second)
	{
		if (this._dictPolicies.ContainsKey(key))
		{
			MergePolicy policy = this._dictPolicies[key];
			switch (policy)
			{
				case MergePolicy.MAX:
					// With MAX, 3 and 7 give 7; with no policy or NONE, they give 10.
					return Math.Max(first, second);

				case MergePolicy.MIN:
					return Math.Min(first, second);
			}
		}
		return first + second;
	}
	
	
	private void MergeInto(XmlDictionary<int> source, ref XmlDictionary<int> target)
	{
		foreach (string key in source.Dictionary.Keys)
		{
			int targetValue;
			if (target.TryGetValue(key, out targetValue))
			{
				int merged = this.MergeValues(key, source.Dictionary[key], targetValue);
				target[key] = merged;
			}
			else
			{
				target.Dictionary.Add(key, source.Dictionary[key]);
			}
		}
	}	
	
	
	private List<string> FindKeysStartingWith(string prefix)
	{
		List<string> result = this.EntriesSynced.Dictionary.Keys.ToList().FindAll(candidate => candidate.StartsWith(prefix));
		List<string> keysFromLocal = this.EntriesLocal.Dictionary.Keys.ToList().FindAll(candidate => candidate.StartsWith(prefix));
		
		// A key present in both layers appears twice, so SetZeroAllThatStartsWith calls SetZero on
		// it twice.
		result.AddRange(keysFromLocal);
		
		return result;
	}

	public enum MergePolicy
	{
		NONE,
		MIN,
		MAX
	}
}
