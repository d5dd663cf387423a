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
        if (mTreeSystem == null)
          mTreeSystem = this.transform.parent.gameObject.GetComponent<TreeSystem>();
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
          mBlendDistanceCrossover = BlendDistanceCrossover;
          MeshRenderer component = this.GetComponent<MeshRenderer>();
          if (component.sharedMaterial != null)
            component.sharedMaterial.SetFloat("_BlendDistFar", mBlendDistanceCrossover);
        }
        if (BlendDistanceNear != mBlendDistanceNear)
        {
          mBlendDistanceNear = BlendDistanceNear;
          MeshRenderer component = this.GetComponent<MeshRenderer>();
          if (component.sharedMaterial != null)
            component.sharedMaterial.SetFloat("_BlendDistNear", mBlendDistanceNear);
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

    public void CreateShadows()
    {
      // A fixed base quad of 5 wide by 10 tall, scaled per tree by Scale.x and Scale.y. Example: a
      // scale of (2, 1.5) gives a quad 10 wide by 15 tall.
      Vector2 vector2_1 = new Vector2(5f, 10f);
      int num1 = 0;
      // Throws if no tree data has been added, because mTreeInstances is still null.
      using (List<TreeSystem.TreeInstance>.Enumerator enumerator = mTreeInstances.GetEnumerator())
      {
        while (enumerator.MoveNext())
        {
          TreeSystem.TreeInstance current = enumerator.Current;
          if ((double) current.Priority >= 1.0 - (double) Density)
            ++num1;
        }
      }
      // Capped at 16250 quads (65000 vertices) to stay within 16-bit index limits.
      int num2 = 16250;
      if (num1 > num2)
      {
        AppGlobals.TraceWarningMessage("TreeShadows: too many trees for one mesh: " + num1, null);
        num1 = num2;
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
            Vector3 vector3_3 = column1;
            foreach (Collider collider in colliderList)
            {
              Ray ray = new Ray(current.Position + Vector3.up * 20f, Vector3.down);
              RaycastHit hitInfo;
              if (collider.Raycast(ray, out hitInfo, 50f))
              {
                current.Position = hitInfo.point;
                // The ground normal from the hit replaces the tree's up axis, so the shadow quad
                // lies along the slope. When nothing is hit, the tree's rotated up axis is kept.
                vector3_3 = hitInfo.normal;
                break;
              }
            }
            for (int index4 = 0; index4 < 4; ++index4)
            {
              vector3Array1[index2 + index4] = current.Position;
              vector3Array2[index2 + index4] = vector3_3;
              Color shade = current.Shade;
              colorArray[index2 + index4] = shade;
            }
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
            Vector2 vector2_2 = new Vector2(vector2_1.x * current.Scale.x, vector2_1.y * current.Scale.y);
            // The bounds take the quad around the tree's snapped base, as far as it reaches in any
            // direction.
            float num3 = Mathf.Max(vector2_2.x * 0.5f, vector2_2.y);
            Vector3 vector3_4 = current.Position - new Vector3(num3, num3, num3);
            Vector3 vector3_5 = current.Position + new Vector3(num3, num3, num3);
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
            vector2Array2[index2] = new Vector2((float) (-(double) vector2_2.x * 0.5), 0.0f);
            vector2Array2[index2 + 1] = new Vector2(vector2_2.x * 0.5f, 0.0f);
            vector2Array2[index2 + 2] = new Vector2((float) (-(double) vector2_2.x * 0.5), vector2_2.y);
            vector2Array2[index2 + 3] = new Vector2(vector2_2.x * 0.5f, vector2_2.y);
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
      // The bounds start at zero, so the origin is always included.
      Bounds bounds = new Bounds();
      bounds.SetMinMax(vector3_1, vector3_2);
      mesh.bounds = bounds;
    }
  }
}
