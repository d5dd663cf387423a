using Geometry;

namespace J
{
	/// <summary>
	/// A ray hit: point, normal, fraction along the ray (reused as contact depth) and the surface.
	/// </summary>
	public struct HitInfo
	{
		public Vector3D Bcw;
		public Vector3D Bcv;
		public double Bcu;
		public Surface BcV;

		/// <summary>
		/// The surface type of the hit triangle: 0 ground, 1 obstacle.
		/// </summary>
		public struct Surface
		{
			public int Bcj;
		}
	}
}
