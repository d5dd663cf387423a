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
	public bool afu;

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
	public bool A()
	{
		return afT >= stripeLength * 2;
	}

	public void Update(Vector3 start, Vector3 end, Vector3? normal)
	{
		if (afT >= 4)
		{
			Vector3 last = (Vertices[afT - 4] + Vertices[afT - 3]) * 0.5f;
			if (Vector3.Distance(last, (start + end) * 0.5f) < minSegmentLength)
			{
				A(afT - 2, start, null, null);
				A(afT - 1, end, null, null);
				return;
			}
		}
		if (A())
		{
			return;
		}
		A(start, null, null, new Vector2(0f, afT / 2), null);
		A(end, null, null, new Vector2(1f, afT / 2), null);
		if (afT >= 4)
		{
			int a = afT - 4, b = afT - 3, c = afT - 2, d = afT - 1;
			A(a, c, b);
			A(b, c, d);
			if (doubleSided)
			{
				A(a, b, c);
				A(b, d, c);
			}
		}
	}
}
