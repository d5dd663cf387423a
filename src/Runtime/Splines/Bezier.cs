/*
 * Evaluates Bezier curves in Bernstein form: quadratic and cubic positions plus their first
 * derivatives, for Vector3 and, for cubic, single floats. Each one clamps t to [0,1] first except
 * QuadraticFirstDerivative, which uses t as given.
 */
namespace Runtime.Splines
{
	using UnityEngine;

	/*
	 * Class providing static methods for performing Bezier curve operations.
	 */
	public static class Bezier
	{
		public static Vector3 QuadraticInterpolation(Vector3 p0, Vector3 p1, Vector3 p2, float t)
		{
			t = Mathf.Clamp01(t);
			var oneMinusT = 1f - t;
			return oneMinusT * oneMinusT * p0 + 2f * oneMinusT * t * p1 + t * t * p2;
		}

		public static Vector3 QuadraticFirstDerivative(Vector3 p0, Vector3 p1, Vector3 p2, float t)
		{
			// Example: p0 (0,0,0), p1 (1,0,0) and p2 (2,0,0) give (2,0,0) for any t, twice the
			// control spacing.
			return 2f * (1f - t) * (p1 - p0) + 2f * t * (p2 - p1);
		}

		public static Vector3 CubicInterpolation(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
		{
			t = Mathf.Clamp01(t);
			var oneMinusT = 1f - t;
			return oneMinusT * oneMinusT * oneMinusT * p0 + 3f * oneMinusT * oneMinusT * t * p1 + 3f * oneMinusT * t * t * p2 + t * t * t * p3;
		}

		public static Vector3 CubicFirstDerivative(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
		{
			t = Mathf.Clamp01(t);
			var oneMinusT = 1f - t;
			return 3f * oneMinusT * oneMinusT * (p1 - p0) + 6f * oneMinusT * t * (p2 - p1) + 3f * t * t * (p3 - p2);
		}

		/// <summary>
		/// Same cubic basis for one scalar, so a single channel can be interpolated without
		/// building vectors.
		/// </summary>
		public static float CubicInterpolation(float p0, float p1, float p2, float p3, float t)
		{
			t = Mathf.Clamp01(t);
			var oneMinusT = 1f - t;
			return oneMinusT * oneMinusT * oneMinusT * p0 + 3f * oneMinusT * oneMinusT * t * p1 + 3f * oneMinusT * t * t * p2 + t * t * t * p3;
		}

		public static float CubicFirstDerivative(float p0, float p1, float p2, float p3, float t)
		{
			t = Mathf.Clamp01(t);
			var oneMinusT = 1f - t;
			return 3f * oneMinusT * oneMinusT * (p1 - p0) + 6f * oneMinusT * t * (p2 - p1) + 3f * t * t * (p3 - p2);
		}
	}
}
