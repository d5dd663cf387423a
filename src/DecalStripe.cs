using UnityEngine;

/// <summary>
/// A ribbon decal: each Update gives its two edge points at the head; a new pair of vertices is
/// laid once the head has moved minSegmentLength from the last laid pair (before that the head's
/// pair follows the head), joined to the previous pair by two triangles (four when double sided).
/// It is full after stripeLength pairs.
/// </summary>
public class DecalStripe : DecalBuilder
{
	/// <summary>
	/// Locked: kept when the line is reset.
	/// </summary>
	public bool Locked;

	private readonly int stripeLength;
	private readonly float minSegmentLength;
	private readonly bool doubleSided;

	public DecalStripe(int stripeLength, int size, float width, float lineWidth, float maxSegmentLength, float minSegmentLength, float uvScale, bool continued, bool terrain, bool doubleSided, bool incremental, bool reserved1, bool reserved2) : base(stripeLength * 2, stripeLength * 4, false, true, true, false)
	{
		this.stripeLength = stripeLength;
		this.minSegmentLength = minSegmentLength;
		this.doubleSided = doubleSided;
	}

	/// <summary>
	/// Full: no more pairs fit.
	/// </summary>
	public bool IsFull()
	{
		return VertexCount >= stripeLength * 2;
	}

	public void Update(Vector3 start, Vector3 end, Vector3? normal)
	{
		if (VertexCount >= 4)
		{
			Vector3 last = (Vertices[VertexCount - 4] + Vertices[VertexCount - 3]) * 0.5f;
			if (Vector3.Distance(last, (start + end) * 0.5f) < minSegmentLength)
			{
				SetVertex(VertexCount - 2, start, null, null);
				SetVertex(VertexCount - 1, end, null, null);
				return;
			}
		}
		if (IsFull())
		{
			return;
		}
		AddVertex(start, null, null, new Vector2(0f, VertexCount / 2), null);
		AddVertex(end, null, null, new Vector2(1f, VertexCount / 2), null);
		if (VertexCount >= 4)
		{
			int a = VertexCount - 4, b = VertexCount - 3, c = VertexCount - 2, d = VertexCount - 1;
			AddTriangle(a, c, b);
			AddTriangle(b, c, d);
			if (doubleSided)
			{
				AddTriangle(a, b, c);
				AddTriangle(b, d, c);
			}
		}
	}
}
