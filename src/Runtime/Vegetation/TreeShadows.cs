/*
 * Builds one combined mesh with one quad per tree, sized from a fixed 5 by 10 base, and keeps its
 * material's blend distances in step with the TreeSystem on the parent object. Trees are added
 * through AddTreeData, and CreateShadows must then be called to build the mesh. It filters trees
 * by Priority against Density, caps their count, snaps each one to the ground colliders and writes
 * the new position back into the shared TreeInstance. Update does nothing until trees have been
 * added, and writes the near and crossover distances into the material only when they change.
 */
using System.Collections.Generic;
using UnityEngine;
using Utilities;

namespace Runtime.Vegetation
{
  [ObfuscatorSkipMonoBehaviour]
  public class TreeShadows : MonoBehaviour
  {
    public string Filename;
    public GameObject Camera;
    public List<GameObject> GroundCollision;
    public bool UseGlobalBlendDistances = true;
    public float BlendDistanceNear = 15f;
    public float BlendDistanceCrossover = 25f;
    public float BlendDistanceFar = 35f;
    public float Density = 1f;
    /// <summary>
    /// Last values written to the material; Update writes only when a public distance differs from
    /// these.
    /// </summary>
    protected float mBlendDistanceCrossover = 25f;
    protected float mBlendDistanceNear = 15f;
    protected float mBlendDistanceFar = 35f;
    protected List<TreeSystem.TreeInstance> mTreeInstances;
    protected TreeSystem mTreeSystem;

    public void Start()
    {
    }

    public void Update()
    {
      if (Camera == null)
      {
        UnityEngine.Debug.Log("camera is null");
      }
      else
      {
        if (mTreeInstances == null)
          return;
        // Looked up on the parent object the first time Update finds trees present.
        if (mTreeSystem == null)
          mTreeSystem = this.transform.parent.gameObject.GetComponent<TreeSystem>();
        // Copied every frame while UseGlobalBlendDistances is set; there is no lightmap case here.
        if (mTreeSystem != null && UseGlobalBlendDistances)
        {
          BlendDistanceCrossover = mTreeSystem.BlendCrossover;
          BlendDistanceNear = mTreeSystem.BlendNear;
          BlendDistanceFar = mTreeSystem.BlendFar;
        }
        if (BlendDistanceFar != mBlendDistanceFar)
        {
          mBlendDistanceFar = BlendDistanceFar;
        }
        if (BlendDistanceCrossover != mBlendDistanceCrossover)
        {
          // As with the quad material in TreeMesh, the crossover distance goes into the material's
          // far value.
          mBlendDistanceCrossover = BlendDistanceCrossover;
          MeshRenderer meshRenderer = this.GetComponent<MeshRenderer>();
          if (meshRenderer.sharedMaterial != null)
            meshRenderer.sharedMaterial.SetFloat("_BlendDistFar", mBlendDistanceCrossover);
        }
        if (BlendDistanceNear != mBlendDistanceNear)
        {
          mBlendDistanceNear = BlendDistanceNear;
          MeshRenderer meshRenderer = this.GetComponent<MeshRenderer>();
          if (meshRenderer.sharedMaterial != null)
            meshRenderer.sharedMaterial.SetFloat("_BlendDistNear", mBlendDistanceNear);
        }
      }
    }

    /// <summary>
    /// Appends, so passing the same trees twice adds them twice.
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
    /// Builds a new Mesh on each call; the base quad is a fixed 5 wide and 10 tall, scaled per tree
    /// by Scale.x and Scale.y.
    /// </summary>
    public void CreateShadows()
    {
      Vector2 baseSize = new Vector2(5f, 10f);
      int treeCount = 0;
      foreach (TreeSystem.TreeInstance current in mTreeInstances)
      {
        if (current.Priority >= 1.0 - Density)
          ++treeCount;
      }
      // 16250 quads at four vertices each is 65000 vertices, under the 16-bit index limit; trees
      // past the cap are left out.
      int maxTrees = 16250;
      if (treeCount > maxTrees)
      {
        AppGlobals.TraceWarningMessage("TreeShadows: too many trees for one mesh: " + treeCount, null);
        treeCount = maxTrees;
      }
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
          Matrix4x4 trs = Matrix4x4.TRS(Vector3.zero, current.Rotation, new Vector3(1f, 1f, 1f));
          // The rotation's up axis is the normal unless a ground hit replaces it below.
          Vector3 normal = (Vector3) trs.GetColumn(1);
          foreach (Collider collider in colliderList)
          {
            // The ray starts 20 units above and reaches 50, so hits lie between 20 above and 30
            // below the tree; the first collider in list order that is hit wins.
            Ray ray = new Ray(current.Position + Vector3.up * 20f, Vector3.down);
            RaycastHit hitInfo;
            if (collider.Raycast(ray, out hitInfo, 50f))
            {
              current.Position = hitInfo.point;
              // A ground hit replaces the normal with the surface normal, and unlike TreeMesh the
              // snapped point is not lowered.
              normal = hitInfo.normal;
              break;
            }
          }
          // All four corners share the base point; the uv2 offsets below are what tell them apart.
          for (int corner = 0; corner < 4; ++corner)
          {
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
          uvs[vertexIndex] = new Vector2(1f, 0.0f);
          uvs[vertexIndex + 1] = new Vector2(0.0f, 0.0f);
          uvs[vertexIndex + 2] = new Vector2(1f, 1f);
          uvs[vertexIndex + 3] = new Vector2(0.0f, 1f);
          // Width scales by Scale.x and height by Scale.y: Scale (2,1) gives a 10 by 10 quad.
          Vector2 quadSize = new Vector2(baseSize.x * current.Scale.x, baseSize.y * current.Scale.y);
          // The bounds take the quad around the tree's snapped base, as far as it reaches in any
          // direction.
          float reach = Mathf.Max(quadSize.x * 0.5f, quadSize.y);
          // With a 5 by 10 quad, reach is max(2.5, 10) = 10, so each tree adds a 20-unit cube
          // centred on its base.
          Vector3 quadMin = current.Position - new Vector3(reach, reach, reach);
          Vector3 quadMax = current.Position + new Vector3(reach, reach, reach);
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
      // The bounds start at zero, so the origin is always included.
      Bounds bounds = new Bounds();
      bounds.SetMinMax(boundsMin, boundsMax);
      mesh.bounds = bounds;
    }
  }
}
