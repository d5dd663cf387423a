namespace Game
{
	/// <summary>
	/// A crash: the device vibrates.
	/// </summary>
	public class EventVibrate : RaceEvent
	{
	}
}
