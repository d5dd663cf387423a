// The engine stand-in (UnityEngine): not the engine; only what src calls.
// A mesh holds its geometry (there is no renderer to draw it).

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		private Vector3[] vertexArray = new Vector3[0];
		private Vector3[] normalArray = new Vector3[0];
		private Vector2[] uvArray = new Vector2[0];
		private int[] triangleArray = new int[0];

		public Vector3[] vertices
		{
			get { return (Vector3[])vertexArray.Clone(); }
			set { vertexArray = (Vector3[])value.Clone(); }
		}

		public Vector3[] normals
		{
			get { return (Vector3[])normalArray.Clone(); }
			set { normalArray = (Vector3[])value.Clone(); }
		}

		public Vector2[] uv
		{
			get { return (Vector2[])uvArray.Clone(); }
			set { uvArray = (Vector2[])value.Clone(); }
		}

		public int[] triangles
		{
			get { return (int[])triangleArray.Clone(); }
			set { triangleArray = (int[])value.Clone(); }
		}

		public Bounds bounds { get; set; }

		/// <summary>Bounds of the vertices.</summary>
		public void RecalculateBounds()
		{
			if (vertexArray.Length == 0)
			{
				bounds = new Bounds();
				return;
			}
			Vector3 min = vertexArray[0];
			Vector3 max = vertexArray[0];
			foreach (Vector3 v in vertexArray)
			{
				min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
				max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
			}
			Bounds result = new Bounds();
			result.SetMinMax(min, max);
			bounds = result;
		}

		/// <summary>Reorders data for the GPU in the engine; without a GPU the mesh stays as it is.</summary>
		public void Optimize()
		{
		}
	}
}
