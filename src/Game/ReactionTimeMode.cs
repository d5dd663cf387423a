using Nullables;
using UnityEngine;

namespace Game
{
	public class ReactionTimeMode : SkiPlayer
	{
		public ReactionTimeMode()
		{
			this.SpeedFactor = 3.0;
		}

		/// <summary>
		/// A positive base score loses 0.25, down to 0 at the least; zero or negative scores are
		/// returned unchanged.
		/// </summary>
		public override double GetScoreValue()
		{
			double score = base.GetScoreValue();
			if (score > 0.0)
			{
				score = f.MathUtil.Max(0.0, score - 0.25);
			}
			return score;
		}
	}
}
