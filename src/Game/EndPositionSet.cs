using System.Collections.Generic;
using Splines;

namespace Game
{
	/// <summary>
	/// The end zones of each lane of the race's track ("end lane x y z ..."): where a finished
	/// skier comes to a stop.
	/// </summary>
	public class EndPositionSet
	{
		private Dictionary<int, List<SplineCurve>> zones = new Dictionary<int, List<SplineCurve>>();

		public void Load()
		{
			List<string[]> lines = TrackFile.Read(State.FetchOrCreate<ModeGameRace>().CurrentTrackName);
			if (lines != null)
			{
				zones = TrackFile.Curves(lines, "end");
			}
		}

		/// <summary>
		/// The lane's end zones, or null.
		/// </summary>
		public List<SplineCurve> GetZones(int lane)
		{
			List<SplineCurve> list;
			return zones.TryGetValue(lane, out list) ? list : null;
		}
	}
}
