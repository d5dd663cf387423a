/*
 * Draws a ribbon on a shared decal mesh from one pair of edge points per step. SetEndpoints, or
 * SetCentre spreading LineWidth along a side direction, adds samples to two anchors. Advance reads
 * both anchors at alpha and passes the pair to ExtendLine, which appends it to the newest stripe.
 * The mesh, found by name in Start, must exist before anything is drawn.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Geometry;
using Utilities;

[ObfuscatorSkipMonoBehaviour]
public class RacingLine : MonoBehaviour
{
	/// <summary>
	/// Returns early until Start has found the mesh. Each stripe goes both into the local list,
	/// whose last entry ExtendLine grows, and onto the shared mesh.
	/// </summary>
	public void AddStripe(bool locked = false, bool continued = false)
	{
		if (this.decalMesh == null)
		{
			return;
		}
		int stripeLength = 50;
		int size = 50;
		float lineWidth = 0.5f;
		float maxSegmentLength = 10f;
		float minSegmentLength = 2f;
		float uvScale = 1f;
		bool terrain = false;
		bool doubleSided = true;
		bool incremental = false;
		DecalStripe stripe = new DecalStripe(stripeLength, size, this.LineWidth, lineWidth, maxSegmentLength, minSegmentLength, uvScale, continued, terrain, doubleSided, incremental, false, false);
		stripe.Locked = locked;
		this.stripes.Add(stripe);
		this.decalMesh.AddDecal(stripe);
	}

	public void OnDestroy()
	{
		this.Reset(false);
		this.decalMesh = null;
	}

	public void Advance(float alpha)
	{
		Vector3 start;
		Vector3 end;
		start = this.startAnchor.GetInterpolatedPosition(alpha).ToVector3();
		end = this.endAnchor.GetInterpolatedPosition(alpha).ToVector3();
		this.ExtendLine(start, end);
	}

	/// <summary>
	/// Locked stripes stay on the mesh unless resetLocked is set, but the list is cleared either
	/// way, so later calls no longer reach them.
	/// </summary>
	public void Reset(bool resetLocked = false)
	{
		if (this.decalMesh != null)
		{
			foreach (DecalStripe stripe in this.stripes)
			{
				if (!stripe.Locked || resetLocked)
				{
					this.decalMesh.RemoveDecal(stripe);
				}
			}
		}
		this.stripes.Clear();
	}

	public void Start()
	{
		if (this.decalMesh == null)
		{
			// Searches all DecalMesh objects for this exact name; if none matches, decalMesh stays
			// null and every drawing call does nothing.
			DecalMesh[] meshes = UnityEngine.Object.FindObjectsOfType(typeof(DecalMesh)) as DecalMesh[];
			if (meshes != null)
			{
				foreach (DecalMesh mesh in meshes)
				{
					if (mesh.gameObject.name.Equals("RacingLines (DecalMesh)"))
					{
						this.decalMesh = mesh;
						break;
					}
				}
			}
			if (this.decalMesh != null)
			{
				this.decalMesh.GetComponent<Renderer>().material = this.Material;
			}
		}
	}

	public void SetEndpoints(Vector3D start, Vector3D end)
	{
		Frame3D frame = default(Frame3D);
		this.startAnchor.AddSample(start, frame);
		this.endAnchor.AddSample(end, frame);
	}

	/// <summary>
	/// The line's two edges at a point: LineWidth apart along the side direction.
	/// </summary>
	public void SetCentre(Vector3D centre, Vector3D side)
	{
		Vector3D half = side * (this.LineWidth * 0.5);
		this.SetEndpoints(centre - half, centre + half);
	}

	public void ExtendLine(Vector3 start, Vector3 end)
	{
		if (this.decalMesh == null)
		{
			return;
		}
		if (this.stripes.Count == 0)
		{
			this.AddStripe(false, false);
		}
		else if (this.stripes[this.stripes.Count - 1].IsFull())
		{
			// A full stripe is continued by a new one with the same Locked flag. The new stripe is
			// seeded with the previous stripe's last two vertices, so the ribbon has no gap.
			this.AddStripe(this.stripes[this.stripes.Count - 1].Locked, true);
			DecalBuilder previous = this.stripes[this.stripes.Count - 2];
			DecalBuilder current = this.stripes[this.stripes.Count - 1];
			current.AddVertexOf(previous, previous.VertexCount - 2);
			current.AddVertexOf(previous, previous.VertexCount - 1);
		}
		DecalStripe last = this.stripes[this.stripes.Count - 1];
		last.Update(start, end, default(Vector3?));
		Color32 color = this.LineColor;
		// Only the newest vertex pair is coloured, using LineColor as it is at the moment the pair
		// is added.
		last.SetVertexColor(last.VertexCount - 2, color);
		last.SetVertexColor(last.VertexCount - 1, color);
	}

	public Color LineColor = new Color(1f, 0f, 0f, 0.5f);

	public float LineWidth = 0.1f;

	public Material Material;

	private DecalMesh decalMesh;

	private List<DecalStripe> stripes = new List<DecalStripe>();

	private Anchor startAnchor = new Anchor(true);

	private Anchor endAnchor = new Anchor(true);
}
