/*
 * Merges the meshes under a transform into one new GameObject, optionally split into pieces along
 * a spline. CombineGeometry picks the path. With slicing on and a spline set,
 * CombineSlicedHierarchy buckets renderers by how far along the spline their bounds centre lies
 * and runs CombineRenderers on each bucket. Otherwise CombineAllMeshes passes every mesh or
 * skinned renderer to CombineRenderers at once. CombineRenderers groups submeshes by material name
 * and merges each group in world space, then MergeMeshes stacks the groups as submeshes of one
 * mesh, while OnDrawGizmos draws the same slice boundaries and bucket assignment in the scene
 * view.
 */
namespace Runtime.MeshProcessing
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Runtime.Splines;
	using UnityEngine;

	[AddComponentMenu("Bratenor/MeshProcessing/MeshCombiner")]
	[ObfuscatorSkipMonoBehaviour]
	public class MeshCombiner : MonoBehaviour
	{
		/// <summary>
		/// Half the length of each red slice line drawn by DrawSlicePlane, so each line spans 20
		/// units.
		/// </summary>
		public const float SLICE_VIS_LENGTH = 10f;

		[Tooltip("Execute script when scene is loading at runtime")]
		public bool ExecuteOnSceneLoad;
		[Tooltip("Delete source game object")]
		public bool DeleteSource;
		[Tooltip("Slice the generated geometry along a specified spline")]
		public bool SliceGeometry;
		[Tooltip("Spline used for slicing")]
		public SplineSetup SlicingGuideSpline;
		[Range(1, 300)]
		[Tooltip("Length of slice segment along spline")]
		public float SliceSegmentLength = 10f;

		[Tooltip("Name of generated object")]
		public string GeneratedName = "NewCombinedMesh";

		[Tooltip("Check if you want UVs for lightmapping - only works in Editor Mode")]
		public bool GenerateSecondaryUvSet;
		
		public void Awake()
		{
			if(this.ExecuteOnSceneLoad)
			{
				this.CombineGeometry();
			}
		}

		public GameObject CombineGeometry()
		{
			// Slicing needs both the flag and a spline; with either missing, the whole hierarchy
			// becomes one mesh.
			if (this.SliceGeometry && this.SlicingGuideSpline != null)
			{
				return this.CombineSlicedHierarchy();
			}
			else
			{
				return this.CombineAllMeshes();
			}
		}

		public GameObject CombineSlicedHierarchy(Transform root = null)
		{
			GameObject generatedRoot = new GameObject();
			generatedRoot.name = this.GeneratedName;

			// Keyed by slice index; each list holds the renderers whose closest spline point falls
			// in that slice.
			Dictionary<int, List<Renderer>> groupedMeshes = new Dictionary<int, List<Renderer>>();
			Renderer[] renderers = (root ?? this.transform).GetComponentsInChildren<Renderer>();
			int searchStart = 0;
			foreach (var renderer in renderers)
			{
				float globalT;
				int segIndex;
				this.SlicingGuideSpline.FindClosestPointOnSpline(out globalT, out segIndex, renderer.bounds.center, searchStart);
				// Divides the normalised spline position by the slice width in t. Example:
				// SliceSegmentLength 10 and ArcLength 45 give a width of about 0.222; globalT 0.5
				// gives 2.25, floored to slice 2, which covers 20 to 30 units along the spline. A
				// spline with no segments gives t 0 and ArcLength 0, so the width is infinite and
				// every renderer lands in slice 0.
				int sliceIndex = (int)Mathf.Floor(globalT / (this.SliceSegmentLength / this.SlicingGuideSpline.ArcLength));
				if (!groupedMeshes.ContainsKey(sliceIndex))
				{
					groupedMeshes.Add(sliceIndex, new List<Renderer>());
				}

				groupedMeshes[sliceIndex].Add(renderer);
			}

			// Dictionary enumeration order decides the child order, so children are not guaranteed
			// to follow slice order.
			foreach (var subList in groupedMeshes.Values)
			{
				var subObj = this.CombineRenderers(subList);
				subObj.name = "Sub";
				subObj.transform.parent = generatedRoot.transform;
			}

			return generatedRoot;
		}

		public GameObject CombineAllMeshes(Transform root = null)
		{
			Debug.Log("Combining Meshes (all)...");
			var renderers = (root ?? this.transform).GetComponentsInChildren<Renderer>();
			// Only MeshRenderer and SkinnedMeshRenderer pass.
			List<Renderer> meshRenderers = renderers.Where(IsMeshRenderer).ToList();

			return this.CombineRenderers(meshRenderers);
		}

		public GameObject CombineRenderers(List<Renderer> renderers)
		{
			GameObject combinedObject = new GameObject();
			combinedObject.name = this.GeneratedName;

			// Keyed by material name, so two distinct materials sharing a name fall into one
			// group, and only the first one seen is used for it.
			var meshGroups = new Dictionary<string, List<CombineInstance>>();
			var grpToMat = new Dictionary<string, Material>();
			// This first pass only registers groups, so every material slot met in the later
			// passes already has a key.
			foreach(var comp in renderers)
			{
				if (!(comp is MeshRenderer || comp is SkinnedMeshRenderer))
					continue;

				foreach(var mat in comp.sharedMaterials)
				{
					if(mat != null && !meshGroups.ContainsKey(mat.name))
					{
						meshGroups.Add(mat.name, new List<CombineInstance>());
						grpToMat.Add(mat.name, mat);
					}
				}
			}

			foreach(var comp in renderers)
			{
				// Renderers without a MeshFilter or mesh are left to the skinned pass or dropped.
				var mf = comp.GetComponent<MeshFilter>();
				if (mf == null)
					continue;

				if (mf.sharedMesh == null)
					continue;

				var ci = new CombineInstance();
				ci.mesh = mf.sharedMesh;
				// The world matrix is baked into the vertices when groups are combined, which lets
				// the new object stay at the origin.
				ci.transform = mf.transform.localToWorldMatrix;
				// Each submesh joins the group of its own material slot; empty slots are left out.
				var mats = mf.renderer.sharedMaterials;
				// Stops at whichever count is shorter, so submeshes without a material slot and
				// slots without a submesh are skipped.
				for (int i = 0; i < ci.mesh.subMeshCount && i < mats.Length; i++)
				{
					if (mats[i] == null)
						continue;
					ci.subMeshIndex = i;
					meshGroups[mats[i].name].Add(ci);
				}
			}

			var bakedMeshes = new List<Mesh>();
			foreach (var comp in renderers)
			{
				var skin = comp.GetComponent<SkinnedMeshRenderer>();
				if (skin == null)
					continue;

				if (skin.sharedMesh == null)
					continue;

				var ci = new CombineInstance();
				// The current pose is baked into a fresh mesh, which is destroyed once the groups
				// are combined.
				ci.mesh = new Mesh();
				ci.mesh.name = "Baked_" + comp.name;
				bakedMeshes.Add(ci.mesh);
				skin.BakeMesh(ci.mesh);
				ci.transform = skin.transform.localToWorldMatrix;
				var mats = skin.sharedMaterials;
				for (int i = 0; i < ci.mesh.subMeshCount && i < mats.Length; i++)
				{
					if (mats[i] == null)
						continue;
					ci.subMeshIndex = i;
					meshGroups[mats[i].name].Add(ci);
				}
			}

			var materials = new List<Material>();
			var meshes = new List<Mesh>();
			// materials and meshes are filled in the same key order, so material k matches group
			// mesh k and, after merging, submesh k.
			foreach (var grp in meshGroups.Keys)
			{
				materials.Add(grpToMat[grp]);
				var newMesh = new Mesh();
				// Merging submeshes and applying matrices yields one single-submesh, world-space
				// mesh per material.
				newMesh.CombineMeshes(meshGroups[grp].ToArray(), true, true);
				newMesh.name = grp;
				meshes.Add(newMesh);
			}

			Mesh finalMesh = null;
			// A single group is used as is; with no groups at all, MergeMeshes receives an empty
			// list.
			if (meshes.Count == 1)
			{
				finalMesh = meshes[0];
			}
			else
			{
				finalMesh = this.MergeMeshes(meshes, combinedObject.transform);
			}

			var meshRenderer = combinedObject.AddComponent<MeshRenderer>();
			meshRenderer.sharedMaterials = materials.ToArray();

			var filter = combinedObject.AddComponent<MeshFilter>();
			filter.sharedMesh = finalMesh;

			// Baked and intermediate meshes are only CombineMeshes input, which copies their
			// geometry into the new mesh.
			foreach(var bm in bakedMeshes)
			{
				DestroyObject(bm);
			}

			// With one group its mesh is the result and stays.
			foreach(Mesh m in meshes)
			{
				if (m != finalMesh)
				{
					DestroyObject(m);
				}
			}

			return combinedObject;
		}

		public Mesh MergeMeshes(List<Mesh> meshes, Transform root)
		{
			var combines = new List<CombineInstance>();
			// Each input is read from submesh 0, as each group mesh built by CombineRenderers has
			// one submesh.
			for (int i = 0; i < meshes.Count; ++i)
			{
				var m = meshes[i];

				var ci = new CombineInstance();
				ci.mesh = m;
				ci.subMeshIndex = 0;
				combines.Add(ci);
			}

			Mesh combinedMesh = new Mesh();
			// Inputs stay separate submeshes so each lines up with its material slot; matrices are
			// skipped because the inputs are already in world space.
			combinedMesh.CombineMeshes(combines.ToArray(), mergeSubMeshes: false, useMatrices: false);
			return combinedMesh;
		}

		public void OnDrawGizmos()
		{
			// Uses the same slicing test as CombineGeometry.
			if (this.SliceGeometry && this.SlicingGuideSpline != null)
			{
				float totalArc = this.SlicingGuideSpline.ArcLength;

				// Steps t by the slice width, drawing a boundary every SliceSegmentLength units,
				// e.g. at 0, 10, 20, 30 and 40 on a 45-unit spline.
				for (float i = 0f; i < 1f; i += this.SliceSegmentLength / totalArc)
				{
					this.DrawSlicePlane(i);
				}

				Renderer[] renderers = this.transform.GetComponentsInChildren<Renderer>();
				int searchStart = 0;
				foreach (var renderer in renderers)
				{
					float globalT;
					int segIndex;
					var closestPoint = this.SlicingGuideSpline.FindClosestPointOnSpline(out globalT, out segIndex, renderer.bounds.center, searchStart);
					// Same formula as CombineSlicedHierarchy, so the colours show the buckets the
					// combine will produce.
					int sliceIndex = (int)Mathf.Floor(globalT / (this.SliceSegmentLength / this.SlicingGuideSpline.ArcLength));

					// Alternating green and blue tells neighbouring slices apart.
					if (sliceIndex % 2 == 0)
					{
						Gizmos.color = Color.green;
					}
					else
					{
						Gizmos.color = Color.blue;
					}

					Gizmos.DrawLine(renderer.bounds.center, closestPoint);
				}
			}
		}

		public void DrawSlicePlane(float t)
		{
			var p = this.SlicingGuideSpline.GetPositionConstantSpeed(t);
			var tanNorm = this.SlicingGuideSpline.GetVelocityConstantSpeed(t).normalized;

			// Crossing the tangent with world up gives a horizontal line across the spline; a
			// vertical tangent yields a zero-length line.
			var crossWithUp = Vector3.Cross(tanNorm, Vector3.up) * SLICE_VIS_LENGTH;

			Gizmos.color = Color.red;
			Gizmos.DrawLine(p - crossWithUp, p + crossWithUp);
		}

		private static bool IsMeshRenderer(Renderer x)
		{
			return x is MeshRenderer || x is SkinnedMeshRenderer;
		}
	}
}
