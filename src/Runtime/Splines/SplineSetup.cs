/*
 * Chains spline segments into one curve and maps a single parameter t in [0,1], proportional to
 * arc length, onto a segment and its local t. A length table parallel to Segments holds each
 * segment's length and the running total through it. RecalculateLengthInfo rebuilds that table and
 * AddSegment extends it; it is also rebuilt on demand when its count no longer matches Segments.
 * Position, velocity and custom data lookups go through MapConstantSpeedToSegmentT, and
 * FindClosestPointOnSpline maps a segment-local hit back to spline t.
 */
namespace Runtime.Splines
{
	using System.Collections.Generic;
	using System.Linq;
	using Runtime.Splines.CustomData;
	using UnityEngine;

	[AddComponentMenu("Bratenor/Splines/SplineSetup")]
	public class SplineSetup : MonoBehaviour
	{
		/// <summary>
		/// One entry per segment: its own length and the total length of all segments up to and
		/// including it.
		/// </summary>
		public struct LengthInfo
		{
			public float AccumulatedLength;
			public float SegmentLength;

			public LengthInfo(float accumulatedLength, float segmentLength)
			{
				this.AccumulatedLength = accumulatedLength;
				this.SegmentLength = segmentLength;
			}
		}
		public GameObject ControlPointsGroup;
		public Material SubDivPreviewMaterial;

		[Range(0.0001f, 0.5f)]
		public float SubdivisionError = 0.002f;
		public List<SegmentSetup> Segments = new List<SegmentSetup>();
		/// <summary>
		/// Private and not marked SerializeField, so Unity does not keep it; it stays empty until
		/// AddSegment or RecalculateLengthInfo fills it.
		/// </summary>
		private List<LengthInfo> mSegmentAccumLength = new List<LengthInfo>();

		public float ArcLength
		{
			get
			{
				// An empty length table reports 0 even when Segments has entries; otherwise the
				// length is summed from the segments on each call.
				if (this.mSegmentAccumLength.Count == 0)
					return 0;

				return this.CalculateTotalArcLength();
			}
		}

		public void ClearSegments()
		{
			this.Segments.Clear();
			this.mSegmentAccumLength.Clear();
		}

		public void AddSegment(SegmentSetup segment)
		{
			float accumLength = 0;

			if (this.mSegmentAccumLength.Count > 0)
			{
				// Reads the running total of the current last segment before the new one is
				// appended.
				accumLength = this.mSegmentAccumLength[this.Segments.Count - 1].AccumulatedLength;
			}

			this.Segments.Add(segment);
			accumLength += segment.ArcLength;
			this.mSegmentAccumLength.Add(new LengthInfo(accumLength, segment.ArcLength));
		}

		public float CalculateTotalArcLength()
		{
			return this.Segments.Sum(x => x.ArcLength);
		}

		public void RecalculateLengthInfo()
		{
			this.mSegmentAccumLength.Clear();

			float accumLength = 0;
			foreach (var segment in this.Segments)
			{
				accumLength += segment.ArcLength;
				this.mSegmentAccumLength.Add(new LengthInfo(accumLength, segment.ArcLength));
			}
		}

		public Vector3 GetPositionConstantSpeed(float t)
		{
			int segIndex;
			float newT = this.MapConstantSpeedToSegmentT(out segIndex, t);

			if (segIndex != -1)
			{
				return this.Segments[segIndex].GetPositionConstantSpeed(newT);
			}

			// A t beyond the spline maps to no segment, and zero is returned.
			return Vector3.zero;
		}

		public Vector3 GetVelocityConstantSpeed(float t)
		{
			int segIndex;
			float newT = this.MapConstantSpeedToSegmentT(out segIndex, t);

			if (segIndex != -1)
			{
				return this.Segments[segIndex].GetVelocityConstantSpeed(newT);
			}

			return Vector3.zero;
		}

		public BaseCustomData.InterpolatedData GetInterpolatedCustomDataConstantSpeed<T>(float t) where T : BaseCustomData
		{
			int segIndex;
			float newT = this.MapConstantSpeedToSegmentT(out segIndex, t);

			if (segIndex != -1)
			{
				return this.Segments[segIndex].GetInterpolatedCustomDataConstantSpeed(typeof(T), newT, this);
			}

			return null;
		}

		public float MapConstantSpeedToSegmentT(out int segmentIndex, float t)
		{
			if (this.Segments.Count != this.mSegmentAccumLength.Count)
			{
				Debug.LogWarning("Segments list and segment length info list are not same size, recalculating!");
				this.RecalculateLengthInfo();
			}

			// Finds the first segment whose running total reaches the target length and measures
			// back from its end. Example: lengths 10 and 30 give totals 10 and 40; t 0.5 targets
			// 20, which falls in segment 1, 20 short of its end, so local t is 1 - 20/30, about
			// 0.333.
			var globalLength = t * this.ArcLength;
			for (int i = 0; i < this.mSegmentAccumLength.Count; ++i)
			{
				LengthInfo currLengthInfo;
				float subLength;
				float newT;

				if (globalLength <= this.mSegmentAccumLength[i].AccumulatedLength)
				{
					currLengthInfo = this.mSegmentAccumLength[i];
					subLength = currLengthInfo.AccumulatedLength - globalLength;
					newT = 1 - (subLength / this.mSegmentAccumLength[i].SegmentLength);

					segmentIndex = i;
					return newT;
				}
			}

			// Reached when t is above 1 or the table is empty; callers treat -1 as no segment.
			segmentIndex = -1;
			return 0;
		}

		public Vector3 FindClosestPointOnSpline(Vector3 p)
		{
			float t;
			return this.FindClosestPointOnSpline(out t, p);
		}

		public Vector3 FindClosestPointOnSpline(out float t, Vector3 p)
		{
			int whichSeg;
			return this.FindClosestPointOnSpline(out t, out whichSeg, p, 0, this.Segments.Count - 1);
		}

		public Vector3 FindClosestPointOnSpline(out float t, out int whichSeg, Vector3 p)
		{
			return this.FindClosestPointOnSpline(out t, out whichSeg, p, 0, this.Segments.Count - 1);
		}

		public Vector3 FindClosestPointOnSpline(out float t, out int whichSeg, Vector3 p, int searchStart)
		{
			return this.FindClosestPointOnSpline(out t, out whichSeg, p, searchStart, this.Segments.Count - 1);
		}


		public Vector3 FindClosestPointOnSpline(out float t, out int whichSeg, Vector3 p, int searchStart, int searchEnd)
		{
			if (this.Segments.Count != this.mSegmentAccumLength.Count)
			{
				Debug.LogWarning("Segments list and segment length info list are not same size, recalculating!");
				this.RecalculateLengthInfo();
			}

			// Out-of-range bounds are clamped to the segment list; with an empty list searchEnd is
			// -1, nothing is searched, t is 0 and whichSeg is -1.
			searchStart = searchStart >= 0 ? searchStart : 0;
			searchEnd = searchEnd <= this.Segments.Count - 1 ? searchEnd : this.Segments.Count - 1;

			//Method calculates the closest point on the spline to the transform position by comparing the closest
			//point within each segment. This simple approach can be predicted to fail when the curve in fact folds
			//back on itself - for instance for an 's' shaped curve where the midpoints of the vertical halves are
			//closest to the transform position, however it's worked successfully in practice so far.
			float minDist = float.MaxValue;
			Vector3 minDistPoint = Vector3.zero;
			float minDistT = 0;
			int minDistSegIndex = -1;
			for (int i = searchStart; i <= searchEnd; ++i)
			{
				float localT;
				Vector3 localMin = this.Segments[i].FindClosestPoint(out localT, p);

				float dist = (p - localMin).sqrMagnitude;

				if (dist < minDist)
				{
					minDist = dist;
					minDistPoint = localMin;

					float fromPrevSegAccumLength = 0;

					if (i > 0)
					{
						var lengthInfo = this.mSegmentAccumLength[i - 1];
						fromPrevSegAccumLength = lengthInfo.AccumulatedLength;
					}

					// Converts segment-local t to spline t through the segment's share of the
					// length. Example: with totals 10 and 40, a hit at local t 0.5 in segment 1
					// spans 0.25 to 1 and gives t 0.625.
					var from = fromPrevSegAccumLength / this.ArcLength;
					var to = this.mSegmentAccumLength[i].AccumulatedLength / this.ArcLength;

					minDistSegIndex = i;
					minDistT = from + (to - from) * localT;
				}
			}

			t = minDistT;
			whichSeg = minDistSegIndex;
			return minDistPoint;
		}

		public void UpdateCustomData()
		{
			foreach (var segment in this.Segments)
			{
				segment.UpdateCustomData();
			}
		}

		public void UpdateGlobalT()
		{
			float segGlobalTBegin = 0;
			foreach (var segment in this.Segments)
			{
				// Each segment gets the t range matching its share of ArcLength. Example: lengths
				// 10 and 30 give ranges 0 to 0.25 and 0.25 to 1, so a point at local T 0.5 in
				// segment 0 gets GlobalT 0.125.
				float segWeight = segment.ArcLength / this.ArcLength;
				float t0 = segGlobalTBegin;
				float tN = segGlobalTBegin + segWeight;
				for (int i = 0; i < segment.SubdivPositions.Count; ++i)
				{
					SegmentSetup.SubdivPosition subdivPoint = segment.SubdivPositions[i];
					subdivPoint.GlobalT = t0 + (tN - t0) * subdivPoint.T;
					segment.SubdivPositions[i] = subdivPoint;
				}
				segGlobalTBegin = tN;
			}
		}

		public void SetAllControlPointModes(ControlPointSetup.ControlPointMode mode)
		{
			// Each point's OnChangedMode reshapes its handles for the new mode and triggers its
			// refresh chain.
			foreach (var cp in this.ControlPointsGroup.GetComponentsInChildren<ControlPointSetup>())
			{
				cp.Mode = mode;
				cp.OnChangedMode();
			}
		}
	}
}
