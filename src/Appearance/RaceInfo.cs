using System.Collections.Generic;

namespace Appearance
{
	/// <summary>
	/// The skiers of a race (the live one and its ghosts) with their recorded data.
	/// </summary>
	public class RaceInfo
	{
		public List<RaceInfo.SkierData> skierDataList = new List<RaceInfo.SkierData>();

		public void addData(SkierData data)
		{
			this.skierDataList.Add(data);
		}

		public int getSkierCount()
		{
			return this.skierDataList.Count;
		}

		public SkierData readData(int index)
		{
			return this.skierDataList[index];
		}

		/// <summary>
		/// The position in the list of the skier with that index, or -1.
		/// </summary>
		public int searchSkierIdx(int index)
		{
			return this.skierDataList.FindIndex(skier => skier.index == index);
		}

		public class SkierData
		{
			public RaceGhostData data;

			public int index;

			public bool isMain;

			/// <summary>
			/// A recorded run given as its serialized string; data stays null when it does not load.
			/// </summary>
			public SkierData(string ghostData, int index, bool isMain)
			{
				RaceGhostData.TryLoad(ghostData, out this.data);
				this.index = index;
				this.isMain = isMain;
			}
		}
	}
}
