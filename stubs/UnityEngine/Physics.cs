// The engine stand-in (UnityEngine): not the engine; only what src calls.
// There is no physics engine: colliders report no hit and bodies do not move by themselves.

namespace UnityEngine
{
	public struct Ray
	{
		public Vector3 origin;
		public Vector3 direction;

		public Ray(Vector3 origin, Vector3 direction)
		{
			this.origin = origin;
			this.direction = direction.normalized;
		}
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public Vector3 normal;
		public float distance;
	}

	public class Collider : Component
	{
		/// <summary>No physics: nothing is hit.</summary>
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			return false;
		}
	}

	public class MeshCollider : Collider
	{
	}
}
