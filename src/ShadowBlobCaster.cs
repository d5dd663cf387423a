/*
 * Draws a shadow quad below Source inside a shared decal mesh. In automatic mode, LateUpdate casts
 * a ray straight down against colliders gathered by CollectColliders. In ManualMode, UpdateManual
 * instead interpolates samples given to SetSamples. Both feed PlaceBlob, which hides this object's
 * own renderer, finds the mesh by name on first use and moves the quad's four vertices. Both paths
 * need a non-empty collider list, Source, and the renderer fetched in Start.
 */
using System;
using System.Collections.Generic;
using Geometry;
using Utilities;
using UnityEngine;

[ObfuscatorSkipMonoBehaviour]
public class ShadowBlobCaster : MonoBehaviour
{
	public bool Stop
	{
		get
		{
			return this.stopped;
		}
		set
		{
			this.stopped = value;
		}
	}

	/// <summary>
	/// A null list leaves the previous colliders in place. Otherwise the list is rebuilt from all
	/// child colliders, skipping null or destroyed objects.
	/// </summary>
	public void CollectColliders(List<GameObject> trackObjects)
	{
		if (trackObjects != null)
		{
			AppGlobals.TraceCategory(LogCat.PHYSICS, "ShadowBlobCaster: found TrackSetup", null);
			this.colliders = new List<Collider>();
			foreach (GameObject trackObject in trackObjects)
			{
				if (!(trackObject == null))
				{
					Collider[] trackColliders = trackObject.GetComponentsInChildren<Collider>();
					if (trackColliders != null && trackColliders.Length > 0)
					{
						this.colliders.AddRange(trackColliders);
						foreach (Collider collider in trackColliders)
						{
							AppGlobals.TraceCategory(LogCat.PHYSICS, "add collider: " + collider.name, null);
						}
					}
				}
			}
		}
		else
		{
			AppGlobals.TraceCategory(LogCat.PHYSICS, "ShadowBlobCaster: TrackSetup == null", null);
		}
	}

	public void LateUpdate()
	{
		if (this.ManualMode || this.Stop || this.colliders == null || this.Source == null || this.colliders.Count <= 0 || this.blobRenderer == null)
		{
			return;
		}
		Ray ray = new Ray(this.Source.position, new Vector3(0f, -1f, 0f));
		RaycastHit hitInfo = default(RaycastHit);
		bool hit = false;
		// Colliders are tried in list order, and the first hit within 100 units is kept; once hit
		// is true the rest are skipped. With no hit, the quad stays where it was placed last.
		for (int i = 0; i < this.colliders.Count; i++)
		{
			if (!hit)
			{
				hit |= this.colliders[i].Raycast(ray, out hitInfo, 100f);
			}
		}
		if (hit)
		{
			this.PlaceBlob(hitInfo.point, hitInfo.normal, hitInfo.distance);
		}
	}

	public void OnDisable()
	{
		if (this.decalMesh == null)
		{
			return;
		}
		// The quad is removed from the shared mesh and the mesh is forgotten. OnEnable then creates
		// a new builder, which PlaceBlob adds once it has found the mesh again.
		this.decalMesh.RemoveDecal(this.builder);
		this.builder = null;
		this.decalMesh = null;
	}

	public void OnEnable()
	{
		this.CreateBuilder();
	}

	public void UpdateManual(float alpha)
	{
		if (!this.ManualMode || this.Stop || this.colliders == null || this.Source == null || this.colliders.Count <= 0 || this.blobRenderer == null)
		{
			return;
		}
		Vector3 point = this.pointAnchor.GetInterpolatedPosition(alpha).ToVector3();
		Vector3 normal = this.normalAnchor.GetInterpolatedPosition(alpha).ToVector3();
		float distance = Mathf.Lerp(this.previousDistance, this.distance, alpha);
		this.PlaceBlob(point, normal, distance);
	}

	public void Start()
	{
		this.Stop = false;
		this.blobRenderer = base.GetComponent<Renderer>();
		this.CreateBuilder();
	}

	/// <summary>
	/// Shifts distance into previousDistance so that UpdateManual can interpolate it with alpha,
	/// alongside the two anchors.
	/// </summary>
	public void SetSamples(Vector3D point, Vector3D normal, float distance)
	{
		Frame3D frame = default(Frame3D);
		this.pointAnchor.AddSample(point, frame);
		this.normalAnchor.AddSample(normal, frame);
		this.previousDistance = this.distance;
		this.distance = distance;
	}

	private void CreateBuilder()
	{
		if (this.builder != null)
		{
			return;
		}
		// Builds a square from -1 to 1 in X and Z with UVs 0..1, whose triangles (1,0,2) and
		// (2,3,0) share the diagonal 0-2. The null check above makes whichever of OnEnable and
		// Start runs second do nothing.
		this.builder = new DecalBuilder(4, 2, false, true, true, false);
		this.builder.AddTriangle(1, 0, 2);
		this.builder.AddTriangle(2, 3, 0);
		this.builder.AddVertex(new Vector3(-1f, 0f, -1f), null, new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue), new Vector2(0f, 0f), null);
		this.builder.AddVertex(new Vector3(1f, 0f, -1f), null, new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue), new Vector2(1f, 0f), null);
		this.builder.AddVertex(new Vector3(1f, 0f, 1f), null, new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue), new Vector2(1f, 1f), null);
		this.builder.AddVertex(new Vector3(-1f, 0f, 1f), null, new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue), new Vector2(0f, 1f), null);
	}

	private void PlaceBlob(Vector3 point, Vector3 normal, float distance)
	{
		if (this.blobRenderer.enabled)
		{
			this.blobRenderer.enabled = false;
		}
		// Tilts the quad's up axis onto the surface normal, then turns it about the normal by
		// Source's yaw, so the shadow follows the heading.
		Quaternion rotation = Quaternion.AngleAxis(this.Source.rotation.eulerAngles.y, normal) * Quaternion.FromToRotation(new Vector3(0f, 1f, 0f), normal);
		Vector3 center = point + new Vector3(0f, 0.1f, 0f);
		// Mathf.Lerp clamps its factor, so scale is 1 up to DistanceMin and then falls linearly.
		// With the defaults, distance 5.5 gives factor 0.5 and a half-size quad, and from 10.5 on
		// the scale is 0.
		float scale = Mathf.Lerp(1f, 0f, (distance - this.DistanceMin) / this.DistanceMax);
		if (this.builder == null)
		{
			return;
		}
		if (this.decalMesh == null)
		{
			DecalMesh[] decalMeshes = UnityEngine.Object.FindObjectsOfType(typeof(DecalMesh)) as DecalMesh[];
			if (decalMeshes != null)
			{
				foreach (DecalMesh mesh in decalMeshes)
				{
					if (mesh.gameObject.name.Equals("ShadowBlobs (DecalMesh)"))
					{
						this.decalMesh = mesh;
						break;
					}
				}
			}
			if (this.decalMesh != null)
			{
				this.decalMesh.AddDecal(this.builder);
				// The mesh gets its own copy of this object's material with _Color set to white,
				// while the blob's tint is carried by the vertex colours set below.
				this.decalMesh.GetComponent<Renderer>().material = new Material(this.blobRenderer.sharedMaterial);
				this.decalMesh.GetComponent<Renderer>().material.SetColor("_Color", Color.white);
			}
			else
			{
				AppGlobals.TraceWarningMessage("Could not find 'ShadowBlobs (DecalMesh)'", null);
			}
		}
		Color32 color = this.blobRenderer.sharedMaterial.GetColor("_Color");
		this.builder.SetVertex(0, center + rotation * (new Vector3(-1f, 0f, -1f) * scale), color, null);
		this.builder.SetVertex(1, center + rotation * (new Vector3(1f, 0f, -1f) * scale), color, null);
		this.builder.SetVertex(2, center + rotation * (new Vector3(1f, 0f, 1f) * scale), color, null);
		this.builder.SetVertex(3, center + rotation * (new Vector3(-1f, 0f, 1f) * scale), color, null);
	}

	public float DistanceMax = 10f;

	public float DistanceMin = 0.5f;

	public bool ManualMode;

	public Transform Source;

	private DecalBuilder builder;

	private Anchor normalAnchor = new Anchor(true);

	private DecalMesh decalMesh;

	private float distance;

	private float previousDistance;

	private Anchor pointAnchor = new Anchor(true);

	private Renderer blobRenderer;

	private List<Collider> colliders;

	private bool stopped;
}
