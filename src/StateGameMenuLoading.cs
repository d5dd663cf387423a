/*
 * Fills the loading screen for the configured track. It loads the track's loading image and
 * country flag and shows a label with the mode and weather names. A hint pool is built from
 * localized entries, leaving out the hint shown last time. The first hint shown is the last unseen
 * mode-specific one, or a random one if there is none. After that, a random hint is shown every
 * HINT_DURATION seconds, and each shown hint is removed from the pool. Seen mode-specific hints
 * and the last hint shown are written back to the user config.
 */
using System;
using System.Collections.Generic;
using Magic.Game.Common.User;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using Utilities;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

public class StateGameMenuLoading : StateLoading
{
	public const float HINT_DURATION = 10.0f;
	public Canvas CanvasHint;
	public Image ImageFlag;
	public Image ImageLoadingscreen;
	public Label LabelDescription;
	public Label LabelTrack;
	public Text TextHint;

	/// <summary>
	/// Pairs a localization key with its text. ModeSpecific marks hints found under the game-mode
	/// and race-type prefix.
	/// </summary>
	private struct LoadingHint {
		public string HintKey;
		public bool ModeSpecific;
		public string Text;
		public LoadingHint(KeyValuePair<string, string> entry, bool modeSpecific)
		{
			this.HintKey = entry.Key;
			this.Text = entry.Value;
			this.ModeSpecific = modeSpecific;
		}
	}

	protected XmlGameUserConfig UserConfig;
	private List<LoadingHint> hints;
	protected bool ParallelTrack;
	private float hintTimer;
	private bool hintsActive;
	private System.Random random = new System.Random();

	public override void OnExit()
	{
		base.OnExit();
		AssetBundleManager.ReleaseUnusedAssets();
		this.hintsActive = false;
	}

	protected override void SetupLoadingScreen()
	{
		base.SetupLoadingScreen();
		this.hintsActive = true;
		this.hintTimer = 0.0f;
		this.UserConfig = (XmlGameUserConfig)State.FetchOrCreate<UserConfigManager>().Config;
		// This flag decides what GetModeName returns.
		this.ParallelTrack = ((XmlGameEdition)State.FetchOrCreate<GameArgumentsBase>().Edition).IsParallelTrack(UserConfig.TrackName);
		string description = string.Empty;
		if (this.ImageLoadingscreen != null)
		{
			Texture2D texture = this.LoadLoadingTexture(UserConfig.TrackName);
			if (texture != null)
			{
				this.ImageLoadingscreen.SetImage(texture);
			}
			// The track label, the mode prefix and the flag are set only when a loading image
			// control exists, so without one the description holds only the weather name.
			this.LabelTrack.Text = Localizer.Translate(UserConfig.TrackName);
			description = GetModeName() + ", ";
			XmlAppEdition edition = State.FetchOrCreate<GameArgumentsBase>().Edition;
			XmlAppTrack track = edition.GetTrack(UserConfig.TrackName);
			// An unknown track has no flag, so the flag image is left as it is.
			texture = null;
			if (track != null)
			{
				string country = edition.GetTrack(UserConfig.TrackName).Country;
				// The flag texture is loaded by the track's Country value as the file name.
				texture = AssetBundleManager.LoadAsset(this, "Gui/Textures/Avatar/Flag/" + country + ".png", true) as Texture2D;
			}
			if (texture != null)
			{
				this.ImageFlag.SetImage(texture);
			}
		}
		this.InitHints();
		description += this.GetWeatherName(UserConfig.Weather);
		this.LabelDescription.Text = description;
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		if (hintsActive)
		{
			hintTimer += Time.deltaTime;
			// Hints rotate every HINT_DURATION seconds.
			if (hintTimer >= HINT_DURATION)
			{
				hintTimer = 0.0f;
				ShowHint(-1);
			}
		}
	}

	protected virtual Texture2D LoadLoadingTexture(string trackName)
	{
		// Uses the track's UnityTrack asset name when one is set, otherwise the track name itself.
		return AssetBundleManager.LoadAsset(this, "Gui/Textures/Loading" + ResolveUnityTrack(trackName) + ".jpg", true) as Texture2D;
	}

	/// <summary>
	/// Returns trackName unchanged when the track is unknown or has an empty UnityTrack.
	/// </summary>
	protected string ResolveUnityTrack(string trackName)
	{
		XmlAppTrack track = State.FetchOrCreate<GameArgumentsBase>().Edition.GetTracks().Find((XmlAppTrack candidate) => candidate.Name.Equals(trackName));
		string unityTrack = trackName;
		if (track != null && !string.IsNullOrEmpty(track.UnityTrack))
		{
			unityTrack = track.UnityTrack;
		}
		return unityTrack;
	}

	protected virtual string FormatHintText(string text)
	{
		return text;
	}

	private string FormatDate(DateTime date)
	{
		string language = State.FetchOrCreate<UserConfigManager>().Config.Language;
		string culture = State.FetchOrCreate<GameArgumentsBase>().Edition.Culture;
		System.Globalization.CultureInfo cultureInfo = CultureResolver.GetCulture(culture, language);
		// The "g" format gives the culture's short date plus short time, using a culture picked
		// from the edition's culture and the configured language.
		return date.ToString("g", cultureInfo);
	}

	/// <summary>
	/// On a parallel track the mode label reads as parallel, whatever the configured game mode.
	/// </summary>
	private string GetModeName()
	{
		if (this.ParallelTrack)
		{
			return Localizer.Translate("StateMenuModeSelection.ModeParallel");
		}
		return Localizer.Translate("StateMenuModeSelection." + this.UserConfig.GameMode);
	}

	private void InitHints()
	{
		if (this.TextHint == null)
		{
			return;
		}
		this.hints = new List<LoadingHint>();
		string lastHint = this.UserConfig.LastLoadingHint;
		int unseenIndex = -1;
		// Collects generic hints whose localization keys start with the hint control's id,
		// followed by one character and digits.
		List<KeyValuePair<string, string>> entries = Localizer.Search("^" + this.TextHint.Id + ".\\d+");
		foreach (KeyValuePair<string, string> entry in entries)
		{
			if (lastHint != entry.Key)
			{
				this.hints.Add(new LoadingHint(entry, false));
			}
		}
		// Mode-specific hints are collected after the generic ones, so their indices come last in
		// the pool.
		entries = Localizer.Search("^StateLoading." + this.UserConfig.GameMode + "." + this.UserConfig.RaceType);
		foreach (KeyValuePair<string, string> entry in entries)
		{
			if (lastHint != entry.Key)
			{
				this.hints.Add(new LoadingHint(entry, true));
				if (!this.UserConfig.SeenLoadingHints.Contains(entry.Key))
				{
					// A later unseen key overwrites an earlier one, so the last unseen
					// mode-specific hint is shown first.
					unseenIndex = this.hints.Count - 1;
				}
			}
		}
		// When every mode-specific hint has been seen, unseenIndex stays -1 and a random hint is
		// chosen.
		this.ShowHint(unseenIndex);
	}

	private void ShowHint(int index = -1)
	{
		if (this.hints == null || this.hints.Count == 0)
		{
			return;
		}
		if (index < 0)
		{
			// Next's upper bound is exclusive, so the index always falls inside the pool.
			index = this.random.Next(0, this.hints.Count);
		}
		LoadingHint hint = this.hints[index];
		// Only mode-specific hints (ModeSpecific true) are recorded as seen, so generic hints never
		// enter SeenLoadingHints.
		if (hint.ModeSpecific && !this.UserConfig.SeenLoadingHints.Contains(hint.HintKey))
		{
			this.UserConfig.SeenLoadingHints.Add(hint.HintKey);
		}
		this.TextHint.Text = this.FormatHintText(hint.Text);
		// Recording the key lets the next loading screen leave this hint out of its pool.
		this.UserConfig.LastLoadingHint = this.hints[index].HintKey;
		// Removing the shown hint prevents repeats on this screen; once the pool is empty, later
		// calls show nothing new.
		this.hints.RemoveAt(index);
	}

	private string GetWeatherName(int weather)
	{
		switch (this.UserConfig.Weather)
		{
		case (int)Magic.Game.Common.User.Weather.ICE:
			return Localizer.Translate(Magic.Game.Common.User.Weather.ICE.ToString());
		case (int)Magic.Game.Common.User.Weather.SNOW:
			return Localizer.Translate(Magic.Game.Common.User.Weather.SNOW.ToString());
		default:
			return Localizer.Translate(Magic.Game.Common.User.Weather.SUN.ToString());
		}
	}
}
