using System;

namespace DragInput
{
	/// <summary>
	/// Counts a duration down as the owner feeds it elapsed time, then calls its action once.
	/// </summary>
	public class CountdownTimer
	{
		private readonly float duration;

		private readonly Action onFinished;

		private float remaining;

		private bool running;

		public CountdownTimer(float duration, Action onFinished)
		{
			this.duration = duration;
			this.onFinished = onFinished;
		}

		public void Start()
		{
			this.remaining = this.duration;
			this.running = true;
		}

		public void Update(float deltaTime)
		{
			if (!this.running)
			{
				return;
			}
			this.remaining -= deltaTime;
			if (this.remaining <= 0f)
			{
				this.running = false;
				if (this.onFinished != null)
				{
					this.onFinished();
				}
			}
		}

		/// <summary>
		/// Ends the countdown now; a running one calls its action when runAction is set.
		/// </summary>
		public void endOp(bool runAction)
		{
			bool wasRunning = this.running;
			this.running = false;
			if (wasRunning && runAction && this.onFinished != null)
			{
				this.onFinished();
			}
		}

		public bool IsAnimating()
		{
			return this.running;
		}
	}
}
