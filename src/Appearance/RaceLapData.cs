using System.Collections.Generic;
using ProtoBuf;
using Replay;

namespace Appearance
{
	/// <summary>
	/// One recorded lap of a ghost: the input and position stream, the lane, the checkpoint and
	/// final times (ms) and the lap's statistics (speed and jump distance in thousandths).
	/// </summary>
	[ProtoContract]
	public class RaceLapData
	{
		[ProtoMember(1)]
		public KeyEventStream raceData = new KeyEventStream();

		[ProtoMember(2)]
		public List<int> checkPointList = new List<int>();

		[ProtoMember(3)]
		public int finalTime;

		[ProtoMember(4)]
		public int crashCounter;

		[ProtoMember(5)]
		public int maxSpeed;

		[ProtoMember(6)]
		public int maxJumpDistance;

		[ProtoMember(7)]
		public int distance;

		[ProtoMember(8)]
		public int laneIdx;

		/// <summary>
		/// The last clock frame of a recording; 0 while it is still being recorded.
		/// </summary>
		[ProtoMember(9)]
		public int maxFrameForReplay;

		public override string ToString()
		{
			return " lane " + laneIdx + " time " + finalTime + " checkpoints " + string.Join(",", checkPointList) + " crashes " + crashCounter;
		}
	}
}
