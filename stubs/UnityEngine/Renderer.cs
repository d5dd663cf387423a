// The engine stand-in (UnityEngine): not the engine; only what src calls.
// Renderers keep their settings; nothing is drawn.

namespace UnityEngine
{
	public class Renderer : Component
	{
		public Material sharedMaterial { get; set; }

		public bool enabled { get; set; } = true;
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
	}
}
