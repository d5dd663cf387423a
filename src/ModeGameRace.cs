using System;
using System.Collections.Generic;
using Appearance;
using Game;
using Magic.Game.Common.User;
using UnityEngine;
using Utilities;

/// <summary>
/// The game's race mode, the leaf of ModePlay: entered with the track, mode and weather the user
/// chose (user config), behind the loading screen, which stays while the track's level loads. Once
/// the level is there it builds the race world, the live controls and the HUD, reports "InitScene"
/// and shows the start menu, its first child. Each frame it records the live skier's controls and
/// steps the world; the camera rig follows in the late pass. The back key leaves for the menu mode.
/// </summary>
public class ModeGameRace : ModeRace
{
	public Cameras.RaceWorld RaceWorld;

	public Appearance.RaceInfo RaceInfo = new Appearance.RaceInfo();

	public Cameras.RaceControlBase LiveControls;

	/// <summary>
	/// The start beep of the level, or null.
	/// </summary>
	public ScriptSoundGroup SoundScriptBeep;

	public bool StartBeepActive;

	/// <summary>
	/// The sponsored start's credit; 0 for a normal start.
	/// </summary>
	public long credit3TC;

	/// <summary>
	/// The real time from which a new training ghost may be requested.
	/// </summary>
	public float nextGhostLoad;

	private readonly Dictionary<string, Action> sceneEvents = new Dictionary<string, Action>();

	private GameObject worldRoot;

	/// <summary>
	/// The ski of the live skier: the race's mode, track and weather with the edited ski settings.
	/// </summary>
	private RaceKey skiDef;

	private bool showGhostLine;

	private bool showGhosts;

	public override void OnEnter()
	{
		base.OnEnter();
		XmlGameUserConfig config = (XmlGameUserConfig)State.FetchOrCreate<UserConfigManager>().Config;
		XmlAppTrack track = State.FetchOrCreate<GameArgumentsBase>().Edition.GetTrack(config.TrackName);
		this.CurrentTrackName = config.TrackName;
		this.CurrentTrackId = track != null ? track.Id : 0;
		this.CurrentGameMode = config.GameMode;
		this.CurrentWeather = (Weather)config.Weather;
		this.SetReplay(false);
		this.credit3TC = 0;
		this.skiDef = new RaceKey(this.CurrentGameMode, this.CurrentTrackName, this.CurrentWeather);
		string storedSki;
		if (State.FetchOrCreate<ProfileManager>().CurrentProfile.Settings.TryGetValue(this.skiDef.SettingsKey(), out storedSki))
		{
			this.skiDef = RaceKey.decodeSettings(storedSki);
		}
		this.RaceInfo = new Appearance.RaceInfo();
		Debug.Log("ModeGameRace: track " + this.CurrentTrackName + " (" + this.CurrentTrackId + "), mode " + this.CurrentGameMode + ", weather " + this.CurrentWeather);
		StateLoading loading = State.FetchOrCreate<StateLoading>();
		this.AddChild(loading);
		// The loading screen closes itself when loading has finished; the mode stays.
		loading.RemoveParent = false;
		this.LoadAssetScene(this.CurrentTrackName, this.InitScene);
		this.PushState<StateGameRaceStartMenu>();
	}

	/// <summary>
	/// The level has loaded: the world, the controls and the HUD are built, then "InitScene" is
	/// reported. A level without its world root gives the race up.
	/// </summary>
	private bool InitScene()
	{
		this.worldRoot = GameObject.Find("World");
		if (this.worldRoot == null)
		{
			this.AbortRace();
			return true;
		}
		this.RaceWorld = new Cameras.RaceWorld(this.CurrentTrackName, this.CurrentGameMode);
		this.RaceWorld.InitPhysicTrack();
		this.RaceWorld.InitWorld(this.worldRoot);
		this.LiveControls = new RaceControls.ControlSchemeSelector();
		GameObject beep = GameObject.Find("StartBeep");
		this.SoundScriptBeep = beep != null ? beep.GetComponent<ScriptSoundGroup>() : null;
		State.FetchOrCreate<Hud>().initHud();
		this.CreateSkiers();
		Debug.Log("ModeGameRace: scene " + this.CurrentTrackName + " initialised");
		Action onInit;
		if (this.sceneEvents.TryGetValue("InitScene", out onInit))
		{
			this.sceneEvents.Remove("InitScene");
			onInit();
		}
		return true;
	}

	public override void UpdateOrdered()
	{
		if (this.RaceWorld != null && this.RaceWorld.IsWorldInitialized && this.RaceWorld.getLiveSkier() != null)
		{
			Cameras.SkierPhysic live = this.RaceWorld.getLiveSkier();
			if (!this.IsReplay && !this.IsPaused && this.RaceWorld.IsRunning())
			{
				this.LiveControls.Update(ref live.Race.FirstLap.raceData, live.currentFrame);
			}
			this.RaceWorld.Update();
		}
		base.UpdateOrdered();
	}

	public void LateUpdate()
	{
		if (this.RaceWorld != null && this.RaceWorld.GetCameraRig() != null)
		{
			this.RaceWorld.GetCameraRig().LateUpdate();
		}
	}

	public override void OnExit()
	{
		base.OnExit();
		if (this.RaceWorld != null)
		{
			this.RaceWorld.Reset();
			this.RaceWorld = null;
		}
		if (this.worldRoot != null)
		{
			UnityEngine.Object.Destroy(this.worldRoot);
			this.worldRoot = null;
		}
		this.sceneEvents.Clear();
		this.SetPaused(false);
	}

	public override void ConsumeBackKey(ref bool handled)
	{
		base.ConsumeBackKey(ref handled);
		if (!handled)
		{
			handled = true;
			this.GotoModeMenuAction();
		}
	}

	/// <summary>
	/// Calls callback once when the event (the scene's "InitScene") is reported.
	/// </summary>
	public void AddSceneEventCallback(string eventName, Action callback)
	{
		Action before;
		this.sceneEvents.TryGetValue(eventName, out before);
		this.sceneEvents[eventName] = before + callback;
	}

	/// <summary>
	/// The live skier's ski, for the ski editor.
	/// </summary>
	public RaceKey GetSki()
	{
		return new RaceKey(this.skiDef);
	}

	/// <summary>
	/// The edited ski becomes the live skier's from the next start.
	/// </summary>
	public void SetSki(RaceKey ski)
	{
		this.skiDef = new RaceKey(ski);
		Debug.Log("ModeGameRace: ski " + ski.carve + "-" + ski.grip + "-" + ski.speed);
	}

	/// <summary>
	/// The avatar was edited: the skiers, and with them the avatar, are built anew.
	/// </summary>
	public void OnAvatarChanged()
	{
		this.CreateSkiers();
	}

	/// <summary>
	/// Resets the race: the skiers stand on the start again, the clock at zero.
	/// </summary>
	public void ResetRace()
	{
		this.SetPaused(false);
		this.CreateSkiers();
	}

	/// <summary>
	/// A restart is a live race again.
	/// </summary>
	public void SetRestartReplay(bool replay)
	{
		this.SetReplay(replay);
	}

	/// <summary>
	/// A restart races the ghosts again, not a single recorded one.
	/// </summary>
	public void SetRestartSingleGhostReplay(bool singleGhostReplay)
	{
		if (!singleGhostReplay)
		{
			State.FetchOrCreate<StateGameRaceRacing>().IsSingleGhostReplay = 0;
		}
	}

	/// <summary>
	/// The ghosts' racing lines show in the next run.
	/// </summary>
	public void SetShowGhostLine(bool ghostLine)
	{
		this.showGhostLine = ghostLine;
	}

	/// <summary>
	/// The ghosts ski in the next run.
	/// </summary>
	public void SetShowGhosts(bool ghosts)
	{
		this.showGhosts = ghosts;
	}

	/// <summary>
	/// Builds the skiers of this run on the start: the live skier on a new recording with the race's
	/// ski, then, when ghosts or their lines show, the ghosts of RaceInfo (the world shows a ghost as its line
	/// alone as the options say).
	/// </summary>
	public void CreateSkiers()
	{
		this.RaceWorld.Reset();
		Racing.ReplayHeader header = new Racing.ReplayHeader();
		header.nick = State.FetchOrCreate<ProfileManager>().CurrentProfile.Player.Nickname;
		header.YYMMDD = DateTime.Now.ToString("yyMMdd");
		header.location = State.FetchOrCreate<ProfileManager>().CurrentProfile.Player.Location;
		RaceGhostData run = new RaceGhostData(Racing.RaceData.DataType.DATATYPE_TRAINING, 0, header, null, this.skiDef, this.CurrentGameMode);
		run.raceData.Add(new RaceLapData());
		// A replay plays a copy of the recorded run (the recording itself is read from its start).
		if (this.IsReplay && this.replayData != null)
		{
			RaceGhostData.TryLoad(this.replayData.CreateSerializedString(), out run);
		}
		this.RaceWorld.CreateSkier(run, false);
		this.LiveControls.ResetInitialSent();
		if (this.showGhosts || this.showGhostLine)
		{
			foreach (Appearance.RaceInfo.SkierData ghost in this.RaceInfo.skierDataList)
			{
				// The ghost skis a copy of its recording: RaceInfo keeps the recorded times, which the
				// skier's run records anew.
				RaceGhostData copy;
				if (!RaceGhostData.TryLoad(ghost.data.CreateSerializedString(), out copy))
				{
					continue;
				}
				this.RaceWorld.CreateSkier(copy, true);
			}
		}
		this.RaceWorld.SetCameraLocked(true);
		Debug.Log("ModeGameRace: " + this.RaceWorld.GetSkiers().Count + " skiers on the start");
	}

	/// <summary>
	/// The race could not be set up (its track data failed to load): the race is given up and
	/// the game goes back to the menu.
	/// </summary>
	public void AbortRace()
	{
		AppGlobals.LogError("Race on track " + this.CurrentTrackName + " could not be started.", null);
		if (this.GotoModeMenuAction != null)
		{
			this.GotoModeMenuAction();
		}
	}

	/// <summary>
	/// A time, e.g. 83456 ms as "1:23.45".
	/// </summary>
	public static string FormatTime(int ms)
	{
		ms = Math.Max(ms, 0);
		return (ms / 60000) + ":" + (ms / 1000 % 60).ToString("00") + "." + (ms / 10 % 100).ToString("00");
	}

	/// <summary>
	/// A difference, e.g. -1234 ms as "-1.23", 61000 as "+1:01.00".
	/// </summary>
	public static string FormatTimeDifference(int ms)
	{
		string sign = ms < 0 ? "-" : "+";
		ms = Math.Abs(ms);
		string seconds = (ms / 1000 % 60) + "." + (ms / 10 % 100).ToString("00");
		return sign + (ms >= 60000 ? (ms / 60000) + ":" + seconds.PadLeft(5, '0') : seconds);
	}

	/// <summary>
	/// A running time, e.g. 83456 ms as "1:23.4".
	/// </summary>
	public static string FormatRunningTime(int ms)
	{
		ms = Math.Max(ms, 0);
		return (ms / 60000) + ":" + (ms / 1000 % 60).ToString("00") + "." + (ms / 100 % 10);
	}

	/// <summary>
	/// The run the next replay plays.
	/// </summary>
	private RaceGhostData replayData;

	private bool singleGhostReplay;

	public void SetReplayData(RaceGhostData data, Replay.RaceRankInfo rankInfo)
	{
		this.replayData = data;
	}

	public void SetSingleGhostReplay(bool singleGhostReplay)
	{
		this.singleGhostReplay = singleGhostReplay;
	}

	/// <summary>
	/// The live run so far does not count: it is marked as rewound, so it is neither kept as a
	/// training ghost nor uploaded.
	/// </summary>
	public void disqualify()
	{
		Cameras.SkierPhysic live = this.RaceWorld != null ? this.RaceWorld.getLiveSkier() : null;
		if (live != null)
		{
			live.Race.FirstLap.raceData.addEvent(live.currentFrame, 255, 1);
		}
	}

	/// <summary>
	/// Replaces the race's screen (the start menu) by state; what is open over it (the ghost options)
	/// closes.
	/// </summary>
	public void ChangeState(State state)
	{
		StateGameRaceStartMenu menu = State.FetchOrCreate<StateGameRaceStartMenu>();
		foreach (ControlNode child in new List<ControlNode>(this.ChildList))
		{
			if (child is State && child != menu)
			{
				this.CloseState(child);
			}
		}
		menu.SwitchState(state);
	}
}
