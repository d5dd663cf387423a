using System.Collections.Generic;
using Geometry;

namespace J
{
	/// <summary>
	/// The race's physics manager: counts fixed frames (Frame, the time is Frame steps) and holds the
	/// collision world that the track registers (triangle meshes with a surface type per triangle,
	/// in numbered, named layers) for the ray casts of the board and the crash tests.
	/// </summary>
	public abstract class RaceClock
	{
		/// <summary>
		/// The frame counter; the race time is derived from it.
		/// </summary>
		public int Frame;

		private readonly List<CollisionMesh> meshes = new List<CollisionMesh>();

		/// <summary>
		/// The fixed step in seconds.
		/// </summary>
		public abstract double StepDuration();

		/// <summary>
		/// The simulated time: Frame steps.
		/// </summary>
		public double SimulatedTime()
		{
			return Frame * StepDuration();
		}

		/// <summary>
		/// Starts an empty world at frame 0.
		/// </summary>
		public void InitWorld()
		{
			meshes.Clear();
			Frame = 0;
		}

		/// <summary>
		/// Back to frame 0 (a race restart), the world stays.
		/// </summary>
		public void Reset()
		{
			Frame = 0;
		}

		public void AddMesh(CollisionMesh mesh)
		{
			meshes.Add(mesh);
		}

		/// <summary>
		/// Switches every mesh of the named layer on or off.
		/// </summary>
		public void SetLayerEnabled(string layer, bool enabled)
		{
			foreach (CollisionMesh mesh in meshes)
			{
				if (mesh.Layer == layer)
				{
					mesh.Enabled = enabled;
				}
			}
		}

		public bool RayCast(out HitInfo hit, Vector3D from, Vector3D to, bool nearest)
		{
			return RayCast(out hit, from, to, 0xFFFFFFFFu, nearest);
		}

		/// <summary>
		/// Casts the segment from..to against the enabled meshes whose layer bit is in the mask; the
		/// hit nearest to from (or the first found), with Fraction the fraction along the segment and the
		/// normal facing the ray's start.
		/// </summary>
		public bool RayCast(out HitInfo hit, Vector3D from, Vector3D to, uint layerMask, bool nearest)
		{
			hit = default(HitInfo);
			bool found = false;
			Vector3D dir = to - from;
			foreach (CollisionMesh mesh in meshes)
			{
				if (!mesh.Enabled || (layerMask & (1u << mesh.LayerIndex)) == 0)
				{
					continue;
				}
				for (int i = 0; i < mesh.Types.Length; i++)
				{
					Vector3D v0 = mesh.Vertices[mesh.Triangles[i * 3]];
					Vector3D e1 = mesh.Vertices[mesh.Triangles[i * 3 + 1]] - v0;
					Vector3D e2 = mesh.Vertices[mesh.Triangles[i * 3 + 2]] - v0;
					Vector3D p = Vector3D.Cross(dir, e2);
					double det = Vector3D.Dot(e1, p);
					if (det > -1e-12 && det < 1e-12)
					{
						continue;
					}
					double inv = 1.0 / det;
					Vector3D s = from - v0;
					double u = Vector3D.Dot(s, p) * inv;
					if (u < 0.0 || u > 1.0)
					{
						continue;
					}
					Vector3D q = Vector3D.Cross(s, e1);
					double v = Vector3D.Dot(dir, q) * inv;
					if (v < 0.0 || u + v > 1.0)
					{
						continue;
					}
					double t = Vector3D.Dot(e2, q) * inv;
					if (t < 0.0 || t > 1.0 || (found && t >= hit.Fraction))
					{
						continue;
					}
					Vector3D normal = Vector3D.Cross(e1, e2);
					normal.Normalize();
					if (Vector3D.Dot(normal, dir) > 0.0)
					{
						normal = -normal;
					}
					hit.Point = from + dir * t;
					hit.Normal = normal;
					hit.Fraction = t;
					hit.HitSurface.Type = mesh.Types[i];
					found = true;
					if (!nearest)
					{
						return true;
					}
				}
			}
			return found;
		}

		/// <summary>
		/// Collides a proxy body with the world: it touches an obstacle when a segment of one
		/// unit down through its position meets an obstacle (surface type 1).
		/// </summary>
		public void CollideBody(PhysicsBody body)
		{
			Vector3D position = body.Pose.GetPosition();
			HitInfo hit;
			body.HitObstacle = RayCast(out hit, position + Vector3D.UnitY, position - Vector3D.UnitY, true) && hit.HitSurface.Type == 1;
		}
	}

	/// <summary>
	/// One collision mesh of the track: vertices, triangles (three indices each) and the surface
	/// type of each triangle (0 ground, 1 obstacle), in a layer.
	/// </summary>
	public class CollisionMesh
	{
		public string Layer;
		public int LayerIndex;
		public bool Enabled = true;
		public Vector3D[] Vertices;
		public int[] Triangles;
		public int[] Types;
	}
}
