using Magic.Game.Common.User;

// Stand-in for the in-game advertising service: it shows no ad and reports nothing. It hands the
// race the result record of a run, built from the values passed in.

/// <summary>
/// The in-game ad service (stand-in).
/// </summary>
public class AdManagerIga : State
{
	/// <summary>
	/// The service.
	/// </summary>
	public AdManagerIga GetInstance()
	{
		return this;
	}

	/// <summary>
	/// Its race tracker.
	/// </summary>
	public AdManagerIga GetRaceTracker()
	{
		return this;
	}

	/// <summary>
	/// The result of a run.
	/// </summary>
	public Geometry.Gw.RaceResult CreateRaceResult(int trackId, int lap, int weather, GameMode gameMode, RaceType raceType, int time, int rank, int isMainSkier, int isCollediTank, int isPenalty, int bonusTime, int itemCode, int boostTime, int replay)
	{
		Geometry.Gw.RaceResult result = new Geometry.Gw.RaceResult();
		result.TrackId = trackId;
		result.Lap = lap;
		result.Weather = weather;
		result.GameMode = gameMode;
		result.RaceType = raceType;
		result.Time = time;
		result.Rank = rank;
		result.IsMainSkier = isMainSkier;
		result.IsCollediTank = isCollediTank;
		result.IsPenalty = isPenalty;
		result.BonusTime = bonusTime;
		result.ItemCode = itemCode;
		result.BoostTime = boostTime;
		result.Replay = replay;
		return result;
	}
}
