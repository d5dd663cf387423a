using System;
using System.Collections.Generic;
using Geometry;
using UnityEngine;

/// <summary>
/// A Catmull-Rom spline through nodes placed at parameters 0..1, with orientations blended
/// between nodes. Only the members DSplineController and SplineCurve use.
/// </summary>
public class DSplineInterpolator : MonoBehaviour
{
	private readonly List<Vector3D> positions = new List<Vector3D>();
	private readonly List<Frame3D> rotations = new List<Frame3D>();
	private readonly List<double> parameters = new List<double>();

	/// <summary>
	/// Ready to interpolate (the callback and wrap mode are not used).
	/// </summary>
	public void A(Action onEnd, bool withRotations, WrapMode mode)
	{
	}

	public void a()
	{
		Reset();
	}

	public void Reset()
	{
		positions.Clear();
		rotations.Clear();
		parameters.Clear();
	}

	public void A(Vector3D position, Frame3D rotation, double parameter, Vector2D tension)
	{
		positions.Add(position);
		rotations.Add(rotation);
		parameters.Add(parameter);
	}

	/// <summary>
	/// Closes the loop: the first node again at that parameter.
	/// </summary>
	public void b(double closingParameter)
	{
		if (positions.Count > 0)
		{
			A(positions[0], rotations[0], closingParameter, default(Vector2D));
		}
	}

	/// <summary>
	/// The number of segments (the sampling step is scaled by it).
	/// </summary>
	public double A()
	{
		return Math.Max(1, positions.Count - 1);
	}

	public Vector3D A(double t)
	{
		Vector3D position = Vector3D.Zero;
		Frame3D rotation = Frame3D.Identity;
		A(t, ref position, ref rotation);
		return position;
	}

	public void A(double t, ref Vector3D position, ref Frame3D rotation)
	{
		int count = positions.Count;
		if (count == 0)
		{
			return;
		}
		int i = 0;
		while (i < count - 2 && t > parameters[i + 1])
		{
			i++;
		}
		if (count == 1)
		{
			position = positions[0];
			rotation = rotations[0];
			return;
		}
		double span = parameters[i + 1] - parameters[i];
		double u = span > 0.0 ? Math.Max(0.0, Math.Min(1.0, (t - parameters[i]) / span)) : 0.0;
		Vector3D p0 = positions[Math.Max(i - 1, 0)], p1 = positions[i], p2 = positions[i + 1], p3 = positions[Math.Min(i + 2, count - 1)];
		double u2 = u * u, u3 = u2 * u;
		position = 0.5 * (2.0 * p1 + (p2 - p0) * u + (2.0 * p0 - 5.0 * p1 + 4.0 * p2 - p3) * u2 + (3.0 * p1 - p0 - 3.0 * p2 + p3) * u3);
		rotation = Frame3D.Slerp(rotations[i], rotations[i + 1], u);
	}
}
