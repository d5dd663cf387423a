using System.Collections.Generic;
using Splines;

/// <summary>
/// The finish curve of each lane of the race's track ("finish lane x y z ..."): the path a skier
/// takes after the finish line.
/// </summary>
public class FinishCurveSet
{
	private Dictionary<int, List<SplineCurve>> curves = new Dictionary<int, List<SplineCurve>>();

	public void Load()
	{
		List<string[]> lines = TrackFile.Read(State.FetchOrCreate<ModeGameRace>().CurrentTrackName);
		if (lines != null)
		{
			curves = TrackFile.Curves(lines, "finish");
		}
	}

	/// <summary>
	/// The lane's finish curve, or null.
	/// </summary>
	public SplineCurve GetCurve(int lane)
	{
		List<SplineCurve> list;
		return curves.TryGetValue(lane, out list) ? list[0] : null;
	}
}
