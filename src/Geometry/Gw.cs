using Magic.Game.Common.User;

namespace Geometry
{
	public class Gw
	{
		/// <summary>
		/// The result of one run, as the race hands it to the statistics.
		/// </summary>
		public class RaceResult
		{
			public int TrackId;
			public int Lap;
			public int Weather;
			public GameMode GameMode;
			public RaceType RaceType;
			public int Time;
			public int Rank;
			public int IsMainSkier;
			public int IsCollediTank;
			public int IsPenalty;
			public int BonusTime;
			public int ItemCode;
			public int BoostTime;
			public int Replay;
		}
	}
}
