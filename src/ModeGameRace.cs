using Magic.Game.Common.User;
using UnityEngine;

/// <summary>
/// The game's race mode, the leaf of ModePlay: entered with the track, mode and weather the user
/// chose (user config), behind the loading screen. The back key leaves for the menu mode.
/// </summary>
public class ModeGameRace : ModeRace
{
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
}
