namespace Geometry
{
	/// <summary>
	/// A pose sampled at fixed steps (the previous and the current position and orientation), read
	/// in between by interpolation; a snap sets both samples and raises a flag that the reader
	/// clears.
	/// </summary>
	public class Anchor
	{
		private readonly bool interpolate;
		private Vector3D previousPosition;
		private Vector3D position;
		private Frame3D previousOrientation = Frame3D.Identity;
		private Frame3D orientation = Frame3D.Identity;
		private bool snapped;

		public Anchor(bool interpolate)
		{
			this.interpolate = interpolate;
		}

		/// <summary>
		/// Snaps the position.
		/// </summary>
		public void SnapPosition(Vector3D value)
		{
			previousPosition = position = value;
			snapped = true;
		}

		/// <summary>
		/// Snaps the orientation.
		/// </summary>
		public void SnapOrientation(Frame3D value)
		{
			previousOrientation = orientation = value;
			snapped = true;
		}

		/// <summary>
		/// A new sample; the current one becomes the previous.
		/// </summary>
		public void AddSample(Vector3D newPosition, Frame3D newOrientation)
		{
			previousPosition = position;
			previousOrientation = orientation;
			position = newPosition;
			orientation = newOrientation;
		}

		/// <summary>
		/// Sets both samples to the pose without raising the flag.
		/// </summary>
		public void SetPose(Vector3D newPosition, Frame3D newOrientation)
		{
			previousPosition = position = newPosition;
			previousOrientation = orientation = newOrientation;
		}

		public Vector3D GetInterpolatedPosition(double t)
		{
			return interpolate ? Vector3D.Lerp(previousPosition, position, t) : position;
		}

		public Frame3D GetInterpolatedOrientation(double t)
		{
			return interpolate ? new Frame3D(UnityEngine.Quaternion.Slerp(previousOrientation.ToQuaternion(), orientation.ToQuaternion(), (float)t)) : orientation;
		}

		public Vector3D GetPosition()
		{
			return position;
		}

		public Frame3D GetOrientation()
		{
			return orientation;
		}

		public bool WasSnapped()
		{
			return snapped;
		}

		public void ClearSnapped()
		{
			snapped = false;
		}

		public void CopyFrom(Anchor other)
		{
			previousPosition = other.previousPosition;
			position = other.position;
			previousOrientation = other.previousOrientation;
			orientation = other.orientation;
			snapped = other.snapped;
		}
	}
}
