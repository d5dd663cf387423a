// The engine stand-in (UnityEngine): not the engine; only what src calls.

namespace UnityEngine
{
	public enum SkinQuality
	{
		Auto = 0,
		Bone1 = 1,
		Bone2 = 2,
		Bone4 = 4,
	}

	/// <summary>A skinned model's renderer; it keeps its skin quality (nothing is drawn).</summary>
	public class SkinnedMeshRenderer : Renderer
	{
		public SkinQuality quality { get; set; }
	}
}
