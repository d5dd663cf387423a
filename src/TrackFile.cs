using System;
using System.Collections.Generic;
using System.Globalization;
using Geometry;
using UnityEngine;

/// <summary>
/// A track's physics data, Resources/Tracks/&lt;track&gt;: one item a line, a keyword and its numbers
/// ("#" starts a comment), read by the track loaders (TrackPhysics, TrackCurve, PhysicFlags,
/// FinishCurveSet, EndPositionSet).
/// </summary>
public static class TrackFile
{
	/// <summary>
	/// The lines of the track's file split into words, or null when the track has none.
	/// </summary>
	public static List<string[]> Read(string trackName)
	{
		TextAsset asset = Resources.Load("Tracks/" + trackName) as TextAsset;
		if (asset == null)
		{
			return null;
		}
		List<string[]> lines = new List<string[]>();
		foreach (string line in asset.text.Split('\n'))
		{
			string text = line.Trim();
			if (text.Length > 0 && !text.StartsWith("#"))
			{
				lines.Add(text.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
			}
		}
		return lines;
	}

	public static double Number(string text)
	{
		return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// The points given as x y z triples from word first on.
	/// </summary>
	public static Vector3D[] Points(string[] words, int first)
	{
		Vector3D[] points = new Vector3D[(words.Length - first) / 3];
		for (int i = 0; i < points.Length; i++)
		{
			points[i] = new Vector3D(Number(words[first + i * 3]), Number(words[first + i * 3 + 1]), Number(words[first + i * 3 + 2]));
		}
		return points;
	}

	/// <summary>
	/// The curves of the lines "keyword lane x y z x y z ..." of each lane.
	/// </summary>
	public static Dictionary<int, List<Splines.SplineCurve>> Curves(List<string[]> lines, string keyword)
	{
		Dictionary<int, List<Splines.SplineCurve>> curves = new Dictionary<int, List<Splines.SplineCurve>>();
		foreach (string[] words in lines)
		{
			if (words[0] == keyword)
			{
				int lane = int.Parse(words[1], CultureInfo.InvariantCulture);
				if (!curves.ContainsKey(lane))
				{
					curves[lane] = new List<Splines.SplineCurve>();
				}
				curves[lane].Add(new Splines.SplineCurve(Points(words, 2), 1.0));
			}
		}
		return curves;
	}
}
