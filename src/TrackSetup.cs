using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The track's collision objects in the scene (MeshColliders), for the casts the engine does.
/// </summary>
public class TrackSetup
{
	public List<GameObject> TrackCollisionUnity = new List<GameObject>();
}
