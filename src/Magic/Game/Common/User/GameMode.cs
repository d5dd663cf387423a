namespace Magic.Game.Common.User
{
	/// <summary>
	/// The race modes; the config names them (XmlGameModeSettings).
	/// </summary>
	public enum GameMode
	{
		DEFAULT,
		MINIMODE_TIMEATTACK,
		MINIMODE_ROWDY,
		MINIMODE_EXTREME,
		MINIMODE_EXTREMEICE
	}
}
