using Magic.Game.Common.User;
using UnityEngine;
using Utilities;

/// <summary>
/// The game's race mode, the leaf of ModePlay: entered with the track, mode and weather the user
/// chose (user config), behind the loading screen. It holds the race world, the race's skiers and
/// the live skier's controls. The back key leaves for the menu mode.
/// </summary>
public class ModeGameRace : ModeRace
{
	public Cameras.RaceWorld RaceWorld;

	public Appearance.RaceInfo RaceInfo = new Appearance.RaceInfo();

	public Cameras.RaceControlBase LiveControls;

	public override void OnEnter()
	{
		base.OnEnter();
		XmlGameUserConfig config = (XmlGameUserConfig)State.FetchOrCreate<UserConfigManager>().Config;
		XmlAppTrack track = State.FetchOrCreate<GameArgumentsBase>().Edition.GetTrack(config.TrackName);
		this.CurrentTrackName = config.TrackName;
		this.CurrentTrackId = track != null ? track.Id : 0;
		this.CurrentGameMode = config.GameMode;
		this.CurrentWeather = (Weather)config.Weather;
		Debug.Log("ModeGameRace: track " + this.CurrentTrackName + " (" + this.CurrentTrackId + "), mode " + this.CurrentGameMode + ", weather " + this.CurrentWeather);
		StateLoading loading = State.FetchOrCreate<StateLoading>();
		this.AddChild(loading);
		// The loading screen closes itself when loading has finished; the mode stays.
		loading.RemoveParent = false;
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
	/// The race could not be set up (its track data failed to load): the race is given up and
	/// the game goes back to the menu.
	/// </summary>
	public void ah()
	{
		AppGlobals.LogError("Race on track " + this.CurrentTrackName + " could not be started.", null);
		if (this.GotoModeMenuAction != null)
		{
			this.GotoModeMenuAction();
		}
	}
}
