namespace Game
{
	/// <summary>
	/// Something that happened to a skier in a frame, for the HUD and the device (SkiPlayer.PassEvents).
	/// </summary>
	public class RaceEvent
	{
	}
}
