/*
 * Pairs 3D tree prefabs with billboard materials by name prefix, the name up to its last
 * underscore. GetTreePairsFrom3D keeps only prefabs that found a billboard, while
 * GetTreePairsFromBillboards keeps every billboard.
 */
using System.Collections.Generic;
using UnityEngine;

[ObfuscatorSkipMonoBehaviour]
public class TreeRepo : MonoBehaviour
{
  public List<GameObject> Trees3D;
  public List<Material> TreesBillboard;

  public List<TreeVariant> GetTreePairsFrom3D()
  {
    List<TreeVariant> variants = new List<TreeVariant>();
    foreach (GameObject prefab in Trees3D)
    {
      // For example, "Pine_03" gives the prefix "Pine". A name with no underscore makes
      // LastIndexOf return -1, and Substring then throws.
      string prefix = prefab.name.Substring(0, prefab.name.LastIndexOf('_'));
      foreach (Material billboard in TreesBillboard)
      {
        if (billboard.name.StartsWith(prefix))
        {
          variants.Add(new TreeVariant()
          {
            Prefab = prefab,
            Billboard = billboard
          });
          // Only the first matching billboard in list order is paired, and a prefab with none is
          // left out.
          break;
        }
      }
    }
    return variants;
  }

  public List<TreeVariant> GetTreePairsFromBillboards()
  {
    List<TreeVariant> variants = new List<TreeVariant>();
    foreach (Material billboard in TreesBillboard)
    {
      string prefix = billboard.name.Substring(0, billboard.name.LastIndexOf('_'));
      bool matched = false;
      foreach (GameObject prefab in Trees3D)
      {
        if (prefab.name.StartsWith(prefix))
        {
          variants.Add(new TreeVariant()
          {
            Prefab = prefab,
            Billboard = billboard
          });
          matched = true;
          break;
        }
      }
      // An unmatched billboard is still listed, with Prefab left null.
      if (!matched)
        variants.Add(new TreeVariant() { Billboard = billboard });
    }
    return variants;
  }

  public struct TreeVariant
  {
    public GameObject Prefab;
    public UnityEngine.Material Billboard;
  }
}
