namespace Runtime.Splines
{
	using System;
	using System.Collections.Generic;
	using Runtime.Splines.CustomData;
	using UnityEngine;

	/// <summary>
	/// One cubic Bezier piece of a SplineSetup: from StartPoint, leaving along its post handle (B),
	/// to EndPoint, arriving along its pre handle (A). Subdivide samples it into SubdivPositions
	/// (chords within the spline's SubdivisionError of the curve), which give its arc length and
	/// the constant-speed and closest-point queries; t of those queries is the share of the arc
	/// length.
	/// </summary>
	public class SegmentSetup : MonoBehaviour
	{
		public struct SubdivPosition
		{
			/// <summary>Bezier parameter of the point.</summary>
			public float T;
			/// <summary>Share of the whole spline's arc length (SplineSetup.UpdateGlobalT).</summary>
			public float GlobalT;
			public Vector3 Position;
			/// <summary>Arc length from the segment's start.</summary>
			public float Length;
		}

		public ControlPointSetup StartPoint;
		public ControlPointSetup EndPoint;

		public List<SubdivPosition> SubdivPositions = new List<SubdivPosition>();

		private readonly List<BaseCustomData> mCustomData = new List<BaseCustomData>();

		public float ArcLength
		{
			get { return this.SubdivPositions.Count > 0 ? this.SubdivPositions[this.SubdivPositions.Count - 1].Length : 0f; }
		}

		public bool IsDefined()
		{
			return this.StartPoint != null && this.EndPoint != null;
		}

		public Vector3 GetPosition(float bezierT)
		{
			return Bezier.CubicInterpolation(this.StartPoint.transform.position, this.Handle(this.StartPoint, ControlPointSetup.HANDLE_B),
				this.Handle(this.EndPoint, ControlPointSetup.HANDLE_A), this.EndPoint.transform.position, bezierT);
		}

		/// <summary>
		/// Samples the curve: 16 intervals at least, each halved further while its middle lies
		/// farther than the spline's SubdivisionError from its chord (at most 10 times in all).
		/// </summary>
		public void Subdivide()
		{
			this.SubdivPositions.Clear();
			if (!this.IsDefined())
			{
				return;
			}
			SplineSetup spline = this.GetComponentInParent<SplineSetup>();
			float error = spline != null ? spline.SubdivisionError : 0.002f;
			this.Add(0f);
			this.Subdivide(0f, 1f, error, 10);
		}

		private void Subdivide(float t0, float t1, float error, int depth)
		{
			float tm = (t0 + t1) * 0.5f;
			Vector3 chordMiddle = (this.GetPosition(t0) + this.GetPosition(t1)) * 0.5f;
			if (depth > 6 || (depth > 0 && (this.GetPosition(tm) - chordMiddle).magnitude > error))
			{
				this.Subdivide(t0, tm, error, depth - 1);
				this.Subdivide(tm, t1, error, depth - 1);
			}
			else
			{
				this.Add(t1);
			}
		}

		private void Add(float t)
		{
			SubdivPosition p = new SubdivPosition { T = t, Position = this.GetPosition(t) };
			if (this.SubdivPositions.Count > 0)
			{
				SubdivPosition last = this.SubdivPositions[this.SubdivPositions.Count - 1];
				p.Length = last.Length + (p.Position - last.Position).magnitude;
			}
			this.SubdivPositions.Add(p);
		}

		/// <summary>
		/// The Bezier parameter at share t of the arc length (between samples, linear).
		/// </summary>
		public float MapConstantSpeedToT(float t)
		{
			float length = Mathf.Clamp01(t) * this.ArcLength;
			for (int i = 1; i < this.SubdivPositions.Count; i++)
			{
				SubdivPosition a = this.SubdivPositions[i - 1], b = this.SubdivPositions[i];
				if (length <= b.Length)
				{
					float span = b.Length - a.Length;
					return span > 0f ? a.T + (b.T - a.T) * (length - a.Length) / span : a.T;
				}
			}
			return 1f;
		}

		public Vector3 GetPositionConstantSpeed(float t)
		{
			return this.GetPosition(this.MapConstantSpeedToT(t));
		}

		public Vector3 GetVelocityConstantSpeed(float t)
		{
			return Bezier.CubicFirstDerivative(this.StartPoint.transform.position, this.Handle(this.StartPoint, ControlPointSetup.HANDLE_B),
				this.Handle(this.EndPoint, ControlPointSetup.HANDLE_A), this.EndPoint.transform.position, this.MapConstantSpeedToT(t));
		}

		/// <summary>
		/// The point of the sampled curve closest to p; localT is its share of the arc length.
		/// </summary>
		public Vector3 FindClosestPoint(out float localT, Vector3 p)
		{
			localT = 0f;
			Vector3 best = this.SubdivPositions.Count > 0 ? this.SubdivPositions[0].Position : Vector3.zero;
			float bestDistance = float.MaxValue;
			for (int i = 1; i < this.SubdivPositions.Count; i++)
			{
				SubdivPosition a = this.SubdivPositions[i - 1], b = this.SubdivPositions[i];
				Vector3 chord = b.Position - a.Position;
				float f = chord.sqrMagnitude > 0f ? Mathf.Clamp01(Vector3.Dot(p - a.Position, chord) / chord.sqrMagnitude) : 0f;
				Vector3 q = a.Position + chord * f;
				float distance = (p - q).sqrMagnitude;
				if (distance < bestDistance)
				{
					bestDistance = distance;
					best = q;
					localT = (a.Length + (b.Length - a.Length) * f) / this.ArcLength;
				}
			}
			return best;
		}

		/// <summary>
		/// Collects the custom data components of the two control points.
		/// </summary>
		public void UpdateCustomData()
		{
			this.mCustomData.Clear();
			if (this.IsDefined())
			{
				this.mCustomData.AddRange(this.StartPoint.GetComponents<BaseCustomData>());
				this.mCustomData.AddRange(this.EndPoint.GetComponents<BaseCustomData>());
			}
		}

		/// <summary>
		/// The start and end points' data of that type and where t lies between them; null when
		/// either point lacks it.
		/// </summary>
		public BaseCustomData.InterpolatedData GetInterpolatedCustomDataConstantSpeed(Type type, float t, SplineSetup spline)
		{
			BaseCustomData from = this.mCustomData.Find(d => type.IsInstanceOfType(d) && d.gameObject == this.StartPoint.gameObject);
			BaseCustomData to = this.mCustomData.Find(d => type.IsInstanceOfType(d) && d.gameObject == this.EndPoint.gameObject);
			if (from == null || to == null)
			{
				return null;
			}
			return new BaseCustomData.InterpolatedData { From = from, To = to, T = t };
		}

		private Vector3 Handle(ControlPointSetup point, int handleIndex)
		{
			return point.transform.TransformPoint(point.GetHandle(handleIndex));
		}
	}
}
