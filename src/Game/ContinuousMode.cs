/*
 * A ski mode that never crashes and treats every flag as passed. It only samples time, and its
 * snap distance is the length along the spline track.
 */
using Nullables;

namespace Game
{
	public class ContinuousMode : SkiPlayer
	{
		public ContinuousMode()
		{
			this.crashLimit = 0.4;
		}

		public override bool CheckCrash()
		{
			return false;
		}

		public override bool AllFlagsPassed()
		{
			return true;
		}

		public override void Update()
		{
			this.SampleTime();
		}

		public override double ComputeSnapDistance()
		{
			return this.skierPhysics.splineTrack.GetLengthFromPosition(this.skierPhysics.GetPosition(), false);
		}
	}
}
