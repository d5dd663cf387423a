using UnityEngine;



/// <summary>	SkiLiftConfig script for positioning the rope handles and additional objects like the tower. 
/// Needed for the <see cref="SkiLift"/> script to generate the rope geometry and to calculate the gondola positions. </summary>

	[AddComponentMenu ( "SC16/SkiLift/SkiLiftTowerConfig" )]
	[ObfuscatorSkipMonoBehaviour]
	public class SkiLiftTowerConfig : MonoBehaviour
{

	/// <summary>	The tower height joint.	</summary>
	public Transform TowerHeightJoint;
	
	/// <summary>	The default side offset.	</summary>
	public const float DEFAULT_SIDE_OFFSET = 0.4f;

	/// <summary>	The default vertical offset.	</summary>
	public const float DEFAULT_VERTICAL_OFFSET = 0.5f;

	/// <summary>	The default direction offset.	</summary>
	public const float DEFAULT_DIRECTION_OFFSET = 0.35f;

	/// <summary>	The height.	</summary>
	public float Height;

	/// <summary>	The actual instance of the rope handles.	</summary>
	public Vector3[] RopeHandles = new Vector3[] { new Vector3 (-DEFAULT_SIDE_OFFSET, DEFAULT_VERTICAL_OFFSET, DEFAULT_DIRECTION_OFFSET),
		new Vector3 (DEFAULT_SIDE_OFFSET, DEFAULT_VERTICAL_OFFSET, DEFAULT_DIRECTION_OFFSET), 
		new Vector3 (-DEFAULT_SIDE_OFFSET, DEFAULT_VERTICAL_OFFSET, -DEFAULT_DIRECTION_OFFSET),
		new Vector3 (DEFAULT_SIDE_OFFSET, DEFAULT_VERTICAL_OFFSET, -DEFAULT_DIRECTION_OFFSET)};
	   

	/// <summary>	The left start rope handle.	</summary>
	public Vector3 LeftStartRopeHandle
	{
		get
		{
			// The array order must match RopeHandleIndex, and the defaults put the start handles
			// at +z and the end handles at -z.
			return RopeHandles[(int)RopeHandleIndex.LeftStart];
		}
		set
		{
			RopeHandles[(int)RopeHandleIndex.LeftStart] = value;
		}
	}

	/// <summary>	The right start rope handle.	</summary>
	public Vector3 RightStartRopeHandle
	{
		get
		{
			return RopeHandles[(int)RopeHandleIndex.RightStart];
		}
		set
		{
			RopeHandles[(int)RopeHandleIndex.RightStart] = value;
		}
	}

	/// <summary>	The left end rope handle.	</summary>
	public Vector3 LeftEndRopeHandle
	{
		get
		{
			return RopeHandles[(int)RopeHandleIndex.LeftEnd];
		}
		set
		{
			RopeHandles[(int)RopeHandleIndex.LeftEnd] = value;
		}
	}

	/// <summary>	The right end rope handle.	</summary>
	public Vector3 RightEndRopeHandle
	{
		get
		{
			return RopeHandles[(int)RopeHandleIndex.RightEnd];
		}
		set
		{
			RopeHandles[(int)RopeHandleIndex.RightEnd] = value;
		}
	}

	/// <summary>	The left start rope handle in world space.	</summary>
	public Vector3 LeftStartRopeHandleWorld
	{
		get
		{
			return transform.TransformPoint ( LeftStartRopeHandle );
		}
	}

	/// <summary>	The right start rope handle in world space.	</summary>
	public Vector3 RightStartRopeHandleWorld
	{
		get
		{
			return transform.TransformPoint ( RightStartRopeHandle );
		}
	}

	/// <summary>	The left end rope handle in world space.	</summary>
	public Vector3 LeftEndRopeHandleWorld
	{
		get
		{
			return transform.TransformPoint ( LeftEndRopeHandle );
		}
	}

	/// <summary>	The right end rope handle in world space.	</summary>
	public Vector3 RightEndRopeHandleWorld
	{
		get
		{
			return transform.TransformPoint ( RightEndRopeHandle );
		}
	}

    /// <summary>	Number of rope handles.	</summary>
	public const int NUM_ROPE_HANDLES = 4;


	/// <summary>
	/// The length is measured in world space, as the points along the rope are placed.
	/// </summary>
	public float GetLeftRopeLength()
	{
		return (LeftStartRopeHandleWorld - LeftEndRopeHandleWorld).magnitude;
	}

	public float GetRightRopeLength()
	{
		return (RightStartRopeHandleWorld - RightEndRopeHandleWorld).magnitude;
	}


	public Vector3 GetPointAlongLeftRope( float distance, ref Vector3 forward )
	{
		// If the two handles coincide, normalized gives zero and every distance returns the start
		// handle.
		forward = ( LeftEndRopeHandleWorld - LeftStartRopeHandleWorld ).normalized;

		return LeftStartRopeHandleWorld + forward * distance;
	}

	public Vector3 GetPointAlongRightRope( float distance, ref Vector3 forward )
	{
		forward = ( RightEndRopeHandleWorld - RightStartRopeHandleWorld ).normalized;

		return RightStartRopeHandleWorld + forward * distance;
	}

	/// <summary>
	/// These values index RopeHandles, so the array needs at least NUM_ROPE_HANDLES entries.
	/// </summary>
	public enum RopeHandleIndex
	{
		LeftStart = 0,
		RightStart = 1,
		LeftEnd = 2,
		RightEnd = 3
	} 

	/// <summary>	Executes the draw gizmos action.	</summary>
	void OnDrawGizmos ()
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawLine ( LeftEndRopeHandleWorld, LeftStartRopeHandleWorld );
		Gizmos.DrawLine ( RightEndRopeHandleWorld, RightStartRopeHandleWorld );
	}
}
