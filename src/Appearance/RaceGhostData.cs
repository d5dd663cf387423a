/*
 * Holds a recorded ghost race as a list of per-lap records, a timestamp, the game mode stored as
 * an int, and the race settings, and is serialized with protobuf through the RaceData base. At
 * runtime the settings live in decodedSettings, and the encodeData and decodeData overrides copy
 * them to and from the serialized encodedSettings string. TryLoad builds an instance from a string
 * and, for data below Version 2 outside MINIMODE_TIMEATTACK, rewrites the first lap's checkpoint
 * list in place through adjustGhost. The remaining methods sum or take maxima over all laps.
 */
using System;
using System.Collections.Generic;
using Magic.Game.Common.User;
using Game;
using Racing;
using Utilities;
using ProtoBuf;
using UnityEngine;

namespace Appearance
{
	[ProtoContract]
	public class RaceGhostData : RaceData
	{
		[ObfuscatorSkipType]
		public enum DeviceTypes
		{
			DEFAULT,
			IPHONE,
			ANDROID
		}
		/// <summary>
		/// The ProtoMember numbers are the protobuf wire keys, so changing them stops stored ghosts
		/// from reading back into the right fields.
		/// </summary>
		[ProtoMember(1)]
		public List<RaceLapData> raceData = new List<RaceLapData>();
		[ProtoMember(2)]
		public int timestamp;
		/// <summary>
		/// Kept as an int so the enum is serialized as its numeric value; GameModeValue casts it
		/// back.
		/// </summary>
		[ProtoMember(3)]
		private readonly int gameModeAsInt;
		[ProtoMember(4)]
		private string encodedSettings;
		/// <summary>
		/// This field has no ProtoMember, so it is not serialized itself; only encodedSettings,
		/// filled by encodeData, reaches the serialized data.
		/// </summary>
		public RaceKey decodedSettings;
		public RaceGhostData()
		{
		}
		public RaceGhostData(RaceData.DataType type, int credit, ReplayHeader header, AvatarAppearance appearance, RaceKey gameSettings, GameMode gameMode) : base(type, credit, header, appearance)
		{
			// SetSettings stores a new RaceKey built from gameSettings, not the caller's instance.
			this.SetSettings(gameSettings);
			this.gameModeAsInt = (int)gameMode;
		}
		public RaceLapData FirstLap
		{
			get
			{
				// An empty lap list gives null after a debug log, so callers must check the
				// result.
				if (this.raceData.Count == 0)
				{
					AppGlobals.LogDebug("no racedata inside the ghostdata", null);
					return null;
				}
				return this.raceData[0];
			}
		}
		public GameMode GameModeValue
		{
			get
			{
				return (GameMode)this.gameModeAsInt;
			}
		}
		public RaceKey Settings
		{
			get
			{
				return this.decodedSettings;
			}
		}
		public void SetSettings(RaceKey settings)
		{
			this.decodedSettings = new RaceKey(settings);
		}
		protected override void encodeData()
		{
			this.encodedSettings = RaceKey.encodeSettings(this.decodedSettings);
		}
		protected override void decodeData()
		{
			this.decodedSettings = RaceKey.decodeSettings(this.encodedSettings);
		}
		public override string CreateSerializedString()
		{
			string compressedString = base.CreateSerializedString();
			// The logged size is the string's character count divided by 1024.
			AppGlobals.TraceCategory(LogCat.PHYSICS, "RaceGameData size=" + compressedString.Length / 1024f + "kB", null);
			return compressedString;
		}
		public override string ToString()
		{
			string text = base.ToString();
			foreach (RaceLapData current in this.raceData)
			{
				text += current.ToString();
			}
			return text;
		}
		public static bool TryLoad(string data, out RaceGhostData ghostData)
		{
			ghostData = RaceData.CreateFromString<RaceGhostData>(data);
			if (ghostData != null)
			{
				// Only older data is adjusted, and time-attack mini-mode ghosts are left as
				// loaded; TryLoad still returns true either way.
				if (ghostData.Version < 2 && ghostData.GameModeValue != GameMode.MINIMODE_TIMEATTACK)
				{
					RaceGhostData.adjustGhost(ghostData);
				}
				return true;
			}
			return false;
		}
		/// <summary>
		/// Acts only when the first lap has fewer than 6 checkpoints, shifting entries and
		/// inserting derived ones for five track names matched case-sensitively; other tracks are
		/// left unchanged. For "Bcr", [a,b,c,d,e] becomes [a,b,c-9000,c,d,e]. For "Vdi", [a,b,c,d]
		/// becomes [a-15000,a,b-20000,b,c,d]. For "Schl", [a,b,c,d] becomes
		/// [a,b,c-23000,c-11000,c,d]. The "Bcr", "Whm" and "Soc" branches read index 4 and the
		/// others read index 3, so they need at least 5 and 4 entries respectively.
		/// </summary>
		public static void adjustGhost(RaceGhostData ghostData)
		{
			AppGlobals.LogCategory(LogCat.GAMEPLAY, "ghostdata version: " + ghostData.Version);
			string track;
			List<int> checkPointList = ghostData.raceData[0].checkPointList;
			if (checkPointList.Count >= 6)
			{
				return;
			}
			track = ghostData.Settings.track;
			AppGlobals.LogCategory(LogCat.GAMEPLAY, "ghostdata track: " + track);
			if (track.Equals("Bcr"))
			{
				checkPointList.Add(checkPointList[4]);
				checkPointList[4] = checkPointList[3];
				checkPointList[3] = checkPointList[2];
				checkPointList[2] = checkPointList[2] - 9000;
				return;
			}
			if (track.Equals("Vdi"))
			{
				checkPointList.Add(checkPointList[2]);
				checkPointList.Add(checkPointList[3]);
				checkPointList[3] = checkPointList[1];
				checkPointList[2] = checkPointList[1] - 20000;
				checkPointList[1] = checkPointList[0];
				checkPointList[0] = checkPointList[0] - 15000;
				return;
			}
			if (track.Equals("Whm"))
			{
				checkPointList.Add(checkPointList[4]);
				checkPointList[4] = checkPointList[3];
				checkPointList[3] = checkPointList[2];
				checkPointList[2] = checkPointList[2] - 14000;
				return;
			}
			if (track.Equals("Soc"))
			{
				checkPointList.Add(checkPointList[4]);
				checkPointList[4] = checkPointList[3];
				checkPointList[3] = checkPointList[2];
				checkPointList[2] = checkPointList[2] - 11000;
				return;
			}
			if (track.Equals("Schl"))
			{
				checkPointList.Add(checkPointList[2]);
				checkPointList.Add(checkPointList[3]);
				checkPointList[3] = checkPointList[2] - 11000;
				checkPointList[2] = checkPointList[2] - 23000;
			}
		}
		public int TotalCrashes()
		{
			int total = 0;
			foreach (RaceLapData current in this.raceData)
			{
				total += current.crashCounter;
			}
			return total;
		}
		public int TotalFinalTime()
		{
			int total = 0;
			foreach (RaceLapData current in this.raceData)
			{
				// StateGameRaceStartReplay uses this sum as the rank time when no RankInfo is
				// supplied.
				total += current.finalTime;
			}
			return total;
		}
		public int MaxJumpDistance()
		{
			int max = 0;
			foreach (RaceLapData current in this.raceData)
			{
				// Laps with a value of 300000 or more are skipped; the result is 0 when the list
				// is empty or no lap qualifies.
				if (current.maxJumpDistance < 300000 && max < current.maxJumpDistance)
				{
					max = current.maxJumpDistance;
				}
			}
			return max;
		}
		public int MaxSpeed()
		{
			int max = 0;
			foreach (RaceLapData current in this.raceData)
			{
				// Same rule as MaxJumpDistance, with laps of 84000 or more skipped.
				if (current.maxSpeed < 84000 && max < current.maxSpeed)
				{
					max = current.maxSpeed;
				}
			}
			return max;
		}
		public int TotalDistance()
		{
			int total = 0;
			foreach (RaceLapData current in this.raceData)
			{
				total += current.distance;
			}
			return total;
		}
		/// <summary>
		/// Gives true for an empty lap list, because the loop then finds no unfinished lap.
		/// </summary>
		public bool AllLapsFinished()
		{
			foreach (RaceLapData current in this.raceData)
			{
				if (current.finalTime <= 0)
				{
					return false;
				}
			}
			return true;
		}
	}
}
