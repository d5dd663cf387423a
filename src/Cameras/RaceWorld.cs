/*
 * Runs one race on one track. It holds the skiers, the fixed-step race clock, the track physics,
 * the lane curves and flags, and the camera rig. The calls go in this order: construct;
 * InitPhysicTrack loads the lane curves and flags; InitWorld binds the scene root, camera object
 * and crash map; CreateSkier places skiers on lanes; StartSkiers sets the race running; Update
 * runs once per render frame. Update adds render time to RaceTime, runs whole clock steps through
 * AdvanceFrame, and passes the leftover fraction as a blend to the skiers and the camera.
 * gotoSnapShot rewinds every skier to a stored frame, and Reset removes the skiers and the camera
 * rig.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Magic.Game.Common.User;
using Utilities;
using Splines;
using f;
using Geometry;
using Appearance;
using Game;
using J;

namespace Cameras
{
	public class RaceWorld /*: IGameRaceWorld*/
	{
		/// <summary>
		/// InitWorld fills this from the track's checkpoint values, and CreateSkier hands it to
		/// each skier as its CheckpointTimes.
		/// </summary>
		public System.Collections.Generic.List<double> checkpoints = new System.Collections.Generic.List<double>();
		protected const float MaxScale = 100f;
		protected const float MinScale = 1f;
		/// <summary>
		/// Found by LoadCrashMap during InitWorld and given to every skier that CreateSkier builds.
		/// </summary>
		public FeatureMap CrashMap;
		/// <summary>
		/// Race position in render seconds. Update compares it with the clock's simulated time to
		/// decide how many fixed steps to run. Reset sets it to -1.
		/// </summary>
		public double RaceTime;
		/// <summary>
		/// Delta of the last running frame, after the stepper override and the maxFrameDelta cap.
		/// While the race is not running, Update reuses this old value.
		/// </summary>
		public double FrameDeltaTime;
		public FinishCurveSet FinishCurves;
		public Game.EndPositionSet EndPositions;
		public UnityEngine.GameObject CameraObject;
		/// <summary>
		/// Set by LoadGroundMap and given to each new skier as its ScoreMap.
		/// </summary>
		public FeatureMap GroundMap;
		public bool IsWorldInitialized;
		/// <summary>
		/// The track's spline start position kept to two decimals: InitWorld multiplies by 100,
		/// passes the result through MathUtil.Floor and divides by 100.
		/// </summary>
		public double SplineStartPos;
		public double maxFrameDelta = 0.1;
		private XmlGameUserConfig userConfig;
		/// <summary>
		/// Index in the skier list. CreateSkier sets it for a live skier, and SelectNextSkier
		/// overwrites it with the new camera skier's index.
		/// </summary>
		private int liveSkierIndex;
		/// <summary>
		/// A field initializer, so it is fetched before the constructor body runs.
		/// </summary>
		private global::ModeGameRace modeGameRace = State.FetchOrCreate<global::ModeGameRace>();
		private Magic.Game.Common.User.GameMode gameMode;
		private PhysicFlags physicFlags;
		private TrackCurve trackCurve;
		private CameraRig cameraRig;
		private UnityEngine.GameObject worldRoot;
		/// <summary>
		/// While true, AdvanceFrame and UpdateCamera leave the rig alone. DetachCamera sets it, and
		/// creating a live skier clears it.
		/// </summary>
		private bool cameraDetached;
		private string trackName;
		private FrameStepper frameStepper;
		private SkierPhysic camSkier;//currently followed skier

		public SkierPhysic getCamSkier()//define the get function over the private camSkier field
		{
                                return this.camSkier;
		}

		protected void setCamSkier(SkierPhysic skier)//define the set function over the private camSkier field
		{
                               this.camSkier = skier;
		}

		private SkierPhysic liveSkier;//skier of the current mode, used for steering and ghost recording etc.

		public SkierPhysic getLiveSkier()//define the get function over the private liveSkier field
		{
                            return this.liveSkier;
		}

		protected void setLiveSkier(SkierPhysic skier)//define the set function over the private liveSkier field
		{
                                this.liveSkier = skier;
		}

		public int GetLiveSkierIndex()
		{
			return liveSkierIndex;
		}
		private bool isRunning;
		public bool IsRunning()
		{
			return isRunning;
		}
		protected void SetRunning(bool running)
		{
			isRunning = running;
		}
		private TrackPhysics trackPhysics;
		public TrackPhysics GetTrackPhysics()
		{
			return trackPhysics;
		}
		protected void SetTrackPhysics(TrackPhysics physics)
		{
			trackPhysics = physics;
		}
		private System.Collections.Generic.List<SkierPhysic> skiers;
		public System.Collections.Generic.List<SkierPhysic> GetSkiers()
		{
		return skiers;
		}
		protected void SetSkiers(System.Collections.Generic.List<SkierPhysic> skierList)
		{
		skiers = skierList;
		}
		private J.RaceClock raceClock;
		public J.RaceClock GetRaceClock()
		{
			return raceClock;
		}
		protected void SetRaceClock(J.RaceClock clock)
		{
			raceClock = clock;
		}
		/// <summary>
		/// Sets up only the clock, the stepper and the config. Track physics, lane curves and the
		/// scene are loaded later by InitPhysicTrack and InitWorld.
		/// </summary>
		public RaceWorld(string name, Magic.Game.Common.User.GameMode mode)
		{
			trackName = name;
			gameMode = mode;
			SetSkiers(new System.Collections.Generic.List<SkierPhysic>());
			SetRaceClock(new J.FixedClock(30d));
			GetRaceClock().InitWorld();
			frameStepper = new FrameStepper(0.02f, 0.1f);
			frameStepper.StepNormally();
			// Throws InvalidCastException if the config manager holds any other config type.
			userConfig = (XmlGameUserConfig)State.FetchOrCreate<UserConfigManager>().Config;
		}
		/// <summary>
		/// Returns the new skier's index in the skier list, or -1 when the ghost data does not fit,
		/// the lane data is not loaded, or the lane index is out of range. It needs InitPhysicTrack
		/// for the curves, flags and end positions, and InitWorld for CameraObject and worldRoot.
		/// </summary>
		public int CreateSkier(global::Appearance.RaceGhostData ghostData, bool isGhost)
		{
			// The rig is built lazily because Reset discards it and only InitWorld provides
			// CameraObject.
			if (cameraRig == null)
			{
				cameraRig = new CameraRig(CameraObject);
			}
			ModeGameRace modeGameRace = State.FetchOrCreate<global::ModeGameRace>();
			string currentTrackName = modeGameRace.CurrentTrackName;
			Magic.Game.Common.User.Weather currentWeather = modeGameRace.CurrentWeather;
			global::Game.RaceKey settings = ghostData.Settings;
			// A ghost must match the current mode, track and weather. Live skiers skip this check.
			if (isGhost && !settings.Matches(gameMode, currentTrackName, currentWeather))
			{
				AppGlobals.LogError("CreateSkier: ghost could not be created, invalid ski data", null);
				return -1;
			}
			string skierName = isGhost ? "SkierGhost_" : "SkierLive_";
			// The suffix is the list count before adding, so the third ghost is named
			// "SkierGhost_2".
			skierName += GetSkiers().Count;
			bool isOnlyLine = false;
			// Outside replays, a ghost with the ghost hidden but its line shown is created as a
			// line only. Update then turns its ghost off every frame.
			if (isGhost && !modeGameRace.IsReplay && !userConfig.ShowGhost && userConfig.ShowGhostLine)
			{
				isOnlyLine = true;
			}
			XmlAppTrack track = State.FetchOrCreate<global::GameArgumentsBase>().Edition.GetTrack(currentTrackName);
			XmlAppTrackAirfriction[] airFrictions = track.Airfrictions;
			if (trackCurve == null)
			{
				AppGlobals.LogError("mPhysicTrackCurve == null", null);
				return -1;
			}
			if (physicFlags == null)
			{
				AppGlobals.LogError("mPhysicFlags == null", null);
				return -1;
			}
			int laneIdx = ghostData.FirstLap.laneIdx;
			// The lane must exist in both the curve list and the flag list, because both are
			// indexed with it below.
			if (laneIdx < 0 || laneIdx >= trackCurve.Lanes.Count || laneIdx >= physicFlags.Lanes.Count)
			{
				AppGlobals.LogError("invalid lane idx " + laneIdx, null);
				return -1;
			}
			AppGlobals.TraceCategory(LogCat.PHYSICS, "skier " + skierName + " on lane " + laneIdx, null);
			Splines.SplineCurve curve = trackCurve.Lanes[laneIdx];
			LaneFlag laneFlag = physicFlags.Lanes[laneIdx];
			if (curve == null || laneFlag == null)
			{
				AppGlobals.NoOp();
				return -1;
			}
			Game.SkiPlayer player = global::Game.SkiPlayer.CreateWithData(gameMode, GetRaceClock(), modeGameRace.RaceInfo, false, currentTrackName, curve);
			double startSpeed = f.MathUtil.Floor(track.StartSpeed * 100.0) / 100.0;
			AppGlobals.TraceCategory(LogCat.PHYSICS, "startspeed = " + startSpeed, null);
			SkierPhysic skier = new SkierPhysic("SkierModel", skierName, GetRaceClock(), ghostData, currentWeather, player, this, isGhost, isOnlyLine, airFrictions, false, startSpeed);
			// Quality must be configured before Load, which receives the same ghost flag.
			ConfigureSkierQuality(skier, isGhost);
			skier.Load(isGhost);
			skier.BaseInstance.transform.parent = worldRoot.transform;
			skier.splineTrack = curve;
			skier.GetData().CrashMap = CrashMap;
			skier.GetData().ScoreMap = GroundMap;
			skier.GetData().CheckpointTimes = checkpoints;
			skier.GetData().Flags = laneFlag.Gates;
			skier.GetData().ZoneList = EndPositions.GetZones(laneIdx);
			skier.GetData().SetCurrentState(global::Game.SkiPlayer.RunState.Running);
			// Beaming to the start and then simulating with zero time and blend 1 puts the model
			// in its start pose. Crash handling starts off and is enabled later only for the
			// camera skier.
			skier.BeamToStart();
			skier.Simulate(0.0, 1.0, false);
			skier.GetData().OnCrashStateChanged(false);
			// The count before Add is the new skier's index. It picks the line colour by list
			// position, not by lane.
			int count = GetSkiers().Count;
			GetSkiers().Add(skier);
			skier.SetLineColor(GetLaneColor(count));
			skier.ghostOffsetFrames = 0;
			if (isGhost && !modeGameRace.IsReplay)
			{
				int offsetFrames = userConfig.GhostOffset;
				if (offsetFrames > 0)
				{
					// For example, a GhostOffset of 60 gives 60 × 0.0333 = 1.998, which the cast
					// truncates to 1. Any offset up to 30 truncates to 0 and leaves
					// ghostOffsetFrames at 0.
					offsetFrames = (int)(offsetFrames * 0.0333f);
					if (offsetFrames > 0)
					{
						skier.ghostOffsetFrames = offsetFrames;
					}
				}
			}

			// A live skier becomes both the camera skier and the live skier, replacing any earlier
			// ones. Outside replays its line is fully transparent.
			if (!isGhost)
			{
				if (!modeGameRace.IsReplay)
				{
				skier.SetLineColor(new UnityEngine.Color(0f, 0f, 0f, 0f));
				}
				setCamSkier(skier);
				liveSkierIndex = count;
				setLiveSkier(skier);
				cameraRig.SetSkier(getCamSkier());
				cameraRig.TrySelectCamera(CameraRig.CameraType.CAM_THIRD_PERSON);
				cameraRig.IsPaused = false;
				// FindLaneObject tries the lane-numbered name, for example "StartHutCam1" for lane
				// 1. Without a match the rig keeps its current start camera.
				UnityEngine.GameObject startHutCam = RaceWorld.FindLaneObject("StartHutCam", laneIdx);
				if (startHutCam != null)
				{
					cameraRig.SetFixedStartCamTransform(startHutCam.transform);
				}
				cameraDetached = false;
				getCamSkier().GetData().OnCrashStateChanged(true);
			}
			return count;
		}
		public void ResetRace()
		{
			Reset();
			GetRaceClock().Reset();
		}
		/// <summary>
		/// For lane 0 it first tries the bare name and then its lowercase form. Every lane then
		/// tries the name with the lane number appended, for example lane 2 gives "StartHutCam2"
		/// and then "starthutcam2". Returns null when nothing matches.
		/// </summary>
		public static UnityEngine.GameObject FindLaneObject(string name, int lane)
		{
			if (lane == 0)
			{
				UnityEngine.GameObject gameObject = UnityEngine.GameObject.Find(name);
				if (gameObject == null)
				{
					gameObject = UnityEngine.GameObject.Find(name.ToLower());
				}
				if (gameObject != null)
				{
					return gameObject;
				}
			}
			name += lane;
			UnityEngine.GameObject laneObject = UnityEngine.GameObject.Find(name);
			if (laneObject != null)
			{
				return laneObject;
			}
			return UnityEngine.GameObject.Find(name.ToLower());
		}
		public int GetLaneCount()
		{
			// Returns 0 until InitPhysicTrack has loaded the curves.
			if (trackCurve == null)
			{
				return 0;
			}
			return trackCurve.Lanes.Count;
		}
		public CameraRig GetCameraRig()
		{
			return cameraRig;
		}
		/// <summary>
		/// Rewinds only when no skier's crash timer runs and none would be crashing at the target
		/// snapshot. The first skier with a running crash timer returns true without rewinding
		/// anyone, and the first crashing one returns false with nothing changed.
		/// </summary>
		public bool gotoSnapShot(int targetSnapShot)
		{
			foreach (SkierPhysic skier in GetSkiers())
			{
				if (skier.IsCrashTimerRunning())
				{
					return true;
				}
				if (skier.GetSnapShotStatus(targetSnapShot) == SkierBase.SkierStatus.CRASHING)
				{
					return false;
				}
			}
			foreach (SkierPhysic current in GetSkiers())
			{
				// Each skier is rewound, then simulated with zero time so its model shows the
				// restored frame.
				current.gotoSnapShot(targetSnapShot);
				current.Simulate(0.0, 1.0, false);
			}
			// Outside replays, the live skier drops its data after the snapshot and the clock
			// takes over the live skier's frame, so the race continues from there. A live skier
			// must exist.
			if (!modeGameRace.IsReplay)
			{
				getLiveSkier().removeData();
				GetRaceClock().Frame = getLiveSkier().currentFrame;
				modeGameRace.LiveControls.ResetInitialSent();
			}
			State.FetchOrCreate<global::Hud>().RefreshRaceState();
			this.RaceTime = GetRaceClock().SimulatedTime();
			// A rewind to frame 0 sets RaceTime to -1, the same value Reset sets. In Update,
			// (RaceTime - 0) stays below one step for about a second of render time, so no step
			// runs until then.
			if (this.RaceTime == 0.0)
			{
				this.RaceTime -= 1.0;
				cameraRig.FreezeDesktopCam();
			}
			UpdateCamera(0f, (float)this.RaceTime);
			return true;
		}
		public void SetGhostTargets()
		{
			// Nothing happens with a single skier or without a camera skier. Every other skier's
			// GhostAlphaBlender components then fade toward the camera skier's rig.
			if (getCamSkier() != null && GetSkiers().Count > 1)
			{
				foreach (SkierPhysic current in GetSkiers())
				{
					if (current != getCamSkier())
					{
						GhostAlphaBlender[] blenders = current.BaseInstance.GetComponentsInChildren<GhostAlphaBlender>();
						if (blenders != null)
						{
							for (int i = 0; i < blenders.Length; i++)
							{
								GhostAlphaBlender ghostAlphaBlender = blenders[i];
								ghostAlphaBlender.Target = getCamSkier().SkierRig.transform;
							}
						}
					}
				}
			}
		}
		public void InitPhysicTrack()
		{
			Utilities.AppGlobals.TraceCategory(LogCat.PHYSICS, "GameRaceWorld.InitPhysicTrack: Initialized PhysicManager.", null);
			// A failed track physics load is tolerated: the field goes back to null and InitWorld
			// builds a replacement. A failed curve or flag load aborts the race and leaves the
			// later fields unset.
			SetTrackPhysics(new TrackPhysics(GetRaceClock(), trackName, false));
			bool loaded = GetTrackPhysics().Load(UnityEngine.Application.isEditor);
			if (!loaded)
			{
				SetTrackPhysics(null);
			}
			else
			{
				GetTrackPhysics().DisableTestLayers();
			}
			trackCurve = new TrackCurve(trackName);
			loaded = trackCurve.Load();
			if (!loaded)
			{
				Utilities.AppGlobals.LogError("Init track curve failed.", null);
				modeGameRace.AbortRace();
				return;
			}
			physicFlags = new PhysicFlags(GetRaceClock(), trackName, trackCurve.Lanes, false);
			loaded = physicFlags.Load();
			if (!loaded)
			{
				Utilities.AppGlobals.LogError("Init flags failed.", null);
				modeGameRace.AbortRace();
				return;
			}
			FinishCurves = new FinishCurveSet();
			FinishCurves.Load();
			EndPositions = new Game.EndPositionSet();
			EndPositions.Load();
			// Only warns, per lane, when a lane has neither end zones nor a finish curve.
			for (int i = 0; i < trackCurve.Lanes.Count; i++)
			{
				if (EndPositions.GetZones(i) == null && FinishCurves.GetCurve(i) == null)
				{
					Utilities.AppGlobals.TraceWarningMessage("neither EndPosition nor FinishCurves specified for lane " + i, null);
				}
			}
		}
		public void InitWorld(UnityEngine.GameObject root)
		{
			// worldRoot must be set before CreateSkier, which parents each skier model under it.
			worldRoot = root;
			Utilities.AppGlobals.TraceCategory(LogCat.PHYSICS, "GameRaceWorld.InitWorld: Initialized PhysicTrack.", null);
			if (GetTrackPhysics() == null)
			{
				Utilities.AppGlobals.TraceWarningCategory(LogCat.PHYSICS, "trackphysics is null, creating new trackphysics", null);
				SetTrackPhysics(new TrackPhysics(GetRaceClock(), trackName, false));
				GetTrackPhysics().Load(true);
			}
			// The root needs a direct child named "Camera", and its Camera component is enabled
			// here.
			CameraObject = root.transform.Find("Camera").gameObject;
			CameraObject.GetComponentInChildren<UnityEngine.Camera>().enabled = true;
			SplineStartPos = 0.0;
			XmlAppTrack track = State.FetchOrCreate<GameArgumentsBase>().Edition.GetTrack(trackName);
			if (track != null)
			{
				SplineStartPos = f.MathUtil.Floor(track.SplineStartPos * 100.0) / 100.0;
				AppGlobals.TraceCategory(LogCat.PHYSICS, "SplineStartPos = " + SplineStartPos, null);
				for (int i = 0; i <= track.Checkpoints.Length - 1; i++)
				{
					checkpoints.Add(track.Checkpoints[i]);
				}
			}
			// A missing crash map aborts the race unless the runtime flag CrashFlags.aiF is
			// enabled. In that case IsWorldInitialized is still set.
			if (!LoadCrashMap())
			{
				Utilities.AppGlobals.LogError("Init crash map failed.", null);
				if (!Utilities.AppGlobals.IsRuntimeFlagEnabled(CrashFlags.aiF))
				{
					modeGameRace.AbortRace();
					return;
				}
			}
			IsWorldInitialized = true;
		}
		public void ApplyGhostTargets()
		{
			SetGhostTargets();
		}
		public void RefreshSkiers()
		{
			foreach (SkierPhysic current in GetSkiers())
			{
				if (current != null)
				{
					current.ResetPhysics();
				}
			}
		}
		public void Reset()
		{
			// Each skier is cleaned up before the list is cleared. The rig is dropped, so the next
			// CreateSkier builds a new one from CameraObject.
			foreach (SkierPhysic current in GetSkiers())
			{
				current.Cleanup();
				current.currentFrame = 0;
			}
			GetSkiers().Clear();
			setCamSkier(null);
			setLiveSkier(null);
			RaceTime = -1.0;
			GetRaceClock().Frame = 0;
			GetRaceClock().Reset();
			if (GetTrackPhysics() != null)
			{
				GetTrackPhysics().DisableTestLayers();
			}
			if (cameraRig != null)
			{
				cameraRig.SetSkier(null);
				cameraRig.DestroyTrigger();
				cameraRig = null;
			}
			SetRunning(false);
		}
		public void ResetSkiers()
		{
			foreach (SkierPhysic current in GetSkiers())
			{
				current.Reset();
			}
		}
		public void SetCameraLocked(bool locked)
		{
			// Locking unpauses the rig and forces an immediate update with zero blend, delta and
			// time.
			cameraRig.SetPaused(!locked);
			if (locked)
			{
				cameraRig.UpdateCamera(0f, 0f, 0f);
			}
		}
		public void SetLiveSkierCredit(int credit)
		{
			if (getLiveSkier() != null)
			{
				getLiveSkier().SetCredit(credit);
			}
		}
		public void SelectNextSkier()
		{
			// FindIndex returns -1 when the camera skier is not in the list, which wraps to 0.
			// With three skiers and the camera on index 2, the index goes to 3 and wraps to 0.
			// Only the index changes; getLiveSkier keeps the skier set by CreateSkier.
			int index = GetSkiers().FindIndex(new System.Predicate<SkierPhysic>(IsCamSkier));
			index++;
			index = ((index < GetSkiers().Count) ? index : 0);
			liveSkierIndex = index;
			SwitchCamSkier(GetSkiers()[index]);
		}
		public void ConfigureSkierQuality(SkierBase skier, bool isGhost)
		{
		   // Ghosts are attached to the track and use ghost quality. The config is read on every
		   // call, so changed quality settings apply to the next switch.
		   skier.IsTrackAttached = isGhost;
		   if (isGhost)
		   {
				skier.Quality = ((XmlGameUserConfig)State.FetchOrCreate<UserConfigManager>().Config).SkierGhostQuality;
		   }
		   else
		   {
		   skier.Quality = ((XmlGameUserConfig)State.FetchOrCreate<UserConfigManager>().Config).SkierQuality;
		   }
		}
		public void StartSkiers()
		{
			SetRunning(true);
			foreach (SkierPhysic current in GetSkiers())
			{
				// Only skiers that have not reached STARTANIMATION are started, so calling this twice
				// does not restart anyone.
				if (current.GetStatus() < SkierBase.SkierStatus.STARTANIMATION)
				{
					current.Start();
				}
			}
		}
		protected void AdvanceFrame()
		{
			// All skiers read settings and advance their frame before the clock frame and any
			// Tick, so every Tick sees the same frame count.
			foreach (SkierPhysic current in GetSkiers())
			{
				current.ReadSettings();
				current.currentFrame++;
			}
			GetRaceClock().Frame++;
			foreach (SkierPhysic current2 in GetSkiers())
			{
				current2.Tick();
			}
			if (cameraDetached)
			{
				return;
			}
			// The rig gets one clock step's duration per advanced frame.
			cameraRig.UpdateTargets((float)GetRaceClock().StepDuration());
		}
		public void DetachCamera()
		{
			cameraDetached = true;
			cameraRig.SetSkier(null);
		}
		public void RecordReplayEnd()
		{
			if (modeGameRace.IsReplay)
			{
				return;
			}
			// Only the first call records the end frame, when the value is still 0 or less. Update
			// later uses it to stop the replay.
			if (getLiveSkier().Race.FirstLap.maxFrameForReplay <= 0)
			{
				getLiveSkier().Race.FirstLap.maxFrameForReplay = GetRaceClock().Frame;
			}
		}
		/// <summary>
		/// In MINIMODE_EXTREME the cycle that skips the replay cameras is blocked; the cycle
		/// through all cameras still works.
		/// </summary>
		public void CycleCamera(bool skipReplayCams)
		{
			if (skipReplayCams)
			{
					if (gameMode != Magic.Game.Common.User.GameMode.MINIMODE_EXTREME)
					{
					cameraRig.CycleCamera(skipReplayCams);
					}
			}
			else
			{
					cameraRig.CycleCamera(skipReplayCams);
			}
		}
		public bool TrySetCameraType(CameraRig.CameraType type)
		{
			return cameraRig.TrySelectCamera(type);
		}
		public void Update()
		{
			if (!IsRunning())
			{
				// Before StartSkiers, skiers are still simulated each frame with blend 1, but the
				// clock does not advance.
				foreach (SkierPhysic current in GetSkiers())
				{
					current.Simulate(FrameDeltaTime, 1.0, false);
				}
				return;
			}
			FrameDeltaTime = UnityEngine.Time.deltaTime;
			if (frameStepper.UseStepperTime)
			{
				FrameDeltaTime = frameStepper.GetDeltaTime();
			}
			// The cap bounds how many AdvanceFrame calls one slow render frame can trigger: at 0.1
			// s and the clock's 1/30 s step, at most about 3.
			if (FrameDeltaTime > maxFrameDelta)
			{
				FrameDeltaTime = maxFrameDelta;
			}
			RaceTime += FrameDeltaTime;
			// Whole clock steps owed since the last stepped frame. With the clock's 1/30 s step and
			// 0.05 s of unstepped time, 1 frame runs now and the remaining 1/60 s becomes a blend
			// of 0.5 below.
			double unsteppedTime = RaceTime - GetRaceClock().SimulatedTime();
			int steps = (int)(unsteppedTime / GetRaceClock().StepDuration());
			for (int i = 0; i < steps; i++)
			{
				AdvanceFrame();
			}
			// Ragdoll stepping is rechecked only on frames that ran at least one step.
			if (steps > 0)
			{
				UpdateFrameStepping();
			}
			// The leftover fraction of a step, clamped to 0–1. Skiers and the camera use it to
			// blend between the last two stepped states.
			float blend = (float)((RaceTime - GetRaceClock().SimulatedTime()) / GetRaceClock().StepDuration());
			blend = Mathf.Clamp01(blend);
			foreach (var current in GetSkiers())
			{
				int maxFrame = current.Race.FirstLap.maxFrameForReplay;
				if (maxFrame > 0)
				{
					// While a recorded run is still playing, the other skiers are hidden beyond
					// MaxLodDistance from the camera skier and shown again inside it. Squared
					// distances are compared, so a MaxLodDistance of 100 means 10000.
					if (current != getCamSkier() && getCamSkier() != null && maxFrame > 0 && maxFrame >= GetRaceClock().Frame)
					{
						Vector3D pos = current.bodyTrail.GetPosition();
						var vector = pos.ToVector3() - getCamSkier().bodyTrail.GetPosition().ToVector3();
						if (!current.isInVisible && vector.sqrMagnitude > current.MaxLodDistance * current.MaxLodDistance)
						{
							current.Hide();
						}
						else if (current.isInVisible && vector.sqrMagnitude < current.MaxLodDistance * current.MaxLodDistance)
						{
							current.Show();
						}
					}
					if (maxFrame < GetRaceClock().Frame)
					{
						current.setGhostOff();
						// Only the end of the replayed run stops the game; a ghost whose
						// recording ends sooner is just switched off.
						if (current == getLiveSkier())
						{
							Time.timeScale = 0f;
						}
					}
				}
				if (current.isOnlyLine)
				{
					current.setGhostOff();
				}
				// Every skier is simulated each frame, including hidden and switched-off ones.
				current.Simulate(FrameDeltaTime, blend, false);
			}
			UpdateCamera(blend, (float)RaceTime);
		}
		public void FinishSkiers()
		{
			foreach (SkierPhysic current in GetSkiers())
			{
				if (current != null)
				{
					current.SelectModel();
				}
			}
		}
		public void StopTimer()
		{
			this.frameStepper.Stop();
		}
		private void UpdateFrameStepping()
		{
			int ragdollCount = 0;
			foreach (SkierPhysic current in GetSkiers())
			{
				// Only while the stepper is in normal stepping can a visible skier switch it to
				// ragdoll stepping. An invisible skier drops its request instead.
				if (!frameStepper.IsRagdollStepping && current.NeedsRagdollSetup)
				{
					bool startStepper = true;
					if(current.isInVisible)
					{
					startStepper = false;
					current.NeedsRagdollSetup = false;

					}
					if (startStepper)
					{
						this.frameStepper.StepRagdoll();
					}
				}
				// This runs in the same iteration, so a skier that just switched the stepper also
				// gets EnableRagdoll(false).
				if (frameStepper.IsRagdollStepping && current.NeedsRagdollSetup)
				{
					current.EnableRagdoll(false);
				}
				if (current.GetIsRagdollActive())
				{
					ragdollCount++;
				}
			}
			// Once no skier's ragdoll is active, the stepper is switched back.
			if (frameStepper.IsRagdollStepping && ragdollCount <= 0)
			{
				this.frameStepper.StepNormally();
			}
		}
		private UnityEngine.Color GetLaneColor(int lane)
		{
			UnityEngine.Color result;
			switch (lane)
			{
			case 0:
				result = UnityEngine.Color.red;
				break;
			case 1:
				result = UnityEngine.Color.blue;
				break;
			case 2:
				result = UnityEngine.Color.green;
				break;
			case 3:
				result = UnityEngine.Color.magenta;
				break;
			default:
				result = UnityEngine.Color.grey;
				break;
			}
			// Every lane colour is drawn at quarter opacity. Lists of more than four skiers repeat
			// grey.
			result.a = 0.25f;
			return result;
		}
		private bool LoadCrashMap()
		{
			UnityEngine.GameObject gameObject = UnityEngine.GameObject.Find("posMap0");
			if (gameObject == null)
			{
				Utilities.AppGlobals.LogError("posMap0 not found.", null);
				return false;
			}
			FeatureMap[] components = gameObject.GetComponents<FeatureMap>();
			// A single FeatureMap is used whatever its name. With several, the last one named
			// "CrashMap" wins.
			if (components.Length == 1)
			{
				CrashMap = components[0];
			}
			else
			{
				for (int i = 0; i < components.Length; i++)
				{
					FeatureMap featureMap = components[i];
					if (featureMap.Name == "CrashMap")
					{
						CrashMap = featureMap;
					}
				}
			}
			if (CrashMap == null)
			{
				Utilities.AppGlobals.LogError("could not find FeatureMap on posMap0 object", null);
				return false;
			}
			return true;
		}
		private bool LoadGroundMap()
		{
			UnityEngine.GameObject gameObject = UnityEngine.GameObject.Find("posMap0");
			if (gameObject == null)
			{
				return false;
			}
			global::ModeGameRace modeGameRace = State.FetchOrCreate<global::ModeGameRace>();
			FeatureMap[] components = gameObject.GetComponents<FeatureMap>();
			for (int i = 0; i < components.Length; i++)
			{
				FeatureMap featureMap = components[i];
				if (featureMap.Name == "GroundFeatureMap")
				{
					this.GroundMap = featureMap;
				}
			}
			if (GroundMap == null)
			{
				return false;
			}
			if (GroundMap.TextureSwitchAndLoad != null)
			{
				// Any weather other than ICE or SNOW uses the "SUN" texture state. Bounds are
				// initialized only when a texture switch exists.
				string state = "SUN";
				if (modeGameRace.CurrentWeather == global::Magic.Game.Common.User.Weather.ICE)
				{
					state = "ICE";
				}
				else if (modeGameRace.CurrentWeather == global::Magic.Game.Common.User.Weather.SNOW)
				{
					state = "SNOW";
				}
				this.GroundMap.TextureSwitchAndLoad.SwitchState(state);
				this.GroundMap.InitializeBounds();
			}
			return true;
		}
		/// <summary>
		/// The previous camera skier, if any, falls back to ghost quality and aims its ghost fade at
		/// the new skier. The new skier gets full quality and crash handling. The race state is
		/// updated too.
		/// </summary>
		private void SwitchCamSkier(SkierPhysic skier)
		{
			if (skier == null)
			{
				return;
			}
			SkierPhysic previous = getCamSkier();
			if (previous != null)
			{
				ConfigureSkierQuality(previous, true);
				previous.ApplyQuality();
				previous.SetGhostTarget(skier);
				previous.GetData().OnCrashStateChanged(false);
			}
			ConfigureSkierQuality(skier, false);
			skier.ApplyQuality();
			skier.SetGhostTarget(null);
			skier.GetData().OnCrashStateChanged(true);
			cameraRig.SetSkier(skier);
			setCamSkier(skier);
			State.FetchOrCreate<global::StateGameRaceRacing>().camSkier = skier;
		}
		private void UpdateCamera(float blend, float raceTime)
		{
			if (cameraDetached)
			{
				return;
			}
			cameraRig.UpdateCamera(blend, (float)this.FrameDeltaTime, raceTime);
			// The jitter setting is copied from the user config after every update, so a change
			// applies on the next frame.
			cameraRig.IsJitterEnabled = userConfig.CamJitter;
		}
		/// <summary>
		/// The predicate for FindIndex in SelectNextSkier. It compares references.
		/// </summary>
		private bool IsCamSkier(SkierPhysic skier)
		{
			return skier == getCamSkier();
		}
	}
}
