namespace Game
{
	/// <summary>
	/// A jump taking off (isJumping) or landed, with its distance.
	/// </summary>
	public class EventJump : RaceEvent
	{
		public bool isJumping;
		public float distance;

		public EventJump(bool isJumping, float distance)
		{
			this.isJumping = isJumping;
			this.distance = distance;
		}
	}
}
