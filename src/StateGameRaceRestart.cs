public class StateGameRaceRestart : State
{
	public StateGameRaceRestart()
	{
	}

	/// <summary>
	/// Resets the race mode first so StateGameRaceRacing starts from a fresh state.
	/// </summary>
	public override void OnEnter()
	{
		base.OnEnter();
		ModeGameRace modeGameRace = State.FetchOrCreate<ModeGameRace>();
		modeGameRace.aE();
		modeGameRace.C(false);
		modeGameRace.ag(false);
		StartRacing();
	}

	protected void ResumePlayIfLoaded()
	{
		if (!State.FetchOrCreate<StateLoading>().IsAttached())
		{
			State.FetchOrCreate<ModePlay>().ae();
		}
	}

	private void StartRacing()
	{
		SwitchState(State.FetchOrCreate<StateGameRaceRacing>());
	}
}
