using System;
using Magic.Gui.Unity.Reader;

/// <summary>
/// The pause menu shown during a race.
/// </summary>
public class StateGameRacePaused : StateGameMenuBar
{
    /// <summary>
    /// Back button.
    /// </summary>
    public Magic.Gui.Unity.Controls.Button ButtonBack;

    /// <summary>
    /// Replay button.
    /// </summary>
    public Magic.Gui.Unity.Controls.Button ButtonReplay;

    /// <summary>
    /// Restart button.
    /// </summary>
    public Magic.Gui.Unity.Controls.Button ButtonRestart;

    /// <summary>
    /// Settings button.
    /// </summary>
    public Magic.Gui.Unity.Controls.Button ButtonSettings;

    /// <summary>
    /// True if the race is being resumed.
    /// </summary>
    private bool isResuming;

    /// <summary>
    /// The racing mode.
    /// </summary>
    private ModeGameRace raceMode;

    /// <summary>
    /// True while the menu is open.
    /// </summary>
    private bool isOpen;

    /// <summary>
    /// Switches to another state.
    /// </summary>
    protected override void SwitchToState(State state)
    {
        // The overlay is hidden before switching, so the other state does not show over it.
        State.FetchOrCreate<StateGameRaceOverlay>().SetVisible(false);
        base.SwitchToState(state);
        // Cleared after the switch, since the base switch may still consult the menu state.
        this.isOpen = false;
    }

    /// <summary>
    /// Called when the back action is requested.
    /// </summary>
    protected override void OnRefreshRequested()
    {
        // If a sub-state was closed, only the overlay returns; otherwise back leaves the race via
        // save and the start menu.
        if (this.TryCloseState())
        {
            State.FetchOrCreate<StateGameRaceOverlay>().SetVisible(true);
        }
        else
        {
            this.DismissHintFor(this.ButtonBack);
            this.OpenSaveGameThen(new Action(this.OpenStartMenu));
        }
    }

    public override void OnEnter(ControlNode node)
    {
        base.OnEnter(node);
    }

    /// <summary>
    /// Called when the state is cleared.
    /// </summary>
    public override void OnExit()
    {
        base.OnExit();
        // Pause is kept only when leaving towards the resume state; any other exit unpauses the
        // mode.
        State.FetchOrCreate<ModeGameRace>().SetPaused(this.isResuming);
        State.FetchOrCreate<MenuBarManager>().BarStates.Remove(this);
        this.isOpen = false;
    }

    /// <summary>
    /// Called when the state is loaded.
    /// </summary>
    public override void OnEnter()
    {
        // Reset before loading so an earlier resume does not leak into this opening.
        this.isResuming = false;
        base.OnEnter();
        this.PushState<StateTopBar>().ShowNickname();
        State.FetchOrCreate<MenuBarManager>().BarStates.Add(this);
        this.SetGuiLayout(GuiReader.ReadRoot(this, "StateGameRacePaused"));
        this.InitializeMenu();
        this.raceMode = State.FetchOrCreate<ModeGameRace>();
        // The mode is paused as soon as the menu opens; OnExit decides whether it stays
        // paused.
        this.raceMode.SetPaused(true);
        this.ButtonRestart.OnClick = this.OnRestartClicked;
        this.ButtonBack.OnClick = this.OnBackClicked;
        this.ButtonReplay.OnClick = this.OnReplayClicked;
        this.ButtonSettings.OnClick = this.OnSettingsClicked;
        // Restart is offered only while credit3TC is zero.
        this.ButtonRestart.SetEnabled(this.raceMode.credit3TC == 0L);
        this.ButtonReplay.SetEnabled(this.raceMode.RaceWorld.IsRunning());
        this.Parent.OpenState(State.FetchOrCreate<StateGameRaceOverlay>(), this);
        this.isOpen = true;
    }

    /// <summary>
    /// Handles the menu key.
    /// </summary>
    public override void ConsumeBackKey(ref bool handled)
    {
        // The menu key is ignored while the menu bar is hidden, and is then left unhandled for others.
        if (!CanvasMenuBar.IsVisible)
        {
            return;
        }
        handled = true;
        if (this.TryCloseState())
        {
            State.FetchOrCreate<StateGameRaceOverlay>().SetVisible(true);
        }
        else
        {
            this.ResumeRace();
        }
    }

    /// <summary>
    /// Tries to close the state.
    /// </summary>
    protected override bool TryCloseState()
    {
        // isOpen becomes true when a sub-state was closed, because the menu itself is showing
        // again.
        if (base.TryCloseState())
        {
            this.isOpen = true;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Called when a button was pressed.
    /// </summary>
    protected virtual void OnButtonPressed(Magic.Gui.Unity.Controls.Button button)
    {
    }

    /// <summary>
    /// Resumes the race.
    /// </summary>
    public void ResumeRace()
    {
        this.Parent.CloseState(State.FetchOrCreate<StateGameRaceOverlay>());
        this.TryCloseState();
        // Set before entering the resume state so OnExit keeps the mode paused until the
        // resume finishes.
        this.isResuming = true;
        this.SwitchState(State.FetchOrCreate<StateGameRaceResume>());
    }

    /// <summary>
    /// Saves the game, then starts the replay.
    /// </summary>
    private void SaveThenStartReplay()
    {
        this.OpenSaveGameThen(new Action(this.StartReplay));
    }

    /// <summary>
    /// Starts the replay of the race.
    /// </summary>
    private void StartReplay()
    {
        if (this.Parent is State)
        {
            ModeGameRace race = State.FetchOrCreate<ModeGameRace>();
            race.RaceWorld.RecordReplayEnd();
            StateGameRaceStartReplay startReplay = State.FetchOrCreate<StateGameRaceStartReplay>();
            // A ghost replay plays the first ghost's recorded events; otherwise the live skier's
            // run is replayed.
            if (State.FetchOrCreate<StateGameRaceRacing>().IsSingleGhostReplay != 0)
            {
                startReplay.ReplayData = race.RaceInfo.readData(race.RaceInfo.searchSkierIdx(0)).data;
            }
            else
            {
                startReplay.ReplayData = race.RaceWorld.getLiveSkier().Race;
            }
            // Passed on so the next racing state keeps IsSingleGhostReplay (0, 1 or 2) and skips
            // loading all profile ghosts.
            startReplay.IsSingleGhostReplay = State.FetchOrCreate<StateGameRaceRacing>().IsSingleGhostReplay;
            State parentState = this.Parent as State;
            parentState.SwitchState(State.FetchOrCreate<StateGameRaceStartReplay>());
        }
    }

    /// <summary>
    /// Restarts the race.
    /// </summary>
    private void RestartRace()
    {
        if (this.Parent is State)
        {
            this.DismissHintFor(this.ButtonRestart);
            State parentState = this.Parent as State;
            parentState.SwitchState(State.FetchOrCreate<StateGameRaceRestart>());
        }
    }

    /// <summary>
    /// Opens the race start menu.
    /// </summary>
    private void OpenStartMenu()
    {
        if (this.Parent is State)
        {
            State parentState = this.Parent as State;
            parentState.SwitchState(State.FetchOrCreate<StateGameRaceStartMenu>());
        }
    }

    /// <summary>
    /// Called when the state is hidden.
    /// </summary>
    public override void OnHidden()
    {
        this.SetInputBlocked(false);
        base.OnHidden();
    }

    private void OnRestartClicked(Magic.Gui.Unity.Controls.Button button)
    {
        this.OpenSaveGameThen(new Action(this.RestartRace));
    }

    private void OnBackClicked(Magic.Gui.Unity.Controls.Button button)
    {
        this.OnRefreshRequested();
    }

    private void OnReplayClicked(Magic.Gui.Unity.Controls.Button button)
    {
        this.TryCloseState();
        // Deferred by one second so the menu finishes closing before the save and replay
        // start.
        Timer.RunAfter(new Action(this.SaveThenStartReplay), 1);
    }

    private void OnSettingsClicked(Magic.Gui.Unity.Controls.Button button)
    {
        this.SwitchToState(State.FetchOrCreate<StateGameOptions>());
    }
}
