using System;
using System.Collections.Generic;
using UnityEngine;

[AttributeUsage(AttributeTargets.Class)]
public class ObfuscatorSkipNamespaceAttribute : ObfuscatorAttribute
{
  public bool Recursively;
}

[ObfuscatorSkipMonoBehaviour]
public class TreeRepo : MonoBehaviour
{
  public List<GameObject> Trees3D;
  public List<Material> TreesBillboard;

  /// <summary>
  /// Pairs each 3D prefab with the first billboard whose name starts with the prefab's name up to
  /// its last '_'. A prefab with no '_' in its name throws, because LastIndexOf returns -1. Prefabs
  /// without a match are left out.
  /// </summary>
  public List<TreeRepo.TreeVariant> GetTreePairsFrom3D()
  {
    List<TreeRepo.TreeVariant> variantList = new List<TreeRepo.TreeVariant>();
    foreach (GameObject gameObject in Trees3D)
    {
      string str = (gameObject).name.Substring(0, (gameObject).name.LastIndexOf('_'));
      foreach (Material treesBillboard in TreesBillboard)
      {
        if ((treesBillboard).name.StartsWith(str))
        {
          variantList.Add(new TreeRepo.TreeVariant()
          {
            Prefab = gameObject,
            Billboard = treesBillboard
          });
          break;
        }
      }
    }
    return variantList;
  }

  /// <summary>
  /// Pairs each billboard with the first prefab sharing its name prefix. Every billboard appears in
  /// the result, and an unmatched one gets a null Prefab.
  /// </summary>
  public List<TreeRepo.TreeVariant> GetTreePairsFromBillboards()
  {
    List<TreeRepo.TreeVariant> variantList = new List<TreeRepo.TreeVariant>();
    foreach (Material treesBillboard in TreesBillboard)
    {
      string str = (treesBillboard).name.Substring(0, (treesBillboard).name.LastIndexOf('_'));
      bool flag = false;
      foreach (GameObject gameObject in Trees3D)
      {
        if ((gameObject).name.StartsWith(str))
        {
          variantList.Add(new TreeRepo.TreeVariant()
          {
            Prefab = gameObject,
            Billboard = treesBillboard
          });
          flag = true;
          break;
        }
      }
      if (!flag)
        variantList.Add(new TreeRepo.TreeVariant() { Billboard = treesBillboard });
    }
    return variantList;
  }

  public struct TreeVariant
  {
    public GameObject Prefab;
    public UnityEngine.Material Billboard;
  }
}
