using Magic.Game.Common.User;

namespace Game
{
	/// <summary>
	/// The settings a race is skied with: mode, track and weather.
	/// </summary>
	public class RaceKey
	{
		public GameMode gameMode;
		public string track = string.Empty;
		public Weather weather;

		public RaceKey(GameMode gameMode, string track, Weather weather)
		{
			this.gameMode = gameMode;
			this.track = track ?? string.Empty;
			this.weather = weather;
		}
	}
}
