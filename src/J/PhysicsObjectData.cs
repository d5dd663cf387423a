using System;
using Geometry;

namespace J
{
	/// <summary>
	/// A scene prop's physics setup, set in the scene: the offset of the body's centre from the
	/// prop's pivot (BcR, in the prop's frame) and the body's stored pose (position BcQ,
	/// orientation Bcq) that a resync puts it back to.
	/// </summary>
	[Serializable]
	public class PhysicsObjectData
	{
		public Vector3D BcR;

		public Vector3D BcQ;

		public Frame3D Bcq = Frame3D.Identity;
	}
}
