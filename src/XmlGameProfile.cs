/*
 * Extends the base profile with two progress dictionaries, "game" and "stats", created on first
 * use. Each is fetched from Progress, or added there under the player's nickname when absent. On
 * first access each dictionary gets the policies from GetPolicies, which adds MAX keys to those
 * the base returns. The instance and its policies are then cached.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;

#pragma warning disable 1591

[XmlDynamicType]
[ProtoBuf.ProtoContract(Name = @"x")]
[XmlTypeAttribute("GameProfile")]
public class XmlGameProfile : Magic.Game.Common.Profile.XmlProfile
{
	[XmlIgnore]
	private XmlDictServerSync _gameProgress;

	public XmlGameProfile()
	{
	}

	[XmlIgnore]
	public XmlDictServerSync GameProgress
	{
		get
		{
			if (_gameProgress == null)
			{
				XmlDictServerSync serverSyncDictionary = Progress.Get("game");

				if (serverSyncDictionary == null)
				{
					serverSyncDictionary = Progress.Add("game", Player.Nickname, null);
				}
				_gameProgress = serverSyncDictionary;
				_gameProgress.SetPolicies(GetPolicies("game"));
			}

			return _gameProgress;
		}
	}

	public override Dictionary<string, XmlDictServerSync.MergePolicy> GetPolicies(string id)
	{
		Dictionary<string, XmlDictServerSync.MergePolicy> policies = base.GetPolicies(id);

		switch (id)
		{
			case "game":
				// Dictionary.Add throws if the base map already holds this key. Ids other than
				// these two get only the base policies.
				policies.Add("xpbid", XmlDictServerSync.MergePolicy.MAX);
				policies.Add("xpbts", XmlDictServerSync.MergePolicy.MAX);
				break;

			case "stats":
				policies.Add("topSpd", XmlDictServerSync.MergePolicy.MAX);
				policies.Add("maxjump", XmlDictServerSync.MergePolicy.MAX);
				break;
		}

		return policies;
	}


	[XmlIgnore]
	private XmlDictServerSync _stats;
	[XmlIgnore]
	public XmlDictServerSync Stats
	{
		get
		{
			if (_stats == null)
			{
				XmlDictServerSync serverSyncDictionary = Progress.Get("stats");

				if (serverSyncDictionary == null)
				{
					serverSyncDictionary = Progress.Add("stats", Player.Nickname, null);
				}
				_stats = serverSyncDictionary;
				_stats.SetPolicies(GetPolicies("stats"));
			}

			return _stats;
		}
	}
}
