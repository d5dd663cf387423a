namespace Runtime.Splines.CustomData
{
	using UnityEngine;

	/// <summary>
	/// Data that a control point carries (a component beside its ControlPointSetup) and that the
	/// segments meeting there blend along their length.
	/// </summary>
	public class BaseCustomData : MonoBehaviour
	{
		/// <summary>
		/// The data at both ends of a segment and where, as a share of its arc length, the point
		/// lies between them.
		/// </summary>
		public class InterpolatedData
		{
			public BaseCustomData From;
			public BaseCustomData To;
			public float T;
		}
	}
}
