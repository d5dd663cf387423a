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
    public float Density = 1f;
    public float BlendDistanceNear = 15f;
    public float BlendDistanceCrossover = 25f;
    public float BlendDistanceFar = 35f;
    /// <summary>
    /// The m-prefixed copies hold the last applied values, so materials are touched only when a
    /// public distance changes.
    /// </summary>
    protected float mBlendDistanceCrossover = 25f;
    protected float mBlendDistanceNear = 15f;
    protected float mBlendDistanceFar = 35f;
    protected float mTreeRadius = 5f;
    protected List<TreeSystem.TreeInstance> mTreeInstances;
    protected TreeSystem mTreeSystem;
    protected bool mLightmapMode;
    protected bool mShowInEditor;

    public void Start()
    {
    }

    public void OnDestroy()
    {
    }

    /// <summary>
    /// The per-frame pass that refreshes blend distances and creates, shows, hides or destroys each
    /// tree's 3D model by its distance to the camera.
    /// </summary>
    public void Update()
    {
      if (Camera == null)
      {
        UnityEngine.Debug.LogError("camera is null");
      }
      else
      {
        Vector3 vector3_1 = Camera.transform.position;
        if (mTreeInstances == null || mTreeInstances.Count == 0)
          return;
        if (mTreeSystem == null)
          mTreeSystem = this.transform.parent.gameObject.GetComponent<TreeSystem>();
        if (mTreeSystem.ShowInEditor != mShowInEditor)
          mShowInEditor = mTreeSystem.ShowInEditor;
        bool flag2 = false;
        if (!Application.isPlaying)
        {
          if (!mShowInEditor)
            return;
          // Keeps the transform marked as changed while previewing in the editor, so the scene
          // keeps redrawing.
          this.transform.hasChanged = true;
          // flag2 is only ever set in edit mode, so the lightmap switch below never runs during
          // play.
          if (mTreeSystem.LightmapMode != mLightmapMode)
          {
            flag2 = true;
            mLightmapMode = mTreeSystem.LightmapMode;
          }
        }
        bool flag3 = false;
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
          flag3 = mTreeSystem.Precache3dTrees;
          showOnlyHq = mTreeSystem.ShowOnlyHQ;
          if (flag2)
          {
            MeshRenderer component = this.GetComponent<MeshRenderer>();
            component.enabled = !mLightmapMode;
            if (mLightmapMode)
            {
              // Pushing all three distances out to 20000 keeps every tree within 3D range while
              // the batched billboard renderer is switched off for lightmap baking.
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
        bool flag4 = false;
        // flag4 records that the far or crossover distance changed, so the prefab material must be
        // updated to match.
        if (BlendDistanceFar != mBlendDistanceFar)
        {
          mBlendDistanceFar = BlendDistanceFar;
          flag4 = true;
        }
        if (BlendDistanceCrossover != mBlendDistanceCrossover)
        {
          mBlendDistanceCrossover = BlendDistanceCrossover;
          MeshRenderer component = this.GetComponent<MeshRenderer>();
          if (component.sharedMaterial != null)
            component.sharedMaterial.SetFloat("_BlendDistFar", mBlendDistanceCrossover);
          flag4 = true;
        }
        if (BlendDistanceNear != mBlendDistanceNear)
        {
          mBlendDistanceNear = BlendDistanceNear;
          MeshRenderer component = this.GetComponent<MeshRenderer>();
          if (component.sharedMaterial != null)
            component.sharedMaterial.SetFloat("_BlendDistNear", mBlendDistanceNear);
        }
        if (flag4 && PrefabMesh != null)
        {
          MeshRenderer component = this.PrefabMesh.GetComponent<MeshRenderer>();
          component.sharedMaterial.SetFloat("_BlendDistFar", mBlendDistanceFar);
          // The 3D prefab fades in between crossover and far, so its near value is the crossover.
          // With the defaults 15/25/35, billboards cover up to 25 and models cover 25 to 35.
          component.sharedMaterial.SetFloat("_BlendDistNear", mBlendDistanceCrossover);
        }
        float num1 = BlendDistanceFar * BlendDistanceFar;
        // Adding the squared tree radius lets a tree whose centre is just past the far distance
        // still count as near. Example: far 35 and radius 5 give a limit of 1225 + 25 = 1250,
        // about 35.36 m.
        float num2 = mTreeRadius * mTreeRadius;
        Vector2 vector2 = new Vector2();
        if (mBlendDistanceFar == 0.0 || PrefabMesh == null)
          return;
        foreach (TreeSystem.TreeInstance mTreeInstance in mTreeInstances)
        {
          // Density thins the forest. A tree is kept when Priority >= 1 - Density, so Density 1
          // keeps priorities from 0 up and Density 0.3 keeps only those of 0.7 and above.
          if ((double)mTreeInstance.Priority >= 1.0 - (double)Density)
          {
            // Distance is measured on the XZ plane only, so camera height does not affect the
            // swap.
            vector2.Set(mTreeInstance.Position.x - vector3_1.x, mTreeInstance.Position.z - vector3_1.z);
            bool flag5 = (double)vector2.sqrMagnitude <= (double)num1 + (double)num2;
            // A model is created when the tree is in range, or at any distance when ShowOnlyHQ or
            // Precache3dTrees is set.
            if (mTreeInstance.Mesh == null && (flag5 | showOnlyHq || flag3))
            {
              Vector3 position = mTreeInstance.Position;
              mTreeInstance.Mesh = UnityEngine.Object.Instantiate(PrefabMesh, position, mTreeInstance.Rotation) as GameObject;
              if (mTreeInstance.Mesh == null)
                continue;
              float y = mTreeInstance.Scale.y;
              mTreeInstance.Mesh.transform.localScale = new Vector3(y, y, y);
              mTreeInstance.Mesh.transform.parent = this.transform;
              LODGroup component1 = mTreeInstance.Mesh.GetComponent<LODGroup>();
              // The LODGroup is removed so it cannot hide the model on its own; visibility is
              // driven by this script only.
              if (component1 != null)
                UnityEngine.Object.DestroyImmediate(component1);
              MeshFilter componentInChildren = mTreeInstance.Mesh.GetComponentInChildren<MeshFilter>();
              if (componentInChildren != null)
              {
                // This writes to the model's own copy of the mesh, so each tree keeps its Shade and
                // the prefab's mesh stays as it is.
                Color[] colors = new Color[componentInChildren.sharedMesh.vertices.Length];
                for (int index = 0; index < colors.Length; ++index)
                {
                  Color local = mTreeInstance.Shade;
                  colors[index] = local;
                }
                componentInChildren.mesh.colors = colors;
              }
              mTreeInstance.Visible = true;
            }
            // With precaching, models are kept and only toggled active, instead of being destroyed
            // and instantiated again.
            if (flag3 && mTreeInstance.Mesh != null)
            {
              if (flag5 && !mTreeInstance.Visible)
              {
                mTreeInstance.Mesh.SetActive(true);
                mTreeInstance.Visible = true;
              }
              else if (!flag5 && mTreeInstance.Visible)
              {
                mTreeInstance.Mesh.SetActive(false);
                mTreeInstance.Visible = false;
              }
            }
            if ((bool) mTreeInstance.Mesh)
            {
              if (flag2)
              {
                MeshRenderer component = mTreeInstance.Mesh.GetComponent<MeshRenderer>();
                component.castShadows = true;
                component.receiveShadows = !mLightmapMode && mTreeSystem.ShowInEditor;
              }
            }
            // Without precache or HQ-only, a model that leaves range is destroyed right away, with
            // its own mesh copy, and rebuilt when the tree comes back into range.
            if (mTreeInstance.Mesh != null && !flag5 && (!showOnlyHq && !flag3))
            {
              MeshFilter meshFilter = mTreeInstance.Mesh.GetComponentInChildren<MeshFilter>();
              if (meshFilter != null)
                UnityEngine.Object.DestroyImmediate(meshFilter.sharedMesh);
              UnityEngine.Object.DestroyImmediate(mTreeInstance.Mesh);
              mTreeInstance.Mesh = null;
            }
          }
        }
      }
    }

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
    /// Builds one mesh holding a four-vertex quad per kept tree. Every corner shares the tree's
    /// position, and uv2 carries each corner's offset for the shader to expand. preScale is
    /// replaced by the prefab mesh's bounds whenever that mesh exists.
    /// </summary>
    public void CreateTreeMesh(Vector2 preScale)
    {
      if (mTreeInstances == null || mTreeInstances.Count == 0)
        return;
      int num1 = 0;
      using (List<TreeSystem.TreeInstance>.Enumerator enumerator = mTreeInstances.GetEnumerator())
      {
        while (enumerator.MoveNext())
        {
          TreeSystem.TreeInstance current = enumerator.Current;
          if ((double) current.Priority >= 1.0 - (double) Density)
            ++num1;
        }
      }
      // Caps the tree count at 16250. At 4 vertices per tree that is 65000 vertices, under the
      // 65535 limit of 16-bit mesh indices.
      int num2 = 16250;
      if (num1 > num2)
      {
        AppGlobals.TraceWarningMessage("TreeMesh: too many trees for one mesh: " + num1, null);
        num1 = num2;
      }
      if (PrefabMesh != null)
      {
        GameObject gameObject = UnityEngine.Object.Instantiate(PrefabMesh) as GameObject;
        // The prefab is instantiated only to read its mesh bounds and is destroyed right after.
        MeshFilter componentInChildren = gameObject.GetComponentInChildren<MeshFilter>();
        if (componentInChildren != null)
        {
          Mesh sharedMesh = componentInChildren.sharedMesh;
          Bounds bounds = sharedMesh.bounds;
          Vector3 size = bounds.size;
          preScale.y = size.y;
          preScale.x = sharedMesh.bounds.size.x;
        }
        else
        {
          AppGlobals.TraceMessage("prefab meshfilter is null", null);
        }
        UnityEngine.Object.DestroyImmediate(gameObject);
      }
      List<Collider> colliderList = new List<Collider>();
      if (GroundCollision != null)
      {
        foreach (GameObject groundCollision in GroundCollision)
        {
          Collider component = groundCollision.GetComponent<Collider>();
          if (component != null)
            colliderList.Add(component);
        }
      }
      MeshFilter component1 = this.GetComponent<MeshFilter>();
      Mesh mesh = new Mesh();
      component1.mesh = mesh;
      Vector3[] vector3Array1 = new Vector3[num1 * 4];
      Vector3[] vector3Array2 = new Vector3[num1 * 4];
      Vector2[] vector2Array1 = new Vector2[num1 * 4];
      Vector2[] vector2Array2 = new Vector2[num1 * 4];
      int[] numArray = new int[num1 * 6];
      Color[] colorArray = new Color[num1 * 4];
      // The bounds start at zero, so the origin is always included even when every tree lies far
      // from it.
      Vector3 vector3_1 = Vector3.zero;
      Vector3 vector3_2 = Vector3.zero;
      int index1 = 0;
      using (List<TreeSystem.TreeInstance>.Enumerator enumerator = mTreeInstances.GetEnumerator())
      {
        while (enumerator.MoveNext())
        {
          TreeSystem.TreeInstance current = enumerator.Current;
          if (current == null)
            continue;
          if ((double) current.Priority >= 1.0 - (double) Density)
          {
            if (index1 == num2)
              break;
            int index2 = index1 * 4;
            int index3 = index1 * 6;
            Matrix4x4 trs = Matrix4x4.TRS(Vector3.zero, current.Rotation, new Vector3(1f, 1f, 1f));
            Vector3 column1 = (Vector3) trs.GetColumn(1);
            Vector3 column2 = (Vector3) trs.GetColumn(0);
            // Stores the tree's roll as a fraction of a full turn (atan2 / 2π). The normal channel
            // carries the up-axis x and z plus that fraction, not a real normal.
            float num3 = Mathf.Atan2(column2.x, column2.y) / 6.283185f;
            Vector3 vector3_3 = new Vector3(column1.x, column1.z, num3);
            foreach (Collider collider in colliderList)
            {
              // Casts a ray straight down from 20 above the tree with a length of 50, so ground
              // from 20 above to 30 below the stored position is found. This replaces the
              // instance's Position permanently.
              Ray ray = new Ray(current.Position + Vector3.up * 20f, Vector3.down);
              RaycastHit hitInfo;
              if (collider.Raycast(ray, out hitInfo, 50f))
              {
                current.Position = hitInfo.point;
                break;
              }
            }
            // Sinks each tree by 0.5 so its base does not float over uneven ground. Calling this
            // method again lowers the trees further.
            current.Position.y -= 0.5f;
            for (int index4 = 0; index4 < 4; ++index4)
            {
              vector3Array1[index2 + index4] = current.Position;
              vector3Array2[index2 + index4] = vector3_3;
              Color shade = current.Shade;
              colorArray[index2 + index4] = shade;
            }
            // Two triangles per quad, corners 0-2-1 and 3-2-1.
            numArray[index3] = 0 + index2;
            numArray[index3 + 1] = 2 + index2;
            numArray[index3 + 2] = 1 + index2;
            numArray[index3 + 3] = 3 + index2;
            numArray[index3 + 4] = 2 + index2;
            numArray[index3 + 5] = 1 + index2;
            vector2Array1[index2] = new Vector2(1f, 0.0f);
            vector2Array1[index2 + 1] = new Vector2(0.0f, 0.0f);
            vector2Array1[index2 + 2] = new Vector2(1f, 1f);
            vector2Array1[index2 + 3] = new Vector2(0.0f, 1f);
            Vector2 vector2 = new Vector2(preScale.x * current.Scale.y, preScale.y * current.Scale.y);
            // The bounds take the quad on the tree's final base: half its width to each side and its
            // full height above.
            Vector3 vector3_4 = current.Position - new Vector3(vector2.x * 0.5f, 0.0f, vector2.x * 0.5f);
            Vector3 vector3_5 = current.Position + new Vector3(vector2.x * 0.5f, vector2.y, vector2.x * 0.5f);
            if ((double) vector3_4.x < (double) vector3_1.x)
              vector3_1.x = vector3_4.x;
            if ((double) vector3_4.y < (double) vector3_1.y)
              vector3_1.y = vector3_4.y;
            if ((double) vector3_4.z < (double) vector3_1.z)
              vector3_1.z = vector3_4.z;
            if ((double) vector3_5.x > (double) vector3_2.x)
              vector3_2.x = vector3_5.x;
            if ((double) vector3_5.y > (double) vector3_2.y)
              vector3_2.y = vector3_5.y;
            if ((double) vector3_5.z > (double) vector3_2.z)
              vector3_2.z = vector3_5.z;
            // Corner offsets are ±half width at the base and full height at the top, scaled by
            // Scale.y for both axes so the aspect ratio stays the same.
            vector2Array2[index2] = new Vector2((float) (-(double) vector2.x * 0.5), 0.0f);
            vector2Array2[index2 + 1] = new Vector2(vector2.x * 0.5f, 0.0f);
            vector2Array2[index2 + 2] = new Vector2((float) (-(double) vector2.x * 0.5), vector2.y);
            vector2Array2[index2 + 3] = new Vector2(vector2.x * 0.5f, vector2.y);
            ++index1;
          }
        }
      }
      mesh.vertices = vector3Array1;
      mesh.normals = vector3Array2;
      mesh.triangles = numArray;
      mesh.uv = vector2Array1;
      mesh.uv2 = vector2Array2;
      mesh.colors = colorArray;
      Bounds bounds1 = new Bounds();
      bounds1.SetMinMax(vector3_1, vector3_2);
      // The bounds are set by hand because every vertex sits at a tree's base. Unity would
      // otherwise leave out the quads' size.
      mesh.bounds = bounds1;
    }
  }
}
