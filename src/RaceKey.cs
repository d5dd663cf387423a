using Magic.Game.Common.User;

/// <summary>
/// What a race is set up with: game mode, track and weather.
/// </summary>
public class RaceKey
{
	public GameMode mode;

	public string track;

	public Weather weather;

	public RaceKey(GameMode mode, string track, Weather weather)
	{
		this.mode = mode;
		this.track = track;
		this.weather = weather;
	}
}
