// The engine stand-in (UnityEngine): not the engine; only what src calls.
// A mesh holds its geometry (there is no renderer to draw it).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		private Vector3[] vertexArray = new Vector3[0];
		private Vector3[] normalArray = new Vector3[0];
		private Vector2[] uvArray = new Vector2[0];
		private Vector2[] uv2Array = new Vector2[0];
		private Color[] colorArray = new Color[0];
		/// <summary>The triangle indices of each submesh.</summary>
		private List<int[]> subMeshes = new List<int[]> { new int[0] };

		public Vector3[] vertices
		{
			get { return (Vector3[])vertexArray.Clone(); }
			set { vertexArray = (Vector3[])value.Clone(); RecalculateBounds(); }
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

		/// <summary>All submeshes' triangles; setting makes them one submesh.</summary>
		public int[] triangles
		{
			get { return subMeshes.SelectMany(t => t).ToArray(); }
			set { subMeshes = new List<int[]> { (int[])value.Clone() }; }
		}

		public int subMeshCount
		{
			get { return subMeshes.Count; }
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

		public Vector2[] uv2
		{
			get { return (Vector2[])uv2Array.Clone(); }
			set { uv2Array = (Vector2[])value.Clone(); }
		}

		public Color[] colors
		{
			get { return (Color[])colorArray.Clone(); }
			set { colorArray = (Color[])value.Clone(); }
		}

		/// <summary>Takes the geometry and submeshes of other (a skinned mesh's pose).</summary>
		internal void CopyFrom(Mesh other)
		{
			vertexArray = other.vertexArray;
			normalArray = other.normalArray;
			uvArray = other.uvArray;
			uv2Array = other.uv2Array;
			colorArray = other.colorArray;
			subMeshes = new List<int[]>(other.subMeshes);
			bounds = other.bounds;
		}

		/// <summary>Appends each instance's mesh (its submesh subMeshIndex), moved by its matrix when useMatrices is
		/// set, into this one: one submesh in all, or one per instance.</summary>
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
		{
			List<Vector3> v = new List<Vector3>(), n = new List<Vector3>();
			List<Vector2> t = new List<Vector2>(), t2 = new List<Vector2>();
			List<Color> c = new List<Color>();
			List<int[]> subs = new List<int[]>();
			foreach (CombineInstance ci in combine)
			{
				Mesh m = ci.mesh;
				Matrix4x4 x = useMatrices ? ci.transform : Matrix4x4.identity;
				int first = v.Count;
				v.AddRange(m.vertexArray.Select(p => (Vector3)(x * new Vector4(p.x, p.y, p.z, 1f))));
				n.AddRange(m.normalArray.Select(p => ((Vector3)(x * new Vector4(p.x, p.y, p.z, 0f))).normalized));
				t.AddRange(m.uvArray);
				t2.AddRange(m.uv2Array);
				c.AddRange(m.colorArray);
				subs.Add(m.subMeshes[ci.subMeshIndex].Select(i => i + first).ToArray());
			}
			vertexArray = v.ToArray();
			normalArray = n.ToArray();
			uvArray = t.ToArray();
			uv2Array = t2.ToArray();
			colorArray = c.ToArray();
			subMeshes = mergeSubMeshes ? new List<int[]> { subs.SelectMany(i => i).ToArray() } : subs;
			RecalculateBounds();
		}
	}

	/// <summary>One mesh to combine, with the matrix that places it.</summary>
	public struct CombineInstance
	{
		public Mesh mesh;
		public int subMeshIndex;
		public Matrix4x4 transform;
	}
}
