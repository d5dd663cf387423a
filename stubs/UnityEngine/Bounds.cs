// The engine stand-in (UnityEngine): not the engine; only what src calls.

namespace UnityEngine
{
	public struct Bounds
	{
		public Vector3 center;
		public Vector3 extents;

		public void SetMinMax(Vector3 min, Vector3 max)
		{
			extents = (max - min) * 0.5f;
			center = min + extents;
		}

		public Vector3 size
		{
			get { return extents * 2f; }
		}
	}
}
