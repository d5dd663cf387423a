using System.Collections.Generic;
using System.Globalization;
using Geometry;
using J;
using Splines;
using Utilities;

/// <summary>
/// The gates of each lane ("gate lane x y z x y z": the two poles), in lane order, each with its
/// distance along the lane's spline.
/// </summary>
public class PhysicFlags
{
	public List<LaneFlag> Lanes = new List<LaneFlag>();

	private readonly string trackName;
	private readonly List<SplineCurve> lanes;

	public PhysicFlags(RaceClock clock, string trackName, List<SplineCurve> lanes, bool reserved)
	{
		this.trackName = trackName;
		this.lanes = lanes;
	}

	/// <summary>
	/// Loads the gates; false when the track has no data.
	/// </summary>
	public bool Load()
	{
		List<string[]> lines = TrackFile.Read(trackName);
		if (lines == null)
		{
			AppGlobals.LogError("PhysicFlags: no track data for " + trackName, null);
			return false;
		}
		foreach (SplineCurve lane in lanes)
		{
			Lanes.Add(new LaneFlag());
		}
		foreach (string[] words in lines)
		{
			int lane;
			if (words[0] != "gate" || !int.TryParse(words[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out lane) || lane >= lanes.Count)
			{
				continue;
			}
			Vector3D[] poles = TrackFile.Points(words, 2);
			Game.Gate gate = new Game.Gate(Lanes[lane].Gates.Count, poles[0], poles[1]);
			gate.Spacing = lanes[lane].GetLengthFromPosition((poles[0] + poles[1]) * 0.5, false);
			Lanes[lane].Gates.Add(gate);
		}
		return true;
	}
}

/// <summary>
/// The gates of one lane.
/// </summary>
public class LaneFlag
{
	public List<Game.Gate> Gates = new List<Game.Gate>();
}
