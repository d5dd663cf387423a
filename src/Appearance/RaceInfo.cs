using System.Collections.Generic;

namespace Appearance
{
	/// <summary>
	/// The skiers of a race (the live one and its ghosts) with their recorded data.
	/// </summary>
	public class RaceInfo
	{
		public List<RaceInfo.SkierData> skierDataList = new List<RaceInfo.SkierData>();

		public class SkierData
		{
			public RaceGhostData data;
		}
	}
}
