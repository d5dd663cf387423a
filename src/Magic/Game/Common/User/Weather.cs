namespace Magic.Game.Common.User
{
	/// <summary>
	/// The weather of a race; the user config stores it as its number.
	/// </summary>
	public enum Weather
	{
		SUN = 0,
		ICE = 2,
		SNOW = 4
	}
}
