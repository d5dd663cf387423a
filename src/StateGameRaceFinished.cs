/*
 * Runs the screen shown after a race finishes. On entry it registers with the menu bar, puts the
 * HUD into its finished state, parks the race camera under a scene object named EndCamera, and
 * once per entry saves the run as a training ghost and may push an upload state. Either the upload
 * callback or OnEnter itself queues a DelayedCallback; UpdateOrdered drives it until, after
 * GetCallbackDelay or an early tap, actionShowResults builds the buttons and opens the summary.
 * The radio buttons then switch between ranking and summary sub-states, and OnExit undoes the
 * registration and the camera move.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;

public class StateGameRaceFinished : StateGameMenuBar
{
	private Transform skierCamera;
	private Transform skierCameraParent;

	public Button ButtonReplay;
	public Button ButtonRestart;
	public Button ButtonBack;
	public Button ButtonSettings;
	public Canvas CanvasContainer;
	public RadioButton RadioButtonRanking;
	public RadioButton RadioButtonSummary;
	public Canvas CanvasCats;

	/// <summary>
	/// Passed unchanged to StateGameRaceStartReplay when the replay button is used.
	/// </summary>
	public int IsSingleGhostReplay = 0;
	public Appearance.RaceGhostData fastestGhost;
	public string rankingType;

	/// <summary>
	/// Guards postGameRanking so it runs once per entry; OnExit clears it.
	/// </summary>
	private bool rankingReady = false;
	/// <summary>
	/// A press only cuts the delay short after the pointer has been seen released, so a touch still
	/// held from the race does not skip the wait.
	/// </summary>
	private bool wasInputReleased = false;
	private bool summaryFinished = false;
	private bool FirstUpdate;
	private Hud hud;
	/// <summary>
	/// True once postGameRanking has pushed an upload; OnEnter then leaves queuing the results to
	/// the upload callback.
	/// </summary>
	private bool uploadDialog;
	/// <summary>
	/// Queue of timed actions; only the first entry is advanced each frame.
	/// </summary>
	private List<DelayedCallback> commands = new List<DelayedCallback>();

	private ModeGameRace mode;
	private StateTopBar topbar;
	/// <summary>
	/// Root canvas of the current sub-state; UpdateOrdered keeps its y equal to CanvasContainer's.
	/// </summary>
	private Canvas CanvasView;
	public List<int> StatusList;

	public StateGameRaceFinished()
	{
	}

	/// <summary>
	/// Shows the content area and selects the matching radio button for ranking or summary; any
	/// other sub-state hides the content.
	/// </summary>
	protected override void SwitchToState(State subState)
	{
		base.SwitchToState(subState);
		if (subState is StateGameRaceRanking)
		{
			CanvasContent.IsVisible = true;
			RadioButtonRanking.Selected = true;
			CanvasView = FetchOrCreate<StateGameRaceRanking>().CanvasRankingRoot;
		} else if (subState is StateGameRaceSummary) {
			CanvasContent.IsVisible = true;
			RadioButtonSummary.Selected = true;
			CanvasView = FetchOrCreate<StateGameRaceSummary>().CanvasSummary;
		} else {
			CanvasContent.IsVisible = false;
			CanvasView = null;
		}
	}

	/// <summary>
	/// Returns null during a replay, where no ranking or summary is shown.
	/// </summary>
	private State getNextState()
	{
		if (mode.IsReplay)
		{
			return null;
		}
		if ((RadioButtonRanking != null) && RadioButtonRanking.Selected)
		{
			return FetchOrCreate<StateGameRaceRanking>();
		} else {
			return FetchOrCreate<StateGameRaceSummary>();
		}
	}

	/// <summary>
	/// If the sub-state the radio buttons point to is already open, the screen is left; else, if
	/// closing the current sub-state succeeds, it moves to the other one. Both leaving paths end in
	/// actionRestart(false), the start menu.
	/// </summary>
	protected override void OnRefreshRequested()
	{
		State NewState = getNextState();
		if (CurrentState == NewState)
		{
			PopThenInvoke(actionBackToRace, true);
		}
		else if (TryCloseState())
		{
			if (NewState != null)
			{
				SwitchToState(NewState);
			}
		} else {
			PopThenInvoke(actionBackToStartMenu, true);
		}
	}

	public override void OnEnter(ControlNode Node)
	{
		base.OnEnter(Node);
	}

	/// <summary>
	/// Deregisters before the base exit and resets the per-entry flags so the next entry posts the
	/// ranking again.
	/// </summary>
	public override void OnExit()
	{
		FetchOrCreate<MenuBarManager>().BarStates.Remove(this);
		base.OnExit();

		rankingReady = false;
		wasInputReleased = false;
		summaryFinished = false;

		commands.Clear();

		// The camera is put back only if OnEnter found EndCamera and saved both references.
		if ((skierCamera != null) && (skierCameraParent != null))
		{
			skierCamera.parent = skierCameraParent;
		}
		skierCamera = null;
		skierCameraParent = null;
	}

	public override void OnEnter()
	{
		base.OnEnter();
		mode = FetchOrCreate<ModeGameRace>();
		topbar = FetchOrCreate<StateTopBar>();
		CanvasView = null;

		FetchOrCreate<MenuBarManager>().BarStates.Add(this);

		hud = FetchOrCreate<Hud>();
		FirstUpdate = true;
		uploadDialog = false;
		rankingType = "1";

		PushState<Hud>().SetState(Hud.HudState.FINISHED);

		// Without an EndCamera in the scene the race camera is left where it is.
		GameObject endCamera = GameObject.Find("EndCamera");
		if (endCamera != null)
		{
			mode.RaceWorld.DetachCamera();
			mode.RaceWorld.CameraObject.GetComponent<TargetCameraBase>().Pause = true;
			skierCamera = mode.RaceWorld.CameraObject.transform;
			skierCameraParent = skierCamera.parent;
			skierCamera.parent = endCamera.transform;
			// Zeroing the local transform makes the camera take the end camera's pose exactly.
			skierCamera.localPosition = Vector3.zero;
			skierCamera.localRotation = Quaternion.identity;
			skierCamera.localScale = Vector3.one;
		}
		if (!rankingReady)
		{
			rankingReady = true;
			postGameRanking();
		}

		// Without an upload, results are queued directly with ranking type "1".
		if (!uploadDialog)
		{
			uploadResult("1");
		}
	}

	/// <summary>
	/// Seconds before results appear unless a tap ends the wait sooner; subclasses may change it.
	/// </summary>
	protected virtual float GetCallbackDelay()
	{
		return 5.0f;
	}

	public override void HandleBlockedKey(ref bool Discard)
	{
		// Swallows one blocked key and clears the flag, so only the next one reaches the base
		// handler.
		if (IsGuiActionKeyBlocked)  // first time pressed key (example: buttonclick/ touch) should not show consume event (because of edge detection)
		{
			IsGuiActionKeyBlocked = false;
			return;
		}
		base.HandleBlockedKey(ref Discard);
	}

	public override void ConsumeBackKey(ref bool Discard)
	{
		// While a web view is in the foreground the back key is passed on, not consumed.
		if (State.FetchOrCreate<WebViewPluginManager>().IsInForeground()) {
			Discard = false;
			return;
		}
		if (IsGuiActionKeyBlocked)  // first time pressed key (example: buttonclick/ touch) should not show consume event (because of edge detection)
		{
			IsGuiActionKeyBlocked = false;
			return;
		}

		// Before the results are shown the menu bar is hidden, and the back key is ignored.
		if (!CanvasMenuBar.IsVisible)
		{
			return;
		}
		Discard = true;

		OnRefreshRequested();
	}

	protected override bool TryCloseState()
	{
		if (base.TryCloseState())
		{
			return true;
		}
		
		return false;
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();

		DelayedCallback Command = null;
		if (this.commands.Count > 0)
		{
			Command = this.commands[0];
		}

		// Input counts as released once the pointer is not held; after that a press ends the
		// pending command at once.
		if (!Splines.GameStateFlags.PointerHeld())
		{
			this.wasInputReleased = true;
		}
		else
		{
			if (this.wasInputReleased && Command != null)
			{
				// If the back key is down, this flag makes the key handlers above drop that same
				// press.
				this.IsGuiActionKeyBlocked = this.IsBackKeyHeld();
				// Finish ends the countdown early, passing the restart flag to endOp, and the
				// whole queue is dropped.
				Command.Finish();
				this.commands.Clear();
				Command = null;
			}
		}

		// A modal state pauses the countdown; the entry is removed once its timer stops animating.
		if (!IsDisabledByModalState && Command != null)
		{
			bool result = Command.Update();
			if (result)
			{
				commands.RemoveAt(0);
			}
		}

		if ((CanvasContainer != null) && (CanvasView != null))
		{
			CanvasView.SetY(CanvasContainer.Bounds.y);
		}
	}

	protected void RestartRace()
	{
		TryCloseState();
		SwitchState(State.FetchOrCreate<StateGameRaceRestart>());
	}

	/// <summary>
	/// Called from actionShowResults. Restart is enabled only when credit3TC is zero; both canvases
	/// start hidden and the caller shows them.
	/// </summary>
	protected virtual void SetupButtons()
	{
		SetGuiLayout(Magic.Gui.Unity.Reader.GuiReader.ReadRoot(this, "StateGameRaceFinished"));
		InitializeMenu();
		ButtonRestart.OnClick = on_ButtonRestart_clicked;
		ButtonRestart.Enabled = (mode.credit3TC == 0);

		ButtonReplay.OnClick = on_ButtonReplay_Clicked;
		ButtonBack.OnClick = on_ButtonBack_Clicked;
		ButtonSettings.OnClick = on_ButtonSettings_Clicked;
		RadioButtonRanking.OnClick = on_RadioButtonRanking_Clicked;
		RadioButtonSummary.OnClick = on_RadioButtonSummary_Clicked;
		CanvasContent.IsVisible = false;
		CanvasMenuBar.IsVisible = false;
	}

	protected virtual bool ShouldSkipSummary()
	{
		return false;
	}

	/// <summary>
	/// For a replay, the live skier's race data and IsSingleGhostReplay are handed to the replay
	/// start state before switching to it.
	/// </summary>
	private void actionRestart(bool Replay)
	{
		TryCloseState();
		if (Replay)
		{
			ModeGameRace raceMode = FetchOrCreate<ModeGameRace>();
			StateGameRaceStartReplay startReplay = FetchOrCreate<StateGameRaceStartReplay>();
			startReplay.ReplayData = raceMode.RaceWorld.getLiveSkier().Race;
			startReplay.IsSingleGhostReplay = IsSingleGhostReplay;
			SwitchState(State.FetchOrCreate<StateGameRaceStartReplay>());
		} else {
			SwitchState(State.FetchOrCreate<StateGameRaceStartMenu>());
		}
	}

	private void postGameRanking()
	{
		// Replays neither save a ghost nor post a ranking.
		if (mode.IsReplay)
		{
			return;
		}

		// reset state
		FetchOrCreate<StateGameRaceRanking>().cachedResult = null;
		FetchOrCreate<StateGameRaceSummary>().pbData = null;

		Appearance.RaceGhostData LiveSkier = this.mode.RaceWorld.getLiveSkier().Race;

		var profile = (XmlGameOfflineProfile)FetchOrCreate<OfflineProfileManager>().CurrentProfile;
		var ghostPair = profile.GetTrainingGhost(mode.CurrentTrackName, mode.CurrentWeather, mode.CurrentGameMode);

		// With no stored training ghost, the new run is always saved to the current profile.
		bool uploadTrainingGhost = ghostPair == null;
		if (ghostPair != null)
		{
			// In time attack (status kind Unknown) a larger total counts as better; otherwise a
			// smaller time does.
			if (mode.RaceWorld.GetSkiers()[0].GetData().GetStatusKind() == Game.SkiPlayer.StatusKind.Unknown) // time attack
			{
				uploadTrainingGhost = LiveSkier.TotalFinalTime() > ghostPair.Time;
			}
			else // downhill
			{
				uploadTrainingGhost = LiveSkier.TotalFinalTime() < ghostPair.Time;
			}
		}

		LiveSkier.Settings.control = (mode.LiveControls as RaceControls.ControlSchemeSelector).GetCurrentScheme().descShort;
		LiveSkier.credit = (int)mode.credit3TC;
		// Minutes since the Unix epoch, e.g. 180000 ms gives 3.
		LiveSkier.timestamp = (int)(Utilities.DelayTimer.UnixTimeMillis() / 60000);

		LiveSkier.FirstLap.raceData.optimizeGhostData();

		// A rewound run is never saved as the best ghost, and the value 8 set here is what later
		// skips posting the ranking.
		if (LiveSkier.FirstLap.raceData.isRewinded())
		{
			Utilities.AppGlobals.LogCategory(LogCat.GAMEPLAY, "ghost is marked as rewinded");
			uploadTrainingGhost = false;
			LiveSkier.timestamp = 8;
		}

		var newGhostPair = new XmlGameOfflineProfile.GhostDataPair() { Data = LiveSkier.CreateSerializedString(), Track = mode.CurrentTrackName, Weather = mode.CurrentWeather, GameMode = mode.CurrentGameMode, Time = LiveSkier.TotalFinalTime() };

		// Chosen before the save below, from the other skiers in the race or the stored training
		// ghost.
		fastestGhost = this.getFastestGhost();

		if (uploadTrainingGhost)
		{
			profile.SetTrainingGhost(newGhostPair);
			Utilities.AppGlobals.LogCategory(LogCat.GAMEPLAY, "saving a training ghost");
		}
		else
		{
			// A run that is not better still goes to the default profile, so the current profile
			// keeps its best ghost.
			profile = (XmlGameOfflineProfile)FetchOrCreate<OfflineProfileManager>().DefaultProfile;
			profile.SetTrainingGhost(newGhostPair);
		}

		FetchOrCreate<OfflineProfileManager>().save();

		// post ranking
		if (LiveSkier.timestamp != 8)
		{
			int[] checkpoints;
			// The ranking is only posted when the stored prefs string is non-empty; it becomes the
			// first field of the message.
			string racedata = PlayerPrefs.GetString("password", null);
			if (!string.IsNullOrEmpty(racedata))
			{
				FetchOrCreate<MyStateUpload>().url = ((XmlGameUserConfig)State.FetchOrCreate<UserConfigManager>().Config).ServerURL;
				FetchOrCreate<MyStateUpload>().nick = LiveSkier.SkiSetup.nick;
				if (mode.RaceWorld.GetSkiers()[0].GetData().GetStatusKind() == Game.SkiPlayer.StatusKind.Unknown) // time attack
				{
					// Time attack runs carry only their total in the last slot; the other five stay zero.
					checkpoints = new int[6];
					checkpoints[5] = LiveSkier.TotalFinalTime();
				}
				else
				{
					// Reading indices 0 to 5 below needs at least six checkpoints here.
					checkpoints = LiveSkier.raceData[0].checkPointList.ToArray();
				}

				// Pipe-separated fields in a fixed order; the receiver splits on "|".
				racedata += "|" + 19;
				racedata += "|" + LiveSkier.SkiSetup.nick;
				racedata += "|" + LiveSkier.Settings.ToMessage();
				racedata += "|" + LiveSkier.SkiSetup.YYMMDD;
				racedata += "|" + LiveSkier.timestamp;
				racedata += "|" + checkpoints[0];
				racedata += "|" + checkpoints[1];
				racedata += "|" + checkpoints[2];
				racedata += "|" + checkpoints[3];
				racedata += "|" + checkpoints[4];
				racedata += "|" + checkpoints[5];
				racedata += "|" + LiveSkier.credit;

                // uploading....
				FetchOrCreate<MyStateUpload>().raceData = racedata;
				FetchOrCreate<MyStateUpload>().ghostData = LiveSkier.CreateSerializedString();
				FetchOrCreate<MyStateUpload>().parentState = this;
				FetchOrCreate<MyStateUpload>().MyStateUploadCallback = this.uploadResult;
				this.PushState<MyStateUpload>();
				uploadDialog = true;
			}
		}
	}

	/// <summary>
	/// Shared end point for both paths from OnEnter: stores the type, lets Esc through, and queues
	/// the delayed results.
	/// </summary>
	void uploadResult(string result)
	{
		rankingType = result;
		AlwaysReceiveKeyEscEvent = true;
		commands.Add(new DelayedCallback(true, actionShowResults, GetCallbackDelay()));
	}

	void initRankingDone()
	{
		if (!mode.IsReplay)
		{
			SwitchToState(FetchOrCreate<StateGameRaceRanking>());
		}
	}

	void initSummaryCallback()
	{

	}

	/// <summary>
	/// summaryFinished makes the summary open at most once per entry.
	/// </summary>
	void initSummaryDone()
	{
		if (mode.IsReplay)
		{
			return;
		}
		if (!summaryFinished)
		{
			summaryFinished = true;
			FetchOrCreate<StateGameRaceSummary>().CallbackFinishedAnimation = new System.Action(initSummaryCallback);
			SwitchToState(FetchOrCreate<StateGameRaceSummary>());
		}
	}

	private void actionBackToRace()
	{
		actionRestart(false);
	}

	private void actionBackToStartMenu()
	{
		actionRestart(false);
	}

	private void actionShowResults()
	{
		// If the top bar is already in front, this call does nothing, and the entry has already
		// left the queue, so it does not run again.
		if (topbar.IsInForeground())
		{
			return;
		}

		SetupButtons();

		CanvasContent.IsVisible = true;
		CanvasMenuBar.IsVisible = true;
		PushState<StateTopBar>();

		hud.HideAllHudObjects();

		// A replay shows only the menu bar and no ranking or summary.
		if (mode.IsReplay)
		{
			CanvasMenuBar.IsVisible = true;
			CanvasContent.IsVisible = false;
		}
		else if (!ShouldSkipSummary())
		{
			initSummaryDone();
		}
	}

	private void on_ButtonRestart_clicked(Button Sender)
	{
		// Both buttons first pop the states above this one, then act.
		this.PopThenInvoke(actionRestartRace, true);
	}

	private void on_ButtonReplay_Clicked(Button Sender)
	{
		this.PopThenInvoke(actionReplay, true);
	}

	private void on_ButtonBack_Clicked(Button Sender)
	{
		OnRefreshRequested();
	}

	private void on_ButtonSettings_Clicked(Button Sender)
	{
		this.SwitchToState(FetchOrCreate<StateGameOptions>());
	}

	private void on_RadioButtonRanking_Clicked(Button Sender)
	{
		this.SwitchToState(FetchOrCreate<StateGameRaceRanking>());
	}

	private void on_RadioButtonSummary_Clicked(Button Sender)
	{
		this.SwitchToState(FetchOrCreate<StateGameRaceSummary>());
	}

	private void actionRestartRace()
	{
		RestartRace();
	}

	private void actionReplay()
	{
		actionRestart(true);
	}

	/// <summary>
	/// Best ghost among non-live skiers: the smallest total in downhill, e.g. 61000 and 59000 give
	/// 59000, and the largest in time attack. Only if none is found, the stored training ghost is
	/// loaded, and it is used only when it loads and its Version is 5.
	/// </summary>
	private Appearance.RaceGhostData getFastestGhost()
	{
		Appearance.RaceGhostData Ghost = null;
		// In time attack (status kind Unknown) the largest total is the best.
		bool isTimeAttack = mode.RaceWorld.GetSkiers()[0].GetData().GetStatusKind() == Game.SkiPlayer.StatusKind.Unknown;
		// Start value above any expected time (below any total in time attack), so the first
		// non-live entry always wins.
		int BestTime = isTimeAttack ? -1 : 99999999;
		Appearance.RaceGhostData RawGhost;
		foreach (Cameras.SkierPhysic Entry in mode.RaceWorld.GetSkiers())
		{
			if (Entry.isLiveSkier)
			{
				continue;
			}
			RawGhost = Entry.Race;
			int Time = RawGhost.TotalFinalTime();
			if (isTimeAttack ? Time > BestTime : Time < BestTime)
			{
				BestTime = Time;
				Ghost = RawGhost;
			}
		}
		if (Ghost == null)
		{
			XmlGameOfflineProfile.GhostDataPair GhostDataPair;
			bool noGhostFound;
			GhostDataPair = XmlGameOfflineProfile.GetTrainingGhostForRacing(mode.CurrentTrackName, mode.CurrentWeather, mode.CurrentGameMode, out noGhostFound);
			Appearance.RaceGhostData loadedGhost;
			if (
				GhostDataPair != null &&
				Appearance.RaceGhostData.TryLoad(GhostDataPair.Data, out loadedGhost) &&
				loadedGhost.Version == 5)
			{
				Ghost = loadedGhost;
			}
		}
		return Ghost;
	}

	/// <summary>
	/// Wraps a countdown that starts on construction and calls its action when it ends.
	/// </summary>
	public class DelayedCallback
	{
		private bool restart;
		private DragInput.CountdownTimer mCountDown;

		public DelayedCallback(bool Restart, Action Action, float Duration)
		{
			this.mCountDown = new DragInput.CountdownTimer(Duration, Action);
			this.restart = Restart;
			this.mCountDown.Start();
		}

		public void Finish()
		{
			// endOp receives the restart flag given at construction.
			if (mCountDown != null)
			{
				mCountDown.endOp(restart);
			}
		}

		public bool Update()
		{
			// Advances by Unity's frame delta and reports true once the countdown has stopped.
			mCountDown.Update(UnityEngine.Time.deltaTime);
			bool hasFinished = !mCountDown.IsAnimating();
			return hasFinished;
		}
	}
}
