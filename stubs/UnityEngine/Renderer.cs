// The engine stand-in (UnityEngine): not the engine; only what src calls.
// Renderers keep their settings; nothing is drawn.

namespace UnityEngine
{
	public class Renderer : Component
	{
		public Material sharedMaterial { get; set; }

		public bool enabled { get; set; } = true;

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
	}

	/// <summary>The legacy particle emitter; there are no particles to emit.</summary>
	public class ParticleEmitter : Component
	{
		public bool emit { get; set; }
	}
}
