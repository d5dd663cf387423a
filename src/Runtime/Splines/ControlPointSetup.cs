/*
 * Holds one spline control point: two tangent handles stored as offsets from its transform, plus
 * links to the segments before and after it. A handle setter runs OnChangedHandle, which applies
 * the FREE, ALIGNED or MIRRORED rule to the other handle and then OnTransformChanged. That
 * refreshes the cached world handle positions, re-subdivides both segments, has the parent
 * SplineSetup rebuild its length table and global t values, and updates segment custom data.
 * Update re-runs this chain whenever the transform moves, in edit mode too.
 */
namespace Runtime.Splines
{
	using UnityEngine;

	[AddComponentMenu("Bratenor/Splines/ControlPointSetup")]
	[ExecuteInEditMode]
	public class ControlPointSetup : MonoBehaviour
	{
		public const float DEFAULT_HANDLE_LENGTH = 3f;
		public const int NUM_HANDLES = 2;
		public const int NUM_SEGMENTS = 2;

		public const int HANDLE_A = 0;
		public const int HANDLE_B = 1;

		public const int PRE_SEGMENT = 0;
		public const int POST_SEGMENT = 1;

		public enum ControlPointMode
		{
			FREE,
			ALIGNED,
			MIRRORED,
		}

		public const float HANDLE_SIZE = 0.2f;
		public static readonly Vector3 HANDLE_SIZE_VEC3 = new Vector3(HANDLE_SIZE, HANDLE_SIZE, HANDLE_SIZE);

		public ControlPointMode Mode;

		/// <summary>
		/// Local offsets from this transform; index 0 pairs with the pre segment and index 1 with
		/// the post segment, as the gizmo lines show.
		/// </summary>
		[SerializeField]
		private Vector3[] mHandles = new Vector3[] {
			new Vector3(-DEFAULT_HANDLE_LENGTH, 0f, 0f),
			new Vector3( DEFAULT_HANDLE_LENGTH, 0f, 0f)
		};

		/// <summary>
		/// World positions of the handles, refreshed by UpdateHandleWorldTransforms and read here
		/// only by the gizmos.
		/// </summary>
		[SerializeField]
		private Vector3[] mHandlesWorld = new Vector3[] {
			new Vector3(-DEFAULT_HANDLE_LENGTH, 0f, 0f),
			new Vector3( DEFAULT_HANDLE_LENGTH, 0f, 0f)
		};

		[SerializeField]
		private SegmentSetup[] Segments = new SegmentSetup[NUM_SEGMENTS];

		/*
		 * PUBLIC PROPERTIES
		 */
		public Vector3 HandleA
		{
			get
			{
				return this.mHandles[HANDLE_A];
			}

			set
			{
				this.mHandles[HANDLE_A] = value;
				this.OnChangedHandle(HANDLE_A);
			}
		}

		public Vector3 HandleB
		{
			get
			{
				return this.mHandles[HANDLE_B];
			}

			set
			{
				this.mHandles[HANDLE_B] = value;
				this.OnChangedHandle(HANDLE_B);
			}
		}

		public SegmentSetup PreSegment
		{
			get
			{
				return this.Segments[PRE_SEGMENT];
			}

			set
			{
				this.SetSegment(PRE_SEGMENT, value);
			}
		}

		public SegmentSetup PostSegment
		{
			get
			{
				return this.Segments[POST_SEGMENT];
			}

			set
			{
				this.SetSegment(POST_SEGMENT, value);
			}
		}

		/*
		 * PUBLIC METHODS
		 */
		public Vector3 GetHandle(int handleIndex)
		{
			return this.mHandles[handleIndex];
		}

		public void SetHandle(int handleIndex, Vector3 handlePos)
		{
			this.mHandles[handleIndex] = handlePos;
			this.OnChangedHandle(handleIndex);
		}

		public SegmentSetup GetSegment(int segIndex)
		{
			return this.Segments[segIndex];
		}

		/// <summary>
		/// Stores the link only; nothing is re-subdivided until the next OnTransformChanged.
		/// </summary>
		public void SetSegment(int segIndex, SegmentSetup segment)
		{
			this.Segments[segIndex] = segment;
		}

		public void SetHandlesAndMode(Vector3 a, Vector3 b, ControlPointMode mode)
		{
			// Both handles and the mode are written directly, bypassing the mode rule, so the pair
			// is kept exactly as given.
			this.mHandles[HANDLE_A] = a;
			this.mHandles[HANDLE_B] = b;
			this.Mode = mode;
			this.OnTransformChanged();
		}

		public void OnDrawGizmos()
		{
			Gizmos.color = Color.yellow;
			Gizmos.DrawCube(this.transform.position, HANDLE_SIZE_VEC3);

			for (int i = 0; i < NUM_SEGMENTS; ++i)
			{
				var currSeg = (this.Segments[i] != null) ? this.Segments[i].GetComponent<SegmentSetup>() : null;
				if (currSeg != null && currSeg.IsDefined())
				{
					Gizmos.DrawLine(this.transform.position, this.mHandlesWorld[i]);
				}
			}
		}

		public void OnChangedHandle(int handleIndex)
		{
			// Picks the opposite handle: 0 gives 1 and 1 gives 0.
			int otherHandleIndex = (handleIndex + 1) % NUM_HANDLES;

			Vector3 adjHandlePos = this.mHandles[handleIndex];
			Vector3 otherHandlePos = this.mHandles[otherHandleIndex];

			if (this.Mode == ControlPointMode.MIRRORED)
			{
				this.mHandles[otherHandleIndex] = -adjHandlePos;
			}
			else if (this.Mode == ControlPointMode.ALIGNED)
			{
				// Keeps the other handle's length but points it the opposite way. Example: A set
				// to (2,0,0) with B at (0,3,0) makes B (-3,0,0).
				this.mHandles[otherHandleIndex] = (-adjHandlePos).normalized * otherHandlePos.magnitude;

			}

			this.OnTransformChanged();
		}

		public void UpdateHandleWorldTransforms()
		{
			for (int i = 0; i < NUM_HANDLES; ++i)
			{
				this.mHandlesWorld[i] = this.transform.TransformPoint(this.mHandles[i]);
			}
		}

		public void OnChangedMode()
		{
			if (this.Mode == ControlPointMode.FREE)
				return;

			// Half the span from B to A, used as the shared direction. Example: A (-3,0,0) and B
			// (1,0,0) give (-2,0,0), so MIRRORED sets A to (-2,0,0) and B to (2,0,0).
			var tanNorm = (this.mHandles[HANDLE_A] - this.mHandles[HANDLE_B]) * 0.5f;

			if (this.Mode == ControlPointMode.ALIGNED)
			{
				var a = this.HandleA.magnitude;
				var b = this.HandleB.magnitude;

				// Each setter reruns OnChangedHandle, so the mode rule and OnTransformChanged run
				// once per assignment.
				this.HandleA = tanNorm.normalized * a;
				this.HandleB = (-tanNorm.normalized) * b;
			}
			else if (this.Mode == ControlPointMode.MIRRORED)
			{
				this.HandleA = tanNorm;
				this.HandleB = -tanNorm;
			}
		}

		public void OnTransformChanged()
		{
			this.UpdateHandleWorldTransforms();
			this.UpdateSegmentSubdivide();

			this.UpdateCustomData();
		}

		public void UpdateCustomData()
		{
			foreach (var seg in this.Segments)
			{
				if (seg != null)
				{
					seg.UpdateCustomData();
				}
			}
		}

		public void UpdateSegmentSubdivide()
		{
			foreach (var seg in this.Segments)
			{
				if (seg == null)
					continue;

				seg.Subdivide();
			}

			// Runs after the segments are subdivided, so the parent's length table and global t
			// values are rebuilt from their current state.
			var parentSpline = this.GetComponentInParent<SplineSetup>();
			if (parentSpline)
			{
				parentSpline.RecalculateLengthInfo();
				parentSpline.UpdateGlobalT();
			}
		}

		public void Update()
		{
			if (this.transform.hasChanged)
			{
				this.OnTransformChanged();
				// Cleared after handling, so only later moves trigger another refresh.
				this.transform.hasChanged = false;
			}
		}
	}
}
