/*
 * Treats a 2D line as the points p where Dot(Normal, p) equals Offset, and sorts points by the
 * sign of Dot(Normal, p) minus Offset.
 */
namespace Cameras
{
	public class LineEquation
	{
		public double Offset;

		public Geometry.Vector2D Normal;

		public LineEquation(LineEquation other)
		{
			Normal = other.Normal;
			Offset = other.Offset;
		}

		public LineEquation(Geometry.Vector2D normal, double offset)
		{
			Normal = normal;
			Offset = offset;
		}

		public LineEquation(Geometry.Vector2D normal, Geometry.Vector2D point)
		{
			Normal = normal;
			Offset = Geometry.Vector2D.Dot(normal, point);
		}

		/// <summary>
		/// Gives the true distance only for a unit Normal; otherwise the result is scaled by
		/// Normal's length.
		/// </summary>
		public double SignedDistance(Geometry.Vector2D point)
		{
			double distance = Geometry.Vector2D.Dot(Normal, point) - Offset;
			return distance;
		}

		/// <summary>
		/// Example: Normal (0,1), Offset 2 and point (5,3) give distance 1, so side 1.
		/// </summary>
		public int SideOf(Geometry.Vector2D point)
		{
			double distance = SignedDistance(point);
			if (distance < 0.0)
			{
				return -1;
			}
			if (distance > 0.0)
			{
				return 1;
			}
			return 0;
		}
	}
}
