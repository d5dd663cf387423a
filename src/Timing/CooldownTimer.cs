namespace Timing
{
	/// <summary>
	/// A cooldown: ready once Elapsed has reached its duration, while it is enabled.
	/// </summary>
	public class CooldownTimer
	{
		private readonly double duration;

		private bool enabled = true;

		public CooldownTimer(double duration)
		{
			this.duration = duration;
		}

		public double Elapsed { get; set; }

		public bool IsReady()
		{
			return this.enabled && this.Elapsed >= this.duration;
		}

		public void SetEnabled(bool enabled)
		{
			this.enabled = enabled;
		}
	}
}
