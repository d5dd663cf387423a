/// <summary>
/// Each entry resets the race mode, clears both replay-restart flags and switches straight to the
/// racing state, so every restart begins a fresh live race. ResumePlayIfLoaded sends play mode back
/// to its menu only while the loading state is not attached.
/// </summary>
public class StateGameRaceRestart : State
{
	public StateGameRaceRestart()
	{
	}

	public override void OnEnter()
	{
		base.OnEnter();
		ModeGameRace modeGameRace = State.FetchOrCreate<ModeGameRace>();
		modeGameRace.ResetRace();
		modeGameRace.SetRestartReplay(false);
		modeGameRace.SetRestartSingleGhostReplay(false);
		StartRacing();
	}

	protected void ResumePlayIfLoaded()
	{
		if (!State.FetchOrCreate<StateLoading>().IsAttached())
		{
			State.FetchOrCreate<ModePlay>().GotoModeMenu();
		}
	}

	private void StartRacing()
	{
		SwitchState(State.FetchOrCreate<StateGameRaceRacing>());
	}
}
