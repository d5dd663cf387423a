/*
 * Draws a set of trees as one combined mesh with one quad per tree, and places full prefab models
 * for the trees near the camera. Trees arrive through AddTreeData, and CreateTreeMesh must then
 * run once to build the quad mesh; it also snaps each tree to the ground colliders and writes the
 * new position back into the shared TreeInstance. Each Update reads blend distances and mode flags
 * from the TreeSystem on the parent object. It pushes changed distances into the quad and prefab
 * materials, then creates, shows, hides or destroys each tree's model by its distance from Camera.
 * Both methods keep only trees whose Priority is at least 1 minus Density.
 */
using System.Collections.Generic;
using UnityEngine;
using Utilities;

namespace Runtime.Vegetation
{
  [ObfuscatorSkipMonoBehaviour]
  [ExecuteInEditMode]
  public class TreeMesh : MonoBehaviour
  {
    public GameObject Camera;
    public GameObject PrefabMesh;
    public List<GameObject> GroundCollision;
    public bool UseGlobalBlendDistances = true;
    /// <summary>
    /// Fraction of trees kept: a tree qualifies when Priority &gt;= 1 - Density, so 1 keeps every
    /// tree with Priority 0 or more and 0.25 keeps only Priority 0.75 or more.
    /// </summary>
    public float Density = 1f;
    /// <summary>
    /// These three are overwritten from the TreeSystem every frame while UseGlobalBlendDistances is
    /// set and lightmap mode is off.
    /// </summary>
    public float BlendDistanceNear = 15f;
    public float BlendDistanceCrossover = 25f;
    public float BlendDistanceFar = 35f;
    /// <summary>
    /// Last values pushed to the materials; Update compares the public distances with these and
    /// writes only changes, and since they start equal to the public defaults nothing is written
    /// until a value differs.
    /// </summary>
    protected float mBlendDistanceCrossover = 25f;
    protected float mBlendDistanceNear = 15f;
    protected float mBlendDistanceFar = 35f;
    /// <summary>
    /// Added in squares to the far distance for the model range test in Update.
    /// </summary>
    protected float mTreeRadius = 5f;
    /// <summary>
    /// Held by reference, so a model and Visible flag stored on an instance, or a Position moved by
    /// CreateTreeMesh, is seen by everyone holding that instance.
    /// </summary>
    protected List<TreeSystem.TreeInstance> mTreeInstances;
    protected TreeSystem mTreeSystem;
    /// <summary>
    /// A change of mLightmapMode is what triggers the renderer and shadow switches in Update.
    /// </summary>
    protected bool mLightmapMode;
    protected bool mShowInEditor;

    public void Start()
    {
    }

    public void OnDestroy()
    {
    }

    public void Update()
    {
      if (Camera == null)
      {
        UnityEngine.Debug.LogError("camera is null");
      }
      else
      {
        Vector3 cameraPosition = Camera.transform.position;
        if (mTreeInstances == null || mTreeInstances.Count == 0)
          return;
        // Looked up once on the parent object, so a TreeMesh must sit directly under the
        // TreeSystem.
        if (mTreeSystem == null)
          mTreeSystem = this.transform.parent.gameObject.GetComponent<TreeSystem>();
        if (mTreeSystem.ShowInEditor != mShowInEditor)
          mShowInEditor = mTreeSystem.ShowInEditor;
        bool lightmapModeChanged = false;
        // In edit mode the trees are managed only while the TreeSystem's ShowInEditor is on.
        if (!Application.isPlaying)
        {
          if (!mShowInEditor)
            return;
          this.transform.hasChanged = true;
          // lightmapModeChanged is only ever set in edit mode, so the lightmap switch below never
          // runs during play.
          if (mTreeSystem.LightmapMode != mLightmapMode)
          {
            lightmapModeChanged = true;
            mLightmapMode = mTreeSystem.LightmapMode;
          }
        }
        bool precache = false;
        bool showOnlyHq = false;
        if (mTreeSystem != null)
        {
          // In lightmap mode the distances stay at the values the switch below set.
          if (UseGlobalBlendDistances && !mLightmapMode)
          {
            BlendDistanceCrossover = mTreeSystem.BlendCrossover;
            BlendDistanceNear = mTreeSystem.BlendNear;
            BlendDistanceFar = mTreeSystem.BlendFar;
          }
          precache = mTreeSystem.Precache3dTrees;
          showOnlyHq = mTreeSystem.ShowOnlyHQ;
          if (lightmapModeChanged)
          {
            MeshRenderer meshRenderer = this.GetComponent<MeshRenderer>();
            meshRenderer.enabled = !mLightmapMode;
            if (mLightmapMode)
            {
              // With all three at 20000 every tree falls in range and gets its model, while the
              // quad renderer stays off.
              BlendDistanceFar = 20000f;
              BlendDistanceCrossover = 20000f;
              BlendDistanceNear = 20000f;
            }
            else
            {
              BlendDistanceCrossover = mTreeSystem.BlendCrossover;
              BlendDistanceNear = mTreeSystem.BlendNear;
              BlendDistanceFar = mTreeSystem.BlendFar;
            }
          }
        }
        bool farChanged = false;
        // farChanged records that the far or crossover distance changed, so the prefab material
        // must be updated to match.
        if (BlendDistanceFar != mBlendDistanceFar)
        {
          mBlendDistanceFar = BlendDistanceFar;
          farChanged = true;
        }
        if (BlendDistanceCrossover != mBlendDistanceCrossover)
        {
          mBlendDistanceCrossover = BlendDistanceCrossover;
          MeshRenderer meshRenderer = this.GetComponent<MeshRenderer>();
          // The quad material receives the crossover distance as its far value and the near
          // distance as its near value.
          if (meshRenderer.sharedMaterial != null)
            meshRenderer.sharedMaterial.SetFloat("_BlendDistFar", mBlendDistanceCrossover);
          farChanged = true;
        }
        if (BlendDistanceNear != mBlendDistanceNear)
        {
          mBlendDistanceNear = BlendDistanceNear;
          MeshRenderer meshRenderer = this.GetComponent<MeshRenderer>();
          if (meshRenderer.sharedMaterial != null)
            meshRenderer.sharedMaterial.SetFloat("_BlendDistNear", mBlendDistanceNear);
        }
        // The prefab material receives the pair one step further out, far as far and crossover as
        // near; it is the shared material, so one write reaches every model made from the prefab.
        if (farChanged && PrefabMesh != null)
        {
          MeshRenderer prefabRenderer = this.PrefabMesh.GetComponent<MeshRenderer>();
          prefabRenderer.sharedMaterial.SetFloat("_BlendDistFar", mBlendDistanceFar);
          prefabRenderer.sharedMaterial.SetFloat("_BlendDistNear", mBlendDistanceCrossover);
        }
        float farSquared = BlendDistanceFar * BlendDistanceFar;
        float radiusSquared = mTreeRadius * mTreeRadius;
        Vector2 offset = new Vector2();
        // A far distance of 0 stops all model handling for this frame.
        if (mBlendDistanceFar == 0.0 || PrefabMesh == null)
          return;
        foreach (TreeSystem.TreeInstance treeInstance in mTreeInstances)
        {
          if (treeInstance.Priority >= 1.0 - Density)
          {
            offset.Set(treeInstance.Position.x - cameraPosition.x, treeInstance.Position.z - cameraPosition.z);
            // The test works on the flat x-z distance and adds the squares rather than squaring
            // the sum: with far 35 and radius 5 the limit is 1225 + 25 = 1250, about 35.36 units.
            bool inRange = offset.sqrMagnitude <= (double)farSquared + radiusSquared;
            // A model is built for a tree in range, or for every tree when HQ-only or precache is
            // on; if Instantiate yields nothing the tree is tried again next frame.
            if (treeInstance.Mesh == null && (inRange | showOnlyHq || precache))
            {
              treeInstance.Mesh = UnityEngine.Object.Instantiate(PrefabMesh, treeInstance.Position, treeInstance.Rotation) as GameObject;
              if (treeInstance.Mesh == null)
                continue;
              float y = treeInstance.Scale.y;
              // Only Scale.y is used, applied to all three axes.
              treeInstance.Mesh.transform.localScale = new Vector3(y, y, y);
              treeInstance.Mesh.transform.parent = this.transform;
              LODGroup lodGroup = treeInstance.Mesh.GetComponent<LODGroup>();
              // The copy's LODGroup is destroyed at once, leaving its renderers without LOD
              // switching.
              if (lodGroup != null)
                UnityEngine.Object.DestroyImmediate(lodGroup);
              MeshFilter modelFilter = treeInstance.Mesh.GetComponentInChildren<MeshFilter>();
              if (modelFilter != null)
              {
                // This writes to the model's own copy of the mesh, so each tree keeps its Shade and
                // the prefab's mesh stays as it is.
                Color[] colors = new Color[modelFilter.sharedMesh.vertices.Length];
                for (int index = 0; index < colors.Length; ++index)
                {
                  colors[index] = treeInstance.Shade;
                }
                modelFilter.mesh.colors = colors;
              }
              // Visible is set even out of range, so with precache the block below hides a fresh
              // model in the same frame.
              treeInstance.Visible = true;
            }
            // With precache, models are kept for every tree and only toggled active as trees cross
            // the range edge.
            if (precache && treeInstance.Mesh != null)
            {
              if (inRange && !treeInstance.Visible)
              {
                treeInstance.Mesh.SetActive(true);
                treeInstance.Visible = true;
              }
              else if (!inRange && treeInstance.Visible)
              {
                treeInstance.Mesh.SetActive(false);
                treeInstance.Visible = false;
              }
            }
            if (treeInstance.Mesh)
            {
              // Runs only on the frame lightmap mode flipped; receiving shadows is off whenever
              // lightmap mode is on.
              if (lightmapModeChanged)
              {
                MeshRenderer modelRenderer = treeInstance.Mesh.GetComponent<MeshRenderer>();
                modelRenderer.castShadows = true;
                modelRenderer.receiveShadows = !mLightmapMode && mTreeSystem.ShowInEditor;
              }
            }
            // Without precache or HQ-only, a model that leaves range is destroyed right away, with
            // its own mesh copy, and rebuilt when the tree comes back into range.
            if (treeInstance.Mesh != null && !inRange && (!showOnlyHq && !precache))
            {
              // This sharedMesh is the per-model copy made above by reading .mesh, so destroying
              // it frees that copy and leaves the prefab's mesh alone.
              MeshFilter meshFilter = treeInstance.Mesh.GetComponentInChildren<MeshFilter>();
              if (meshFilter != null)
                UnityEngine.Object.DestroyImmediate(meshFilter.sharedMesh);
              UnityEngine.Object.DestroyImmediate(treeInstance.Mesh);
              treeInstance.Mesh = null;
            }
          }
        }
      }
    }

    /// <summary>
    /// Appends, so passing the same trees twice adds them twice; the entries are copied into the
    /// component's own list.
    /// </summary>
    public void AddTreeData(List<TreeSystem.TreeInstance> treeInstances)
    {
      if (mTreeInstances == null)
        mTreeInstances = new List<TreeSystem.TreeInstance>();
      mTreeInstances.AddRange(treeInstances);
    }

    public void AddTreeData(TreeSystem.TreeInstance treeInstance)
    {
      if (mTreeInstances == null)
        mTreeInstances = new List<TreeSystem.TreeInstance>();
      mTreeInstances.Add(treeInstance);
    }

    /// <summary>
    /// Builds a new Mesh on every call and assigns it to this object's MeshFilter; preScale is a
    /// copy, and it is overwritten with the prefab mesh's bounds width and height when the prefab
    /// has a MeshFilter.
    /// </summary>
    public void CreateTreeMesh(Vector2 preScale)
    {
      if (mTreeInstances == null || mTreeInstances.Count == 0)
        return;
      int treeCount = 0;
      foreach (TreeSystem.TreeInstance current in mTreeInstances)
      {
        if (current.Priority >= 1.0 - Density)
          ++treeCount;
      }
      // 16250 quads at four vertices each is 65000 vertices, under the 65535 that 16-bit mesh
      // indices can address; trees past the cap are left out.
      int maxTrees = 16250;
      if (treeCount > maxTrees)
      {
        AppGlobals.TraceWarningMessage("TreeMesh: too many trees for one mesh: " + treeCount, null);
        treeCount = maxTrees;
      }
      if (PrefabMesh != null)
      {
        // A temporary instance is made only to read the mesh bounds and is destroyed straight
        // after.
        GameObject prefabInstance = UnityEngine.Object.Instantiate(PrefabMesh) as GameObject;
        MeshFilter prefabFilter = prefabInstance.GetComponentInChildren<MeshFilter>();
        if (prefabFilter != null)
        {
          Mesh sharedMesh = prefabFilter.sharedMesh;
          preScale.y = sharedMesh.bounds.size.y;
          preScale.x = sharedMesh.bounds.size.x;
        }
        else
        {
          AppGlobals.TraceMessage("prefab meshfilter is null", null);
        }
        UnityEngine.Object.DestroyImmediate(prefabInstance);
      }
      // Collider order matters: the first one a tree's ray hits decides its ground height.
      List<Collider> colliderList = new List<Collider>();
      if (GroundCollision != null)
      {
        foreach (GameObject groundCollision in GroundCollision)
        {
          Collider groundCollider = groundCollision.GetComponent<Collider>();
          if (groundCollider != null)
            colliderList.Add(groundCollider);
        }
      }
      MeshFilter meshFilter = this.GetComponent<MeshFilter>();
      Mesh mesh = new Mesh();
      meshFilter.mesh = mesh;
      Vector3[] vertices = new Vector3[treeCount * 4];
      Vector3[] normals = new Vector3[treeCount * 4];
      Vector2[] uvs = new Vector2[treeCount * 4];
      Vector2[] cornerOffsets = new Vector2[treeCount * 4];
      int[] triangles = new int[treeCount * 6];
      Color[] colors = new Color[treeCount * 4];
      Vector3 boundsMin = Vector3.zero;
      Vector3 boundsMax = Vector3.zero;
      int treeIndex = 0;
      foreach (TreeSystem.TreeInstance current in mTreeInstances)
      {
        if (current == null)
          continue;
        if (current.Priority >= 1.0 - Density)
        {
          if (treeIndex == maxTrees)
            break;
          int vertexIndex = treeIndex * 4;
          int triangleIndex = treeIndex * 6;
          // Only the rotation is used; position and scale are left out of the matrix.
          Matrix4x4 trs = Matrix4x4.TRS(Vector3.zero, current.Rotation, new Vector3(1f, 1f, 1f));
          Vector3 upAxis = (Vector3) trs.GetColumn(1);
          Vector3 rightAxis = (Vector3) trs.GetColumn(0);
          float roll = Mathf.Atan2(rightAxis.x, rightAxis.y) / 6.283185f;
          // Packs the tilt and roll into the normal channel; for an unrotated tree up is (0,1,0)
          // and right is (1,0,0), so roll is atan2(1,0)/2π = 0.25 and the normal is (0,0,0.25).
          Vector3 normal = new Vector3(upAxis.x, upAxis.z, roll);
          foreach (Collider collider in colliderList)
          {
            // The ray starts 20 units above and is 50 long, so a hit must lie between 20 above and
            // 30 below the tree; with no hit the position stays as it was.
            Ray ray = new Ray(current.Position + Vector3.up * 20f, Vector3.down);
            RaycastHit hitInfo;
            if (collider.Raycast(ray, out hitInfo, 50f))
            {
              current.Position = hitInfo.point;
              break;
            }
          }
          // The change persists on the shared instance, so each further call lowers a tree that no
          // collider hits by another 0.5.
          current.Position.y -= 0.5f;
          for (int corner = 0; corner < 4; ++corner)
          {
            // All four corners sit on the base point; only their uv2 offsets, set below, tell them
            // apart.
            vertices[vertexIndex + corner] = current.Position;
            normals[vertexIndex + corner] = normal;
            colors[vertexIndex + corner] = current.Shade;
          }
          // Triangles (0,2,1) and (3,2,1) share the edge from corner 2 to corner 1 to form the
          // quad.
          triangles[triangleIndex] = 0 + vertexIndex;
          triangles[triangleIndex + 1] = 2 + vertexIndex;
          triangles[triangleIndex + 2] = 1 + vertexIndex;
          triangles[triangleIndex + 3] = 3 + vertexIndex;
          triangles[triangleIndex + 4] = 2 + vertexIndex;
          triangles[triangleIndex + 5] = 1 + vertexIndex;
          // Corner 0 gets u = 1 while its uv2 offset points left, and corner 1 the reverse, so u
          // runs opposite to the offset's x.
          uvs[vertexIndex] = new Vector2(1f, 0.0f);
          uvs[vertexIndex + 1] = new Vector2(0.0f, 0.0f);
          uvs[vertexIndex + 2] = new Vector2(1f, 1f);
          uvs[vertexIndex + 3] = new Vector2(0.0f, 1f);
          // Both axes scale by Scale.y: a prefab mesh 4 wide and 10 tall with Scale.y 1.5 gives a
          // 6 by 15 quad, offsets of ±3 across and 15 up.
          Vector2 quadSize = new Vector2(preScale.x * current.Scale.y, preScale.y * current.Scale.y);
          // The bounds take the quad on the tree's final base: half its width to each side and its
          // full height above.
          Vector3 quadMin = current.Position - new Vector3(quadSize.x * 0.5f, 0.0f, quadSize.x * 0.5f);
          Vector3 quadMax = current.Position + new Vector3(quadSize.x * 0.5f, quadSize.y, quadSize.x * 0.5f);
          // The bounds grow from Vector3.zero rather than from the first quad, so they always
          // contain the origin.
          if (quadMin.x < boundsMin.x)
            boundsMin.x = quadMin.x;
          if (quadMin.y < boundsMin.y)
            boundsMin.y = quadMin.y;
          if (quadMin.z < boundsMin.z)
            boundsMin.z = quadMin.z;
          if (quadMax.x > boundsMax.x)
            boundsMax.x = quadMax.x;
          if (quadMax.y > boundsMax.y)
            boundsMax.y = quadMax.y;
          if (quadMax.z > boundsMax.z)
            boundsMax.z = quadMax.z;
          // uv2 holds each corner's offset from the base: x across the quad, y up it.
          cornerOffsets[vertexIndex] = new Vector2(-quadSize.x * 0.5f, 0.0f);
          cornerOffsets[vertexIndex + 1] = new Vector2(quadSize.x * 0.5f, 0.0f);
          cornerOffsets[vertexIndex + 2] = new Vector2(-quadSize.x * 0.5f, quadSize.y);
          cornerOffsets[vertexIndex + 3] = new Vector2(quadSize.x * 0.5f, quadSize.y);
          ++treeIndex;
        }
      }
      // Vertices are assigned before triangles because Unity rejects triangle indices beyond the
      // current vertex count.
      mesh.vertices = vertices;
      mesh.normals = normals;
      mesh.triangles = triangles;
      mesh.uv = uvs;
      mesh.uv2 = cornerOffsets;
      mesh.colors = colors;
      Bounds meshBounds = new Bounds();
      meshBounds.SetMinMax(boundsMin, boundsMax);
      // The bounds are set by hand because every vertex sits at a tree's base. Unity would
      // otherwise leave out the quads' size.
      mesh.bounds = meshBounds;
    }
  }
}
