using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One scene mesh drawing many decals (shadow blobs, racing lines): the decals added to it.
/// </summary>
public class DecalMesh : MonoBehaviour
{
	public readonly List<DecalBuilder> Decals = new List<DecalBuilder>();

	public void AddDecal(DecalBuilder decal)
	{
		if (!Decals.Contains(decal))
		{
			Decals.Add(decal);
		}
	}

	public void RemoveDecal(DecalBuilder decal)
	{
		Decals.Remove(decal);
	}
}
