namespace Game
{
	/// <summary>
	/// A checkpoint passed (its time in ms), or one coming up (isPreCheckPoint).
	/// </summary>
	public class EventCheckPoint : RaceEvent
	{
		public int checkpointIndex;
		public int time;
		public bool isPreCheckPoint;

		public EventCheckPoint(int checkpointIndex, int time, bool isPreCheckPoint)
		{
			this.checkpointIndex = checkpointIndex;
			this.time = time;
			this.isPreCheckPoint = isPreCheckPoint;
		}
	}
}
