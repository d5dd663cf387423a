namespace Game
{
	/// <summary>
	/// Seconds added to a time attack's countdown.
	/// </summary>
	public class EventAddBonusTime : RaceEvent
	{
		public float bonusTime;
	}
}
