namespace J
{
	/// <summary>
	/// A race clock stepping at a fixed rate (steps per second).
	/// </summary>
	public class FixedClock : RaceClock
	{
		private readonly double step;

		public FixedClock(double hz)
		{
			step = 1.0 / hz;
		}

		public override double StepDuration()
		{
			return step;
		}
	}
}
