using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Runtime.Splines;


/// <summary>
/// Singleton script for procedurally creating the rope geometry and gondola positions of the ski lift.
/// </summary>

	[ObfuscatorSkipMonoBehaviour]
	[ExecuteInEditMode]
	[AddComponentMenu ( "SC16/SkiLift/SkiLift" )]
	public class SkiLift : MonoBehaviour
{
   

	/// <summary>
	/// Class for storing a <see cref="SkiLiftTowerConfig"/> script found on a ski lift tower game object.
	/// It is used to store the <see cref="SkiLiftTowerConfig"/> script and the <see cref="Transform"/> as a pair. 
	/// </summary>
	public class TowerEntry
	{
		/// <summary>	The transform.	</summary>
		public Transform TowerTransform; 

 		/// <summary>	The ski lift tower config file.	</summary>
		public SkiLiftTowerConfig TowerConfig;

		/// <summary>	Length of the left rope curve to the next tower.	</summary>
		public float LeftRopeLength = 0;

		/// <summary>	Length of the right rope curve to the next tower. </summary>
		public float RightRopeLength = 0;
	}
	
	/// <summary>
	/// A link to the rope material.
	/// </summary>
	public Material RopeMaterial;

	/// <summary>
	/// A link to the GondolaRef object that will be instantiatied as a gondola.
	/// </summary>
	public GameObject GondolaRef; 

	/// <summary>
	/// When true nothing in this class rebuilds the mesh, so rope meshes are only rebuilt when
	/// BuildRopeMeshes is called.
	/// </summary>
	public bool AutoUpdateMesh = false; 

	
	/// <summary>
	/// A list of all the <see cref="TowerEntry"/>  (and their transform components).
	/// </summary>
	private TowerEntry[] _ropeTower = null;

	/// <summary>	An array of the instantiated gondolas.	</summary>
	private GameObject[] _gondolas = null;

	/// <summary>	Looseness of the rope.	</summary>
	public float LeftRopeLooseness = 1.0f;

	/// <summary>	Looseness of the right rope.	</summary>
	public float RightRopeLooseness = 1.0f;

	/// <summary>	The rope radius.	</summary>
	public float RopeRadius = 0.1f;

  	/// <summary>	The steps per curve.	</summary>
	public int StepsPerCurve = 10;

	/// <summary>	The gondola distance.	</summary>
	public float GondolaDistance = 10;
	
	
	/// <summary>	Awake this object.	</summary>
	public void Awake ()
	{
		#region SearchTowers

			// Tower entries are only gathered here, so towers added or reordered later need
			// another RebuildTowerEntries call before ropes or gondolas are rebuilt.
			RebuildTowerEntries ();

		#endregion SearchTowers

	}

 
	/// <summary>	Updates this object.	</summary>
	public void Update ()
	{
	}

	/// <summary>	Raises the draw gizmos event.	</summary>
	void OnDrawGizmos ()
	{
		// Awake has not run yet, so there are no towers to draw.
		if ( _ropeTower == null )
			return;

		// for each tower, display a line indicatig to the next one
		for ( int cnt = 1; cnt < _ropeTower.Length; cnt++ )
		{
			// A span runs from the end handles of the previous tower to the start handles of the
			// next, so each tower's own straight section is drawn by its config.
			Vector3 fromLeftStartWorld = _ropeTower[ cnt - 1].TowerConfig.LeftEndRopeHandleWorld;
			Vector3 fromRightStartWorld = _ropeTower[ cnt - 1].TowerConfig.RightEndRopeHandleWorld;

       
			Vector3 toLeftStartWorld = _ropeTower[ cnt ].TowerConfig.LeftStartRopeHandleWorld;
			Vector3 toRightStartWorld = _ropeTower[ cnt ].TowerConfig.RightStartRopeHandleWorld;

			DrawRopeCurve(fromLeftStartWorld,toLeftStartWorld,LeftRopeLooseness);
			DrawRopeCurve(fromRightStartWorld,toRightStartWorld,RightRopeLooseness);

		}

	}

	/// <summary>	Draw curve.	</summary>
	/// <param name="fromStartWorld">	from start world.	</param>
	/// <param name="toStartWorld">  	to start world.	</param>
	/// <param name="looseness">	 	The looseness.	</param>
	public void DrawRopeCurve( Vector3 fromStartWorld, Vector3 toStartWorld, float looseness)
	{
		// step size along the curve
		const float FACTOR = 0.1f;


		Vector3 execFromStartWorld, execToStartWorld;

		this.GetExecStartEndPoints(fromStartWorld,toStartWorld, out execFromStartWorld, out execToStartWorld, looseness);


		// With a step of 0.1 the loop draws eleven segments, the last one clamped at t = 1 and
		// therefore of zero length.
		float stepSize = FACTOR;
           
		float t = 0.0f;
		Vector3 lastPosition = Bezier.CubicInterpolation(fromStartWorld, execFromStartWorld, execToStartWorld, toStartWorld, t);
		do
		{	
			t += stepSize;   

			Vector3 nextPosition = Bezier.CubicInterpolation(fromStartWorld, execFromStartWorld, execToStartWorld, toStartWorld, Mathf.Clamp01(t));
         
			Gizmos.color = Color.yellow;
			Gizmos.DrawLine(lastPosition, nextPosition);

			lastPosition = nextPosition;

			// The check comes after drawing so that the clamped point at t = 1 is always reached
			// even when rounding leaves t slightly below 1.
			if(t >1.0f)
			{
				break;
			}

		} while(true);


	}
 
	/// <summary>	Gets exec start end points.	</summary>
	/// <param name="fromWorld">   	from world.	</param>
	/// <param name="toWorld">	   	to world.  	</param>
	/// <param name="execFromWorld">	The execute start world.	</param>
	/// <param name="execToWorld">	The execute end world.	</param>
	/// <param name="looseness">   	The looseness.	</param>
	void GetExecStartEndPoints( Vector3 fromWorld, Vector3 toWorld, out Vector3 execFromWorld, out Vector3 execToWorld, float looseness)
	{
		//direction offset = 1/3rd of the distance
		Vector3 dir = toWorld - fromWorld;
		// The control points sit a third of the way in from each end, so with no looseness the
		// curve is a straight line.
		execFromWorld = fromWorld + dir * 0.33f;
		execToWorld = toWorld - dir * 0.33f;

		// Vertical offset for the direction = 1/3 of the distance * looseness / 10
		float distToThird = dir.magnitude / 3.0f;

		// Both control points drop by distance / 3 * looseness / 10; for a 30 m span with
		// looseness 1 that is 10 * 0.1 = 1 m of sag at the control points.
		execFromWorld.y -= ( distToThird * ( looseness * 0.1f ));
		execToWorld.y -= ( distToThird * ( looseness * 0.1f ));

	}


	/// <summary>	Searches for the tower.	</summary>
	public void RebuildTowerEntries ()
	{

		List<TowerEntry> liftTowers = new List<TowerEntry>();

		// for each child, look for a ski lift config and if found, save it and its transform to the respective list
		for ( int cnt = 0; cnt < transform.childCount; cnt++ )
		{
			Transform child = transform.GetChild( cnt );

			// The search includes the child itself and all of its descendants, so a config nested
			// deeper in the tower is found too.
			SkiLiftTowerConfig skiLiftConfig = child.gameObject.GetComponentInChildren<SkiLiftTowerConfig>();
 
			// Children without a config are skipped, and the child order in the hierarchy sets the
			// order of the rope spans.
			if ( skiLiftConfig == null )
				continue;  
			
			
						
			liftTowers.Add( new TowerEntry () 
			{
				TowerTransform = child, 
				TowerConfig = skiLiftConfig
			}
			);
  
		}

		_ropeTower = liftTowers.ToArray(); 
  
	}

	/// <summary>	Builds the mesh of a rope element, replacing its old one.	</summary>
	/// <param name="meshName">		  	Name of the mesh.	</param>
	/// <param name="ropeElement">	  	The rope element.	</param>
	/// <param name="combinedVertices">	The combined vertices.	</param>
	/// <param name="combinedNormals"> 	The combined normals.	</param>
	/// <param name="combinedUV">	   	The combined uv.	</param>
	/// <param name="combinedTris">	   	The combined tris.	</param>
	public void BuildMesh( string meshName, GameObject ropeElement, List<Vector3> combinedVertices, List<Vector3> combinedNormals, List<Vector2> combinedUV, List<int> combinedTris)
	{
		Mesh mesh = new Mesh{ name = meshName }; 

		var mf = ropeElement.GetComponent<MeshFilter>();

		if(mf == null)
		{
			mf = ropeElement.AddComponent<MeshFilter>();
		}

		//Destroy Sharedmesh if exist - we create a new one

		if(mf.sharedMesh != null)
		{
			// The old mesh is destroyed before replacing it, so rebuilding does not leak mesh
			// assets.
			Mesh.Destroy(mf.sharedMesh);
		}

		mf.sharedMesh = mesh;

		// Vertices go in first, because Unity checks uv, normals and triangle indices against the
		// current vertex count.
		mesh.vertices = combinedVertices.ToArray();
		mesh.uv = combinedUV.ToArray();
		mesh.normals = combinedNormals.ToArray();
		mesh.triangles = combinedTris.ToArray();

		mesh.RecalculateBounds();
		mesh.Optimize();
 
		var mr = ropeElement.GetComponent<MeshRenderer> ();

		if ( mr == null )
		{
			mr = ropeElement.AddComponent<MeshRenderer> ();
		}
		mr.sharedMaterial = RopeMaterial;

	}

	/// <summary>	Creates the rope segments.	</summary>
	/// <param name="combinedTris">			The combined tris.	</param>
	/// <param name="numberOfTris">			Number of tris.	</param>
	/// <param name="startingTrisOffset">	The starting tris offset.	</param>
	public void AppendTriangleIndices(List<int> combinedTris, int numberOfTris, int startingTrisOffset = 0) 
	{

		// Each ring has three vertices and the loop joins ring i to ring i+1, so it runs one time
		// fewer than there are rings; numberOfTris is a vertex count here, and for 12 vertices (4
		// rings) it makes 3 tubes of 6 triangles each.
		for (int i=0;i< numberOfTris / 3 - 1 ;i++)
		{
			// Ring i starts at vertex 3*i plus the offset of its strand inside the combined
			// buffer.
			int j = i * 3 + startingTrisOffset; 

			combinedTris.Add (j);
			combinedTris.Add (j + 3);
			combinedTris.Add (j + 1);
			combinedTris.Add (j+1);
			combinedTris.Add (j+3);  
			combinedTris.Add (j+4); 
		 
			combinedTris.Add (j+2);
			combinedTris.Add (j+1);
			combinedTris.Add (j+5);
			combinedTris.Add (j+5);
			combinedTris.Add (j+1); 
			combinedTris.Add (j+4); 

			combinedTris.Add (j+0);
			combinedTris.Add (j+2);
			combinedTris.Add (j+3);
			combinedTris.Add (j+3);
			combinedTris.Add (j+2);   
			combinedTris.Add (j+5); 

		}
	}

	/// <summary>	Builds the rope vertices along the curve and adds a final ring at the end handle point.	</summary>
	/// <param name="fromLeftStartWorld"> 	from left start world.	</param>
	/// <param name="toLeftStartWorld">   	to left start world.	</param>
	/// <param name="looseness">		  	The looseness.	</param>
	/// <param name="combinedVertices">   	The combined vertices.	</param>
	/// <param name="combinedUV">		  	The combined u v.	</param>
	/// <param name="combinedNormals">	  	The combined normals.	</param>
	/// <param name="endVertexHandlePoint">	The end vertex handle point.	</param>
	public void BuildRopeEndStrand(Vector3 fromLeftStartWorld, Vector3 toLeftStartWorld, float looseness, List<Vector3> combinedVertices, List<Vector2> combinedUV, List<Vector3> combinedNormals, Vector3 endVertexHandlePoint)
	{
		// Adds StepsPerCurve + 1 rings along the curve; the extra ring below carries the rope on
		// to the end handle of the same tower.
		BuildRopeCurve(fromLeftStartWorld, toLeftStartWorld, looseness, combinedVertices,combinedUV, combinedNormals);

		Vector3 vec = endVertexHandlePoint - toLeftStartWorld;

		AddRopeRing(  RopeRadius, endVertexHandlePoint, vec.normalized, combinedVertices, combinedNormals);

		// UV x = 0.5 for the center of the texture
		// and UV y = 0.33 and 0.66 to map the 2 points above to the border of the texture.
		combinedUV.Add( new Vector2( 0.5f, 0.0f));
		// The straight closing section gets the middle u value, so its texture repeats half as
		// often as along the curve.
		combinedUV.Add( new Vector2( 0.5f, 0.33f));
		combinedUV.Add( new Vector2( 0.5f, 0.66f));

	}


	/// <summary>	Builds the rope vertices along the curve.	</summary>
	/// <param name="fromLeftStartWorld"> 	from left start world.	</param>
	/// <param name="toLeftStartWorld">   	to left start world.	</param>
	/// <param name="looseness">		  	The looseness.	</param>
	/// <param name="finalVertices">   	The combined vertices.	</param>
	/// <param name="finalUvs">		  	The combined u v.	</param>
	/// <param name="finalNormals">	  	The combined normals.	</param>
	public void BuildRopeCurve(Vector3 fromLeftStartWorld, Vector3 toLeftStartWorld, float looseness, List<Vector3> finalVertices, List<Vector2> finalUvs, List<Vector3> finalNormals)
	{
		Vector3 execFromStartWorld; 
		Vector3 execToStartWorld;

		this.GetExecStartEndPoints(fromLeftStartWorld, toLeftStartWorld, out execFromStartWorld, out execToStartWorld, looseness);
			 
		// steps of the spline
		float step = 1.0f /StepsPerCurve;

		// Runs StepsPerCurve + 1 times so the ring at t = 1 is included; with 10 steps that is 11
		// rings and 33 vertices.
		for( int i = 0; i < StepsPerCurve + 1; i ++)
		{
			float t = i *step; 
			
			// Clamp01 guards against float rounding letting i * step go slightly past 1.
			Vector3 splinePos = Bezier.CubicInterpolation ( fromLeftStartWorld, execFromStartWorld, execToStartWorld, toLeftStartWorld, Mathf.Clamp01 (t ));
			Vector3 firstDerivative = Bezier.CubicFirstDerivative (fromLeftStartWorld, execFromStartWorld, execToStartWorld, toLeftStartWorld, Mathf.Clamp01 (t )); 
   
			AddRopeRing( RopeRadius, splinePos, firstDerivative.normalized, finalVertices, finalNormals);

			// set the UV, for cylindered textures the x value must be 0 or 1, for the y value on can map the texture in the range of 0 to 0.33 to 0.66 to 1 in one step.
			if( i % 2 == 0)
			{
				// The u value alternates between 0 and 1 from ring to ring, so the texture repeats
				// once per curve step.
				finalUvs.Add( new Vector2( 0.0f, 0.0f));
				finalUvs.Add( new Vector2( 0.0f, 0.33f));
				finalUvs.Add( new Vector2( 0.0f, 0.66f));
			} else
			{
				finalUvs.Add( new Vector2( 1.0f, 0.0f));
				finalUvs.Add( new Vector2( 1.0f, 0.33f));
				finalUvs.Add( new Vector2( 1.0f, 0.66f));
			}

        
		}

	}

	/// <summary>	Adds a ring of three vertices around the given spline position.	</summary>
	/// <param name="radius">				The rope radius.	</param>
	/// <param name="splinePos">			The position on the spline.	</param>
	/// <param name="firstDerivitiveNorm">	The normalized rope direction.	</param>
	/// <param name="finalVertices">			The combined vertices.	</param>
	/// <param name="finalNormals">		The combined normals.	</param>
	public void AddRopeRing( float radius, Vector3 splinePos, Vector3 firstDerivitiveNorm, List<Vector3> finalVertices, List<Vector3> finalNormals)
	{
		
		// no+1 is the following axis direction
		Vector3 no = Vector3.Cross ( firstDerivitiveNorm, Vector3.up ).normalized; 
		// If the rope points straight up, the cross product with Vector3.up is zero and the ring
		// collapses to a point.
		Vector3 no1 = Vector3.Cross ( no, firstDerivitiveNorm );

		// with this, make three points using sin/cos in that axis system

		// 120° sections = 2/3 Pi

		float t = 0.0f * 2 * Mathf.PI/6;
		// The three points sit at 0, 120 and 240 degrees, which gives a triangular cross-section.
		float t2 = 2.0f * 2 * Mathf.PI /6;
		float t3 = 4.0f * 2 * Mathf.PI /6;

		Vector3 nt = no1 * Mathf.Cos (t) + no * Mathf.Sin(t);
		Vector3 nt2 = no1 * Mathf.Cos( t2 ) + no * Mathf.Sin( t2 );
		Vector3 nt3 = no1 * Mathf.Cos( t3 ) + no * Mathf.Sin( t3 );

		// add the three new points 
		Vector3 newPos = splinePos + nt * radius;
		Vector3 newPos1 = splinePos + nt2 * radius;
		Vector3 newPos2 = splinePos + nt3 * radius;

		finalVertices.Add (newPos);
		finalVertices.Add (newPos1);
		finalVertices.Add (newPos2); 

		// add the normals
		finalNormals.Add(nt);
		// The normals are the unit offsets from the rope centre, so shading is smooth around the
		// tube.
		finalNormals.Add(nt2);
		finalNormals.Add(nt3);

	}

	/// <summary>	Removes the rope.	</summary>
	public void RemoveRopeMeshes()
	{
		// Only the single child named RopeMeshes is removed, so other children of the lift stay in
		// place.
		var ropeTransform = transform.Find("RopeMeshes");
		if (ropeTransform != null)
		{
			// The rope meshes were made by BuildMesh for these objects alone, so they go with them.
			foreach (MeshFilter filter in ropeTransform.GetComponentsInChildren<MeshFilter>())
				DestroyInAnyMode(filter.sharedMesh);
			DestroyChildObjects(ropeTransform);
			// In play mode Destroy is deferred to the end of the frame.
			DestroyInAnyMode(ropeTransform.gameObject);
		}

	}

	/// <summary>	Destroys the object: at once in edit mode, where Unity refuses Destroy.	</summary>
	/// <param name="target">	The object to destroy.	</param>
	void DestroyInAnyMode(Object target)
	{
		if (Application.isPlaying)
			Destroy(target);
		else
			DestroyImmediate(target);
	}

	/// <summary>	Removes the gondolas.	</summary>
	public void ClearGondolas()
	{ 
		var leftGondolas = transform.Find ( "LeftGondolas" );

        // A group is only removed when it carries the marker component, so an unrelated child with
        // the same name is left alone.
        if ( leftGondolas != null && leftGondolas.GetComponentInChildren<SkiLiftGondolaConfig>() != null )
		{
			DestroyChildObjects ( leftGondolas);
			DestroyInAnyMode ( leftGondolas.gameObject );
		}

		var rightGondolas = transform.Find( "RightGondolas" );

        if ( rightGondolas != null && rightGondolas.GetComponentInChildren<SkiLiftGondolaConfig>() != null )
		{
			DestroyChildObjects( rightGondolas);
			DestroyInAnyMode ( rightGondolas.gameObject );
		}

	}

	/// <summary>	Removes the children.	</summary>
	/// <param name="parent">	The object whose children are removed.	</param>
	public void DestroyChildObjects(Transform parent)
	{
    
		MeshFilter[] meshes = parent.GetComponentsInChildren<MeshFilter>();

		foreach (var mesh in meshes)
		{
			// The shared meshes are detached before the objects are destroyed; the mesh assets
			// themselves are not destroyed here.
			mesh.sharedMesh = null;
		}
		// Children are destroyed from the last index back to the first, so the order of the
		// indices not yet visited does not change.
		for ( int cnt = parent.childCount - 1; cnt >= 0; cnt-- )
		{
			Transform child = parent.GetChild( cnt );
			DestroyInAnyMode ( child.gameObject );
		}


	}

	/// <summary>	Generate ropes.	</summary>
	public void BuildRopeMeshes()
	{
		if ( _ropeTower == null )
			return; 

		RemoveRopeMeshes ();

		// This runs after RemoveRopeMeshes, so only one RopeMeshes object exists at a time.
		var ropeObject = new GameObject();
		ropeObject.name = "RopeMeshes";
		ropeObject.transform.parent = transform;

		// The element gets the lift's own transform, so InverseTransformPoint turns the world
		// handle points into the lift's local space.
		ropeObject.transform.position = transform.position;
		ropeObject.transform.rotation = transform.rotation;

		for ( int i = 1; i < _ropeTower.Length; i++ )
		{
			var ropeElement = new GameObject ();
			ropeElement.name = _ropeTower[ i ].TowerTransform.name + "Mesh";
			ropeElement.transform.parent = ropeObject.transform;

			ropeElement.transform.position = transform.position;
			ropeElement.transform.rotation = transform.rotation;
   
			// Each span mesh is named after, and ends at, tower i, and it also includes the
			// straight section of tower i up to its end handles.
			Vector3 leftStart = ropeElement.transform.InverseTransformPoint ( _ropeTower[ i - 1].TowerConfig.LeftEndRopeHandleWorld );  
			Vector3 rightStart = ropeElement.transform.InverseTransformPoint ( _ropeTower[ i - 1].TowerConfig.RightEndRopeHandleWorld );  
			Vector3 leftEnd = ropeElement.transform.InverseTransformPoint ( _ropeTower[ i ].TowerConfig.LeftStartRopeHandleWorld );
			Vector3 rightEnd = ropeElement.transform.InverseTransformPoint ( _ropeTower[ i ].TowerConfig.RightStartRopeHandleWorld );   
			Vector3 endLeft = ropeElement.transform.InverseTransformPoint ( _ropeTower[ i ].TowerConfig.LeftEndRopeHandleWorld );
			Vector3 endRight = ropeElement.transform.InverseTransformPoint ( _ropeTower[ i ].TowerConfig.RightEndRopeHandleWorld );

             
			List<Vector3> combinedVertices = new List<Vector3>();
			List<Vector2> combinedUV = new List<Vector2>();
			List<Vector3> combinedNormals = new List<Vector3>();

			BuildRopeEndStrand(leftStart, leftEnd, LeftRopeLooseness, combinedVertices, combinedUV, combinedNormals, endLeft);
			BuildRopeEndStrand(rightStart, rightEnd, RightRopeLooseness, combinedVertices, combinedUV, combinedNormals,endRight);

			List<int> combinedTris = new List<int>();
			// Both strands have the same vertex count, so half of the buffer belongs to each; the
			// right strand's indices start at Count / 2.
			AppendTriangleIndices ( combinedTris, combinedVertices.Count / 2, 0);
			AppendTriangleIndices ( combinedTris, combinedVertices.Count / 2, combinedVertices.Count / 2 );


			BuildMesh(_ropeTower[i].TowerTransform.name + "Mesh", ropeElement, combinedVertices, combinedNormals, combinedUV, combinedTris);
		}
	}

	/// <summary>	Generates the gondolas.	</summary>
	public void SpawnGondolas()
	{
		if ( _ropeTower == null )
			return;

		
		if ( GondolaRef == null )
			return;

		// These are filled as the total left and right rope length; only the left total limits how
		// many gondolas are placed.
		float totalLeftLength = 0;
 
		float totalRightLength = 0;

		// The per-tower curve lengths must be computed before the distance lookups below use them.
		ComputeRopeLengths(ref totalLeftLength, ref totalRightLength);
 
		ClearGondolas();
				
        float currentDistance = 0.0f;

		GameObject leftGondolas = new GameObject();
		leftGondolas.transform.parent = transform;
		leftGondolas.name = "LeftGondolas";
        leftGondolas.AddComponent<SkiLiftGondolaConfig>();

		GameObject rightGondolas = new GameObject();
		rightGondolas.transform.parent = transform;
        rightGondolas.name = "RightGondolas";
        rightGondolas.AddComponent<SkiLiftGondolaConfig>();

		int i = 0; 
		// With a GondolaDistance of zero or less this loop never ends.
		while ( currentDistance < totalLeftLength )
		{
			Vector3  forward =  Vector3.zero;
			Vector3 posLeft =  GetLeftPointAtDistance( currentDistance, ref forward);
			// The two lines run in opposite directions, so the left gondolas face along the
			// negated tangent.
			PlaceGondola("LeftGondola", posLeft, -forward, leftGondolas.transform);

            Vector3 posRight = GetRightPointAtDistance ( currentDistance, ref forward);
			PlaceGondola("RightGondola", posRight, forward, rightGondolas.transform);
			i++;

			currentDistance += GondolaDistance;

		}
	}

	public void PlaceGondola ( string name, Vector3 pos, Vector3 forward, Transform parent )
	{
		GameObject gondola = Instantiate ( GondolaRef ) as GameObject;
		
		if(gondola != null)
		{
			gondola.name = name;
			gondola.transform.parent = parent;

			// position the gondola at the given position
			gondola.transform.position = pos; 

			// make the gondola look at the given forward direction
			var direction = Vector3.Cross(forward, Vector3.up);
			// Crossing twice with up removes the vertical part of the direction, so the gondola
			// stays upright on sloped ropes.
			gondola.transform.rotation = Quaternion.LookRotation(Vector3.Cross(Vector3.up, direction));
		}
	}

	/// <summary>
	/// The rope is walked in order: the straight section of tower cnt, then the curve to tower
	/// cnt+1. The last tower's straight section is never reached.
	/// </summary>
	public Vector3 GetLeftPointAtDistance( float currentDistance, ref Vector3 forward )
	{
		float distanceCheck = 0;
		for( int cnt = 0; cnt < _ropeTower.Length - 1;cnt++)
		{
			Vector3 fromLeftStartWorld = _ropeTower[cnt].TowerConfig.LeftEndRopeHandleWorld; 
			Vector3 toLeftStartWorld = _ropeTower[cnt + 1].TowerConfig.LeftStartRopeHandleWorld;

			float ropeSectionLength = _ropeTower[cnt].TowerConfig.GetLeftRopeLength();
			float ropeCurveLength = _ropeTower[cnt].LeftRopeLength;

			if( distanceCheck + ropeSectionLength >= currentDistance )
			{
				return _ropeTower[cnt].TowerConfig.GetPointAlongLeftRope(  currentDistance - distanceCheck, ref forward );	
			} 

			distanceCheck += ropeSectionLength;


			if( distanceCheck + ropeCurveLength >= currentDistance )
			{
				// Curve length is measured along the polyline, but t is spaced evenly in curve
				// parameter, so the spacing along sagging curves is only approximate.
				return SampleBezierPoint( fromLeftStartWorld, toLeftStartWorld, LeftRopeLooseness, (currentDistance - distanceCheck) / ropeCurveLength, ref forward);
			}

			distanceCheck += ropeCurveLength;
		}

		// Past the total length the result is the start handle of the last tower, and forward is
		// left unchanged.
		return _ropeTower[ _ropeTower.Length - 1].TowerConfig.LeftStartRopeHandleWorld;
	}

	public Vector3 GetRightPointAtDistance( float currentDistance, ref Vector3 forward )
	{
		float distanceCheck = 0;
		for( int cnt = 0; cnt < _ropeTower.Length - 1;cnt++)
		{
			Vector3 fromRightStartWorld = _ropeTower[cnt].TowerConfig.RightEndRopeHandleWorld; 
			Vector3 toRightStartWorld = _ropeTower[cnt + 1].TowerConfig.RightStartRopeHandleWorld;


			float ropeSectionLength = _ropeTower[cnt].TowerConfig.GetRightRopeLength();
			float ropeCurveLength = _ropeTower[cnt].RightRopeLength;

			if( distanceCheck + ropeSectionLength >= currentDistance )
			{
				return _ropeTower[cnt].TowerConfig.GetPointAlongRightRope(  currentDistance - distanceCheck, ref forward );	
			} 

			distanceCheck += ropeSectionLength;

			if( distanceCheck + ropeCurveLength >= currentDistance )
			{
				return SampleBezierPoint( fromRightStartWorld, toRightStartWorld, RightRopeLooseness, (currentDistance - distanceCheck) / ropeCurveLength, ref forward);
			}

			distanceCheck += ropeCurveLength;	
 
		}

		return _ropeTower[ _ropeTower.Length - 1].TowerConfig.RightStartRopeHandleWorld;
	}

	public Vector3 SampleBezierPoint( Vector3 fromStartWorld, Vector3 toStartWorld, float looseness, float t, ref Vector3 forward )
	{
		Vector3 execFromStartWorld;
		Vector3 execToStartWorld;

		this.GetExecStartEndPoints(fromStartWorld,toStartWorld, out execFromStartWorld, out execToStartWorld, looseness);
           
		forward = Bezier.CubicFirstDerivative (fromStartWorld, execFromStartWorld, execToStartWorld, toStartWorld, Mathf.Clamp01 (t )); 
		return Bezier.CubicInterpolation ( fromStartWorld, execFromStartWorld, execToStartWorld, toStartWorld, Mathf.Clamp01 (t ));
 
	}

	/// <summary>	Determines the rope distances.	</summary>
	/// <param name="totalLeftLength"> 	Total length of the left rope.	</param>
	/// <param name="totalRightLength">	Total length of the right rope.	</param>
	public void ComputeRopeLengths( ref float totalLeftLength, ref float totalRightLength )
	{
		// Only towers 0 to Length-2 get lengths; the last entry keeps zero.
		for ( int cnt = 1; cnt < _ropeTower.Length; cnt++ ) // from 1, because we need the start and end point to calculate the length
		{               
			Vector3 leftStart = _ropeTower[ cnt - 1].TowerConfig.LeftEndRopeHandleWorld;
			Vector3 leftEnd = _ropeTower[ cnt ].TowerConfig.LeftStartRopeHandleWorld;     
			Vector3 rightStart = _ropeTower[ cnt - 1].TowerConfig.RightEndRopeHandleWorld;
			Vector3 rightEnd = _ropeTower[ cnt ].TowerConfig.RightStartRopeHandleWorld;

			_ropeTower[cnt -1].LeftRopeLength = MeasureCurveLength(leftStart, leftEnd, LeftRopeLooseness);
			_ropeTower[cnt -1].RightRopeLength = MeasureCurveLength(rightStart, rightEnd, RightRopeLooseness);
 
			// Section lengths are the world distances between each tower's own handles.
			totalLeftLength += _ropeTower[cnt -1].TowerConfig.GetLeftRopeLength();
			totalRightLength += _ropeTower[cnt -1].TowerConfig.GetRightRopeLength();

			totalLeftLength += _ropeTower[cnt -1].LeftRopeLength;
			totalRightLength += _ropeTower[cnt -1].RightRopeLength;

 
		} 
	}

	/// <summary>	Gets the rope distance.	</summary>
	/// <param name="fromStartWorld">	from start world.	</param>
	/// <param name="toStartWorld">  	to start world.	</param>
	/// <param name="looseness">	 	The looseness.	</param>
	/// <returns>	The rope distance.	</returns>
	public float MeasureCurveLength( Vector3 fromStartWorld, Vector3 toStartWorld, float looseness )
	{
		Vector3 execFromStartWorld;
		Vector3 execToStartWorld;

		this.GetExecStartEndPoints(fromStartWorld,toStartWorld, out execFromStartWorld, out execToStartWorld, looseness);

		float distance = 0;

		float step = 1.0f / StepsPerCurve;
           
		Vector3 nextPoint = Bezier.CubicInterpolation ( fromStartWorld, execFromStartWorld, execToStartWorld, toStartWorld, Mathf.Clamp01 (0.0f));
     
		// Sums StepsPerCurve chord lengths, which slightly underestimates the true arc length; a
		// higher StepsPerCurve brings it closer.
		for( int cnt = 1; cnt < StepsPerCurve + 1; cnt ++)
		{
			float t = cnt *step; 
			Vector3 lastPoint = nextPoint;
			 
			nextPoint = Bezier.CubicInterpolation ( fromStartWorld, execFromStartWorld, execToStartWorld, toStartWorld, Mathf.Clamp01 (t ));
       
			distance += (nextPoint - lastPoint).magnitude;
  
		}

		return distance;
  
	}

 
}
