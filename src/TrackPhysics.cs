using System.Collections.Generic;
using System.Globalization;
using Geometry;
using J;
using UnityEngine;
using Utilities;

/// <summary>
/// Loads the track's collision surface into the race clock's world: meshes of triangles with a
/// surface type each (0 ground, 1 obstacle) in layers; "trackColl" and "obstacleColl" are off
/// except while a test switches them on. Lines: "mesh layer index", then "tri type" with 3
/// points or "quad type" with 4 points (two triangles).
/// </summary>
public class TrackPhysics
{
	public TrackSetup Track = new TrackSetup();

	private readonly RaceClock clock;
	private readonly string trackName;

	public TrackPhysics(RaceClock clock, string trackName, bool reserved)
	{
		this.clock = clock;
		this.trackName = trackName;
	}

	/// <summary>
	/// Reads the collision meshes into the clock's world; false when the track has none.
	/// </summary>
	public bool Load(bool isEditor)
	{
		List<string[]> lines = TrackFile.Read(trackName);
		if (lines == null)
		{
			AppGlobals.LogError("TrackPhysics: no collision data for track " + trackName, null);
			return false;
		}
		CollisionMesh mesh = null;
		List<Vector3D> vertices = null;
		List<int> triangles = null, types = null;
		foreach (string[] words in lines)
		{
			if (words[0] == "mesh")
			{
				Add(mesh, vertices, triangles, types);
				mesh = new CollisionMesh { Layer = words[1], LayerIndex = int.Parse(words[2], CultureInfo.InvariantCulture) };
				vertices = new List<Vector3D>();
				triangles = new List<int>();
				types = new List<int>();
			}
			else if (mesh != null && (words[0] == "tri" || words[0] == "quad"))
			{
				int type = int.Parse(words[1], CultureInfo.InvariantCulture);
				int first = vertices.Count;
				vertices.AddRange(TrackFile.Points(words, 2));
				triangles.AddRange(new[] { first, first + 1, first + 2 });
				types.Add(type);
				if (words[0] == "quad")
				{
					triangles.AddRange(new[] { first, first + 2, first + 3 });
					types.Add(type);
				}
			}
		}
		Add(mesh, vertices, triangles, types);
		AppGlobals.TraceCategory(LogCat.PHYSICS, "TrackPhysics: " + Track.TrackCollisionUnity.Count + " collision meshes of " + trackName, null);
		return Track.TrackCollisionUnity.Count > 0;
	}

	/// <summary>
	/// The layers switched on only for a test go back off.
	/// </summary>
	public void DisableTestLayers()
	{
		SetLayerEnabled("trackColl", false);
		SetLayerEnabled("obstacleColl", false);
	}

	public void SetLayerEnabled(string layer, bool enabled)
	{
		clock.SetLayerEnabled(layer, enabled);
	}

	private void Add(CollisionMesh mesh, List<Vector3D> vertices, List<int> triangles, List<int> types)
	{
		if (mesh == null)
		{
			return;
		}
		mesh.Vertices = vertices.ToArray();
		mesh.Triangles = triangles.ToArray();
		mesh.Types = types.ToArray();
		clock.AddMesh(mesh);
		// The same triangles as a scene collider, for the engine's own casts (ragdoll, shadow).
		GameObject collision = new GameObject(mesh.Layer);
		Mesh colliderMesh = new Mesh();
		colliderMesh.vertices = vertices.ConvertAll(v => v.ToVector3()).ToArray();
		colliderMesh.triangles = mesh.Triangles;
		collision.AddComponent<MeshCollider>().sharedMesh = colliderMesh;
		Track.TrackCollisionUnity.Add(collision);
	}
}
