// The engine stand-in (UnityEngine): not the engine; only what src calls.
// Rigidbodies keep their settings (nothing simulates them); mesh colliders answer ray casts
// against their triangles.
using System;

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

    public class Rigidbody : Component
    {
        /// <summary>
        /// Unlike Unity, where a new Rigidbody is non-kinematic with gravity and collision
        /// detection on, this stub starts kinematic with both off.
        /// </summary>
        public bool isKinematic = true;
        public bool detectCollisions;
        public bool useGravity;
        public float mass = 1f;
        public Vector3 velocity;
    }

    public class Collider : Component
    {
        public bool enabled = true;

        /// <summary>The nearest hit along the ray within maxDistance.</summary>
        public virtual bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            // Gives no hit in this stub; Unity's Collider.Raycast tests the ray against any
            // collider shape.
            hitInfo = default(RaycastHit);
            return false;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            if (sharedMesh == null || !enabled)
                return false;
            Vector3[] v = sharedMesh.vertices;
            int[] t = sharedMesh.triangles;
            bool found = false;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                Vector3 a = transform.TransformPoint(v[t[i]]), b = transform.TransformPoint(v[t[i + 1]]), c = transform.TransformPoint(v[t[i + 2]]);
                Vector3 e1 = b - a, e2 = c - a;
                Vector3 p = Vector3.Cross(ray.direction, e2);
                float det = Vector3.Dot(e1, p);
                if (Math.Abs(det) < 1e-8f)
                    continue;
                Vector3 s = ray.origin - a;
                float u = Vector3.Dot(s, p) / det;
                Vector3 q = Vector3.Cross(s, e1);
                float w = Vector3.Dot(ray.direction, q) / det;
                float d = Vector3.Dot(e2, q) / det;
                if (u < 0f || w < 0f || u + w > 1f || d < 0f || d > maxDistance || (found && d >= hitInfo.distance))
                    continue;
                Vector3 n = Vector3.Cross(e1, e2).normalized;
                hitInfo = new RaycastHit { point = ray.origin + ray.direction * d, normal = Vector3.Dot(n, ray.direction) > 0f ? -n : n, distance = d };
                found = true;
            }
            return found;
        }
    }
}
