/*
 * Declares an empty base state for ghost training and the game's offline profile type, which keeps
 * training ghosts in a list that serializes to both protobuf and XML. Lookup, removal and
 * replacement all match on track, weather and game mode, and act on the first match.
 * GetTrainingGhostForRacing picks a profile by the current nickname from the manager's profile
 * list, falls back to the current profile, and searches it and then the current profile for a
 * ghost.
 */
using System;
using System.Collections.Generic;
using Magic.Game.Common.User;
using System.Xml.Serialization;
using ProtoBuf;
using System.Linq;
using Magic.Game.Common.Profile;
using Utilities;

public class StateGameRaceGhostTraining : State
{
	public StateGameRaceGhostTraining() { }
}


[ProtoContract(Name = @"l")]
[XmlType(TypeName = "GameOfflineProfile")]
[XmlDynamicType]
public class XmlGameOfflineProfile : XmlOfflineProfile
{
	[ProtoContract]
	public class GhostDataPair
	{
		[ProtoMember(1)]
		[XmlAttribute]
		public string Data;
		[ProtoMember(2)]
		[XmlAttribute]
		public GameMode GameMode;
		/// <summary>
		/// The ProtoMember numbers do not follow field order (Time is 5); they are the wire keys,
		/// so they must stay as they are.
		/// </summary>
		[ProtoMember(5)]
		[XmlAttribute]
		public int Time;
		[ProtoMember(3)]
		[XmlAttribute]
		public string Track;
		[ProtoMember(4)]
		[XmlAttribute]
		public Weather Weather;

		public GhostDataPair() { }
	}

	[XmlArray]
	[ProtoMember(1)]
	public List<GhostDataPair> TrainingGhosts = new List<GhostDataPair>();

	public XmlGameOfflineProfile() { }

	public GhostDataPair GetTrainingGhost(string track, Weather weather, GameMode gameMode)
	{
		// Returns the first matching entry, or null when nothing matches.
		return TrainingGhosts.FirstOrDefault(it => it.Track == track && it.Weather == weather
			&& it.GameMode == gameMode);
	}
	/// <summary>
	/// Prefers the profile whose nickname matches the current one. A default profile is used only
	/// while the current profile is also default; otherwise the current profile is used. noGhostFound
	/// is true only when no ghost is found in either profile.
	/// </summary>
	public static GhostDataPair GetTrainingGhostForRacing(string track, Weather weather, GameMode gameMode, out bool noGhostFound)
	{
		noGhostFound = false;
		var uc = (XmlGameUserConfig)State.FetchOrCreate<UserConfigManager>().Config;
		XmlOfflineProfile currentProfile = State.FetchOrCreate<OfflineProfileManager>().CurrentProfile;
		var nickname = currentProfile.Nickname;
		// The first profile whose nickname equals the current one exactly, case-sensitively, is
		// taken.
		XmlOfflineProfile matchingProfile = State.FetchOrCreate<OfflineProfileManager>().Config.ProfilList.FirstOrDefault(it => it.Nickname.Equals(nickname));
		// For example, with a current non-default profile whose nickname also belongs to a default
		// profile, the current profile is searched instead.
		if (matchingProfile == null || (matchingProfile.IsDefaultProfile && !currentProfile.IsDefaultProfile)) {
			AppGlobals.LogCategory(LogCat.GAMEPLAY, "online user wants to load ghost from defaultProfile, use current profile instead");
			matchingProfile = currentProfile;
		}
		
		GhostDataPair returnDataPair = getGhostDataPair(matchingProfile, track, weather, gameMode);

		// The second search runs only when the first one looked at a different profile.
		if (returnDataPair == null && currentProfile != matchingProfile) {
			returnDataPair = getGhostDataPair(currentProfile, track, weather, gameMode);
		}

		if (returnDataPair != null) {
			AppGlobals.LogCategory(LogCat.GAMEPLAY, "returning a training ghost");
			return returnDataPair;
		} else {
			noGhostFound = true;
		}
		return null;
	}

	private static GhostDataPair getGhostDataPair(XmlOfflineProfile matchingProfile, string track, Weather weather, GameMode gameMode)
	{
		if (matchingProfile != null) {
			AppGlobals.LogCategory(LogCat.GAMEPLAY, "try get training ghost in offline profile of user " + matchingProfile.Nickname);
			// A profile that is not an XmlGameOfflineProfile has no ghost list and yields null.
			XmlGameOfflineProfile profile = matchingProfile as XmlGameOfflineProfile;
			if (profile != null) {
				AppGlobals.LogCategory(LogCat.GAMEPLAY, "ghost profile " + profile.Nickname + " is valid");
				GhostDataPair ghost = profile.GetTrainingGhost(track, weather, gameMode);
				if (ghost != null) {
					AppGlobals.LogCategory(LogCat.GAMEPLAY, "returning a training ghost");
					return ghost;
				}
			}
		}
		return null;
	}

	public void RemoveTrainingGhost(string track, Weather weather, GameMode gameMode)
	{
		GhostDataPair existing = TrainingGhosts.FirstOrDefault(it => it.Track == track && it.Weather == weather
			&& it.GameMode == gameMode);
		if (existing != null) {
			// Only the first matching entry is removed.
			TrainingGhosts.Remove(existing);
		}
	}

	/// <summary>
	/// Updates Data and Time on an existing entry with the same key; otherwise it adds the given
	/// pair instance itself. This keeps one entry per key when all additions go through here.
	/// </summary>
	public void SetTrainingGhost(GhostDataPair pair)
	{
		GhostDataPair existing = TrainingGhosts.FirstOrDefault(it => it.Track == pair.Track && it.Weather == pair.Weather
			&& it.GameMode == pair.GameMode);
		if (existing != null) {
			existing.Data = pair.Data;
			existing.Time = pair.Time;
		} else {
			TrainingGhosts.Add(pair);
		}
	}
}
