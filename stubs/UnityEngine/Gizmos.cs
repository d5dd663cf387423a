// The engine stand-in (UnityEngine): not the engine; only what src calls.

namespace UnityEngine
{
	/// <summary>Editor scene-view drawing; there is no scene view, so nothing is drawn.</summary>
	public static class Gizmos
	{
		public static Color color { get; set; }

		public static void DrawLine(Vector3 from, Vector3 to)
		{
		}

		public static void DrawCube(Vector3 center, Vector3 size)
		{
		}
	}
}
