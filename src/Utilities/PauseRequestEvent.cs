namespace Utilities
{
	/// <summary>
	/// Posted to the states when the player asks to pause the race.
	/// </summary>
	public class PauseRequestEvent
	{
	}
}
