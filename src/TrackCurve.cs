using System.Collections.Generic;
using Splines;
using Utilities;

/// <summary>
/// The lane splines of a track, lane by lane ("lane n x y z x y z ...").
/// </summary>
public class TrackCurve
{
	public List<SplineCurve> Lanes = new List<SplineCurve>();

	private readonly string trackName;

	public TrackCurve(string trackName)
	{
		this.trackName = trackName;
	}

	/// <summary>
	/// Loads the lanes; false when the track has none.
	/// </summary>
	public bool Load()
	{
		List<string[]> lines = TrackFile.Read(trackName);
		if (lines == null)
		{
			AppGlobals.LogError("TrackCurve: no track data for " + trackName, null);
			return false;
		}
		Dictionary<int, List<SplineCurve>> lanes = TrackFile.Curves(lines, "lane");
		for (int lane = 0; lanes.ContainsKey(lane); lane++)
		{
			Lanes.Add(lanes[lane][0]);
		}
		return Lanes.Count > 0;
	}
}
