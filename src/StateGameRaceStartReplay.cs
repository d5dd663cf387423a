/*
 * Short-lived state that starts a replay. The caller sets ReplayData, and optionally RankInfo and
 * IsSingleGhostReplay; OnEnter hands them to the race mode and the racing state and then switches
 * to StateGameRaceRacing.
 */
using Appearance;
using Replay;

public class StateGameRaceStartReplay : State
{
	/// <summary>
	/// Used as a flag: any nonzero value means a single-ghost replay.
	/// </summary>
	public int IsSingleGhostReplay;
	public RaceRankInfo RankInfo;
	public RaceGhostData ReplayData;

	public StateGameRaceStartReplay() { }

	public override void OnExit()
	{
		// The fields are cleared after base.OnExit, so each replay start must set ReplayData again.
		base.OnExit();
		this.ReplayData = null;
		this.RankInfo = null;
		this.IsSingleGhostReplay = 0;
	}

	public override void OnEnter()
	{
		base.OnEnter();
		ModeGameRace modeGameRace = State.FetchOrCreate<ModeGameRace>();
		// Without a supplied RankInfo, one is built from the ghost: position and checkpoint count
		// from SkiSetup, and time as the sum of the lap final times. ReplayData must be set by
		// this point.
		if (this.RankInfo == null)
		{
			this.RankInfo = new RaceRankInfo();
			this.RankInfo.Position = this.ReplayData.SkiSetup.MaxPosition;
			this.RankInfo.Time = this.ReplayData.TotalFinalTime();
			this.RankInfo.NumCheckpoints = this.ReplayData.SkiSetup.NumCheckpoints;
		}
		modeGameRace.SetReplay(true);
		modeGameRace.SetReplayData(this.ReplayData, this.RankInfo);
		modeGameRace.SetSingleGhostReplay(this.IsSingleGhostReplay != 0);
		StateGameRaceRacing stateGameRaceRacing = State.FetchOrCreate<StateGameRaceRacing>();
		stateGameRaceRacing.IsSingleGhostReplay = this.IsSingleGhostReplay;
		this.SwitchState(State.FetchOrCreate<StateGameRaceRacing>());
	}
}
