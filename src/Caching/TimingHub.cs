/*
 * Holds one owner's cooldown timers, triggers and jobs, and exposes them to outside code through
 * read-only views built once in the constructor. The views wrap the live lists, so later changes
 * made through the internal lists show up in them. Each instance takes a number from a shared
 * static counter.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using Timing;

namespace Caching
{
	public class TimingHub
	{
		public TimingHub()
		{
			this.jobsView = this.Jobs.AsReadOnly();
			this.cooldownTimersView = this.CooldownTimers.AsReadOnly();
			this.triggersView = this.Triggers.AsReadOnly();
			// Interlocked makes the increment atomic, so instances constructed concurrently still
			// get distinct numbers.
			this.instanceId = Interlocked.Increment(ref TimingHub.instanceCount);
		}

		public ReadOnlyCollection<CooldownTimer> GetCooldownTimers()
		{
			return this.cooldownTimersView;
		}

		public ReadOnlyCollection<Trigger> GetTriggers()
		{
			return this.triggersView;
		}

		public ReadOnlyCollection<Job> GetJobs()
		{
			return this.jobsView;
		}

		public bool IsFirstReady()
		{
			return this.CooldownTimers[0].IsReady();
		}

		public void SetAllEnabled(bool enabled)
		{
			foreach (CooldownTimer timer in this.CooldownTimers)
			{
				timer.SetEnabled(enabled);
				if (enabled && !timer.IsReady())
				{
					// When enabling, any timer that is not ready has Elapsed set back to zero.
					timer.Elapsed = 0.0;
				}
			}
		}

		internal void ClearAll()
		{
			// Clearing keeps the same list objects, so the read-only views stay attached to them.
			this.Triggers.Clear();
			this.CooldownTimers.Clear();
			this.Jobs.Clear();
		}

		private readonly ReadOnlyCollection<CooldownTimer> cooldownTimersView;

		private readonly ReadOnlyCollection<Trigger> triggersView;

		private readonly ReadOnlyCollection<Job> jobsView;

		private readonly int instanceId;

		internal List<CooldownTimer> CooldownTimers = new List<CooldownTimer>();

		internal List<Trigger> Triggers = new List<Trigger>();

		internal List<Job> Jobs = new List<Job>();

		public static Registry<TimingHub> Registry = new Registry<TimingHub>();

		private static int instanceCount;
	}
}
