namespace Magic.Game.Common.User
{
	/// <summary>
	/// The kind of race the user last chose.
	/// </summary>
	public enum RaceType
	{
		TRAINING
	}
}
