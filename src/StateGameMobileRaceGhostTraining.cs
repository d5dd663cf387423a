/*
 * Mobile ghost-training screen. On entry it loads its GUI layout, copies the ghost display and
 * auto-ghost settings from the user config into fields, and lets two toggle buttons cycle them;
 * saveData writes them back on exit. It enables the replay and delete buttons only when the
 * offline profile holds a training ghost with data for the race mode's current track, weather and
 * game mode. Replay parses that ghost into StateGameRaceStartReplay and switches the race mode to
 * it. A single detail text input holds either a nickname or a time, depending on the auto-ghost
 * mode, converted with timeToString and timeToInt.
 */
using System;
using Appearance;
using DragInput;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Reader;
using Magic.Gui.Unity.Controls;
using Utilities;

public class StateGameMobileRaceGhostTraining : StateGameRaceGhostTraining
{
	public Button ButtonDelete;
	public Button ButtonReplayOwnGhost;
	public Canvas CanvasAutoGhost;
	public Canvas CanvasShowGhostLine;
	public TextInput TextInputGhostOffset;
	public TextInput TextInputGhostDetail;

	private ToggleButton ElementAutoGhost;
	private ToggleButton ElementShowGhostLine;

	protected XmlGameUserConfig UserConfig;
	protected XmlGameOfflineProfile OfflineProfile;
	protected ModeGameRace RaceMode;

	/// <summary>
	/// Packs the two config flags: 0 shows neither, 1 the ghost only, 2 the line only and 3 both.
	/// It is also the suffix of the localization key for the toggle label.
	/// </summary>
	protected int showGhostMode;
	/// <summary>
	/// Cycles "" → FIRST → NEXT → OWN → NICK → TIME → "" in setAutoGhost, and is used as a
	/// localization key suffix.
	/// </summary>
	protected string autoGhostMode;
	protected string autoGhostNick;
	protected int autoGhostTime;

	public StateGameMobileRaceGhostTraining() { }

	public override void OnExit()
	{
		// Runs before base.OnExit so the open text inputs are still read and the config is written
		// while this state is active.
		saveData();
		base.OnExit();
	}

	public override void OnEnter() {
		base.OnEnter();

		RaceMode = State.FetchOrCreate<ModeGameRace>();

		SetGuiLayout(GuiReader.ReadRoot(this, "StateGameRaceGhostTraining"));

		UserConfig = (XmlGameUserConfig) State.FetchOrCreate<UserConfigManager>().Config;

		ElementAutoGhost = new ToggleButton(CanvasAutoGhost, new Action(setAutoGhost));
		ElementShowGhostLine = new ToggleButton(CanvasShowGhostLine, new Action(setShowGhost));

		ButtonReplayOwnGhost.OnClick = new Action<Button>(playGhost);
		ButtonDelete.OnClick = new Action<Button>(deleteGhost);

		showGhostMode = 0;
		if (UserConfig.ShowGhost) {
			if (UserConfig.ShowGhostLine) {
				showGhostMode = 3;
			} else {
				showGhostMode = 1;
			}
		} else if (UserConfig.ShowGhostLine) {
			showGhostMode = 2;
		}
		ElementShowGhostLine.SetLabelText(Localizer.Translate("StateGameRaceGhostTraining.ShowGhostLine." + showGhostMode));

		autoGhostMode = UserConfig.GhostAutoChange;
		autoGhostNick = UserConfig.GhostAutoNick;
		autoGhostTime = UserConfig.GhostAutoTime;
		ElementAutoGhost.SetLabelText(Localizer.Translate("StateGameRaceGhostTraining.AutoGhost." + autoGhostMode));

		RaceMode.nextGhostLoad = 0f;

		// Must run after the auto-ghost fields are read from the config, because it fills the
		// detail input from them.
		showDetail();

		int offset = UserConfig.GhostOffset;
		TextInputGhostOffset.Text = offset.ToString();

		string track = RaceMode.CurrentTrackName;
		Weather weather = RaceMode.CurrentWeather;
		GameMode gameMode = RaceMode.CurrentGameMode;

		bool trainingGhostExists = false;
		// Load runs before CurrentProfile is read, so the ghost lookup uses the freshly loaded
		// profile.
		State.FetchOrCreate<OfflineProfileManager>().Load();
		OfflineProfile = (XmlGameOfflineProfile) State.FetchOrCreate<OfflineProfileManager>().CurrentProfile;
		XmlGameOfflineProfile.GhostDataPair ghost = OfflineProfile.GetTrainingGhost(track, weather, gameMode);
		if (ghost != null) {
			// An entry whose Data is null or empty counts as no ghost.
			trainingGhostExists = !string.IsNullOrEmpty(ghost.Data);
		}
		ButtonReplayOwnGhost.SetEnabled(trainingGhostExists);
		ButtonDelete.SetEnabled(trainingGhostExists);
	}

	private void saveData()
	{
		// Text typed into the detail input reaches the fields only here or when setAutoGhost
		// leaves NICK or TIME, so this read keeps the last edit.
		string mode = autoGhostMode;
		if (mode.Equals("NICK")) {
			autoGhostNick = TextInputGhostDetail.Text;
		} else if (mode.Equals("TIME")) {
			autoGhostTime = timeToInt(TextInputGhostDetail.Text, autoGhostTime);
		}

		var uc = this.UserConfig;
		// Nothing is written when UserConfig is null.
		if (uc != null) {
			uc.ShowGhost = false;
			uc.ShowGhostLine = false;
			if (showGhostMode == 3) {
				uc.ShowGhost = true;
				uc.ShowGhostLine = true;
			} else if (showGhostMode == 2) {
				uc.ShowGhostLine = true;
			} else if (showGhostMode == 1) {
				uc.ShowGhost = true;
			}
			uc.GhostAutoChange = mode;
			uc.GhostAutoNick = autoGhostNick;
			uc.GhostAutoTime = autoGhostTime;

			int intResult;
			// Offset text that is not an integer is saved as 0.
			if (!int.TryParse(TextInputGhostOffset.Text, out intResult)) {
				intResult = 0;
			}
			uc.GhostOffset = intResult;

			State.FetchOrCreate<UserConfigManager>().save();
		}

	}

	private void startReplay(string ghostData)
	{
		var replayState = State.FetchOrCreate<StateGameRaceStartReplay>();
		// TryLoad writes straight into replayState.ReplayData; on failure an error state is pushed
		// instead and the race mode is neither disqualified nor switched.
		if (RaceGhostData.TryLoad(ghostData, out replayState.ReplayData)) {
			replayState.IsSingleGhostReplay = 1;
			RaceMode.disqualify();
			RaceMode.ChangeState(replayState);
		} else {
			this.PushState<StateError>().Text.Text = Localizer.Translate("StateGameRaceGhost.InvalidGhost");
		}
	}

	private void deleteGhost(Button button)
	{
		string track = RaceMode.CurrentTrackName;
		Weather weather = RaceMode.CurrentWeather;
		GameMode gameMode = RaceMode.CurrentGameMode;
		// Removes the entry from the profile and then saves through the manager; both buttons are
		// disabled because the entry is gone.
		OfflineProfile.RemoveTrainingGhost(track, weather, gameMode);
		State.FetchOrCreate<OfflineProfileManager>().save();
		ButtonReplayOwnGhost.SetEnabled(false);
		ButtonDelete.SetEnabled(false);
	}

	private void playGhost(Button button)
	{
		// Reloads the profile for the same reason as in OnEnter. Nothing happens if no entry exists
		// for track, weather and mode.
		State.FetchOrCreate<OfflineProfileManager>().Load();
		OfflineProfile = (XmlGameOfflineProfile) State.FetchOrCreate<OfflineProfileManager>().CurrentProfile;
		string track = RaceMode.CurrentTrackName;
		Weather weather = RaceMode.CurrentWeather;
		GameMode gameMode = RaceMode.CurrentGameMode;

		XmlGameOfflineProfile.GhostDataPair ghost = OfflineProfile.GetTrainingGhost(track, weather, gameMode);
		if (ghost != null) {
			startReplay(ghost.Data);
		}
	}

	private void setShowGhost()
	{
		// Steps 0 → 1 → 2 → 3 and wraps back to 0.
		int newValue = showGhostMode + 1;
		if (newValue < 0 || newValue > 3) {
			showGhostMode = 0;
		} else {
			showGhostMode = newValue;
		}
		ElementShowGhostLine.SetLabelText(Localizer.Translate("StateGameRaceGhostTraining.ShowGhostLine." + showGhostMode));
	}

	private void setAutoGhost()
	{
		string oldMode = autoGhostMode;
		if (oldMode.Equals("")) {
			autoGhostMode = "FIRST";
		} else if (oldMode.Equals("FIRST")) {
			autoGhostMode = "NEXT";
		} else if (oldMode.Equals("NEXT")) {
			autoGhostMode = "OWN";
		} else if (oldMode.Equals("OWN")) {
			autoGhostMode = "NICK";
		} else if (oldMode.Equals("NICK")) {
			// The input is read into the field before the mode changes, because showDetail then
			// overwrites or disables the input.
			autoGhostNick = TextInputGhostDetail.Text;
			autoGhostMode = "TIME";
		} else {
			// This branch handles TIME and any unrecognized value, resetting the mode to "".
			autoGhostTime = timeToInt(TextInputGhostDetail.Text, autoGhostTime);
			autoGhostMode = "";
		}
		ElementAutoGhost.SetLabelText(Localizer.Translate("StateGameRaceGhostTraining.AutoGhost." + autoGhostMode));

		showDetail();
	}

	private void showDetail()
	{
		string mode = autoGhostMode;
		if (mode.Equals("NICK")) {
			TextInputGhostDetail.Text = autoGhostNick;
			TextInputGhostDetail.Enabled = true;
		} else if (mode.Equals("TIME")) {
			TextInputGhostDetail.Text = timeToString(autoGhostTime);
			TextInputGhostDetail.Enabled = true;
		} else {
			TextInputGhostDetail.Enabled = false;
		}
	}

	private static string timeToString(int timeInt)
	{
		// Splits milliseconds: 83456 gives 1 minute, 23 seconds and 456 ms, which formats as
		// "1:23.456". Minutes are not padded.
		int minutes = timeInt / (1000 * 60);
		int seconds = (timeInt - minutes * 1000 * 60) / 1000;
		int millis = timeInt % 1000;

		string result = minutes + ":" + seconds.ToString("00") + "." + millis.ToString("000");
		return result;
	}

	/// <summary>
	/// Parses a single-digit minute, a colon, two-digit seconds and an optional "." with 1 to 3
	/// fraction digits scaled to milliseconds. For example, "1:23.4" gives 83400, "1:23.45" gives
	/// 83450, and "1:23" gives 83000. Any other shape returns timeOld unchanged.
	/// </summary>
	private static int timeToInt(string timeNew, int timeOld)
	{
		int length = timeNew.Length;

		int minutes;
		int seconds;
		int millis;
		if (length >= 4 && timeNew.Substring(1, 1).Equals(":")
			&& int.TryParse(timeNew.Substring(0, 1), out minutes)
			&& int.TryParse(timeNew.Substring(2, 2), out seconds)) {

			if (length >= 6 && timeNew.Substring(4, 1).Equals(".")) {
				if (length <= 6) {
					int intResult;
					if (!int.TryParse(timeNew.Substring(5), out intResult)) {
						return timeOld;
					}
					// A single fraction digit is tenths, so "4" gives 400 ms.
					millis = intResult * 100;
				} else if (length <= 7) {
					int intResult;
					if (!int.TryParse(timeNew.Substring(5), out intResult)) {
						return timeOld;
					}
					millis = intResult * 10;
				} else {
					int intResult;
					// More than three fraction digits is another shape.
					if (length > 8 || !int.TryParse(timeNew.Substring(5), out intResult)) {
						return timeOld;
					}
					millis = intResult;
				}
			} else {
				millis = 0;
			}
			return (minutes * 1000 * 60) + (seconds * 1000) + millis;
		}

		return timeOld;
	}
}
