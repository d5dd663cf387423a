// The engine stand-in (UnityEngine): not the engine; only what src calls.

namespace UnityEngine
{
	public static class Random
	{
		private static readonly System.Random source = new System.Random();

		/// <summary>Float in [min, max].</summary>
		public static float Range(float min, float max)
		{
			return min + (float)source.NextDouble() * (max - min);
		}
	}
}
