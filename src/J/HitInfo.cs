using Geometry;

namespace J
{
	/// <summary>
	/// A ray hit: point, normal, fraction along the ray (reused as contact depth) and the surface.
	/// </summary>
	public struct HitInfo
	{
		public Vector3D Point;
		public Vector3D Normal;
		public double Fraction;
		public Surface HitSurface;

		/// <summary>
		/// The surface type of the hit triangle: 0 ground, 1 obstacle.
		/// </summary>
		public struct Surface
		{
			public int Type;
		}
	}
}
