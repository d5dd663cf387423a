// The engine stand-in (UnityEngine): not the engine; only what src calls.
// Renderers keep their settings; nothing is drawn.

namespace UnityEngine
{
	public class Renderer : Component
	{
		private Material[] materials = new Material[0];

		public Material sharedMaterial
		{
			get { return materials.Length > 0 ? materials[0] : null; }
			set { materials = new[] { value }; }
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])materials.Clone(); }
			set { materials = (Material[])value.Clone(); }
		}

		public bool enabled { get; set; } = true;

		/// <summary>The old name of shadow casting.</summary>
		public bool castShadows { get; set; } = true;

		public bool receiveShadows { get; set; } = true;

		/// <summary>The world bounds of the mesh it draws (the MeshFilter's, or the skinned mesh).</summary>
		public Bounds bounds
		{
			get
			{
				SkinnedMeshRenderer skin = this as SkinnedMeshRenderer;
				MeshFilter filter = GetComponent<MeshFilter>();
				Mesh mesh = skin != null ? skin.sharedMesh : filter != null ? filter.sharedMesh : null;
				Bounds world = new Bounds();
				if (mesh == null || mesh.vertices.Length == 0)
				{
					world.center = transform.position;
					return world;
				}
				Vector3 min = transform.TransformPoint(mesh.vertices[0]), max = min;
				foreach (Vector3 v in mesh.vertices)
				{
					Vector3 p = transform.TransformPoint(v);
					min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
					max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
				}
				world.SetMinMax(min, max);
				return world;
			}
		}

		/// <summary>The renderer's own material (the shared one until set).</summary>
		public Material material
		{
			get { return sharedMaterial; }
			set { sharedMaterial = value; }
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }

		private Mesh ownMesh;

		/// <summary>The mesh this filter owns: on first read, a copy of the shared one that replaces it.</summary>
		public Mesh mesh
		{
			get
			{
				if (sharedMesh == null || sharedMesh != ownMesh)
				{
					ownMesh = sharedMesh == null ? new Mesh() : Instantiate(sharedMesh);
					sharedMesh = ownMesh;
				}
				return sharedMesh;
			}
			set { sharedMesh = ownMesh = value; }
		}
	}

	/// <summary>The legacy particle emitter; there are no particles to emit.</summary>
	public class ParticleEmitter : Component
	{
		public bool emit { get; set; }
	}
}
