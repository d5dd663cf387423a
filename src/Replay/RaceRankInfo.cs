namespace Replay
{
	/// <summary>
	/// One row of a ranking, and the rank of a replayed run: position (rank), time (ms), checkpoints,
	/// the skier's name, location text, location and score (-1 for none).
	/// </summary>
	public class RaceRankInfo
	{
		public int Position;
		public int Time;
		public int NumCheckpoints;
		public string Name;
		public string LocationText;
		public int Location;
		public float Score;
	}
}
