using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The geometry of one decal (vertices with colour and uv, triangles), for a DecalMesh to draw.
/// </summary>
public class DecalBuilder
{
	/// <summary>
	/// The number of vertices.
	/// </summary>
	public int VertexCount;

	public readonly List<Vector3> Vertices = new List<Vector3>();
	public readonly List<Color32> Colors = new List<Color32>();
	public readonly List<Vector2> Uvs = new List<Vector2>();
	public readonly List<int> Triangles = new List<int>();

	public DecalBuilder(int vertexCapacity, int triangleCapacity, bool normals, bool colors, bool uvs, bool tangents)
	{
		Vertices.Capacity = vertexCapacity;
		Triangles.Capacity = triangleCapacity * 3;
	}

	/// <summary>
	/// Adds a triangle.
	/// </summary>
	public void AddTriangle(int a, int b, int c)
	{
		Triangles.Add(a);
		Triangles.Add(b);
		Triangles.Add(c);
	}

	/// <summary>
	/// Adds a vertex.
	/// </summary>
	public void AddVertex(Vector3 position, Vector3? normal, Color32? color, Vector2? uv, Vector4? tangent)
	{
		Vertices.Add(position);
		Colors.Add(color ?? new Color32(255, 255, 255, 255));
		Uvs.Add(uv ?? Vector2.zero);
		VertexCount = Vertices.Count;
	}

	/// <summary>
	/// Moves a vertex (and recolours it, when a colour is given).
	/// </summary>
	public void SetVertex(int index, Vector3 position, Color32? color, Vector2? uv)
	{
		Vertices[index] = position;
		if (color.HasValue)
		{
			Colors[index] = color.Value;
		}
		if (uv.HasValue)
		{
			Uvs[index] = uv.Value;
		}
	}

	/// <summary>
	/// Adds a copy of another decal's vertex.
	/// </summary>
	public void AddVertexOf(DecalBuilder other, int index)
	{
		AddVertex(other.Vertices[index], null, other.Colors[index], other.Uvs[index], null);
	}

	/// <summary>
	/// Recolours a vertex.
	/// </summary>
	public void SetVertexColor(int index, Color32 color)
	{
		Colors[index] = color;
	}
}
