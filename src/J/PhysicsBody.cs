using Geometry;

namespace J
{
	/// <summary>
	/// A simulated body: its pose (Pose, read interpolated at the render blend), linear and angular
	/// velocity and the force and torque gathered for the next step; HitObstacle tells that it touched an
	/// obstacle. A skier's collision proxy moves with the skier; a scene prop (PhysicsSceneObject)
	/// shows the body that it is handed.
	/// </summary>
	public class PhysicsBody
	{
		public Anchor Pose = new Anchor(true);

		public bool HitObstacle;

		private Vector3D velocity;
		private Vector3D angularVelocity;
		private Vector3D force;
		private Vector3D torque;

		/// <summary>
		/// Clears the contact before the next collision test.
		/// </summary>
		public void ClearContact()
		{
			HitObstacle = false;
		}

		/// <summary>
		/// Sets the linear velocity.
		/// </summary>
		public void SetVelocity(Vector3D value)
		{
			velocity = value;
		}

		/// <summary>
		/// Sets the angular velocity.
		/// </summary>
		public void SetAngularVelocity(Vector3D value)
		{
			angularVelocity = value;
		}

		/// <summary>
		/// Drops the gathered force.
		/// </summary>
		public void ClearForce()
		{
			force = Vector3D.Zero;
		}

		/// <summary>
		/// Drops the gathered torque.
		/// </summary>
		public void ClearTorque()
		{
			torque = Vector3D.Zero;
		}
	}
}
