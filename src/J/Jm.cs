using Geometry;

namespace J
{
	/// <summary>
	/// A simulated body: its pose (BcM, read interpolated at the render blend), linear and angular
	/// velocity and the force and torque gathered for the next step; BcN tells that it touched an
	/// obstacle. A skier's collision proxy moves with the skier; a scene prop (PhysicsSceneObject)
	/// shows the body that it is handed.
	/// </summary>
	public class Jm
	{
		public Anchor BcM = new Anchor(true);

		public bool BcN;

		private Vector3D velocity;
		private Vector3D angularVelocity;
		private Vector3D force;
		private Vector3D torque;

		/// <summary>
		/// Clears the contact before the next collision test.
		/// </summary>
		public void g()
		{
			BcN = false;
		}

		/// <summary>
		/// Sets the linear velocity.
		/// </summary>
		public void c(Vector3D value)
		{
			velocity = value;
		}

		/// <summary>
		/// Sets the angular velocity.
		/// </summary>
		public void B(Vector3D value)
		{
			angularVelocity = value;
		}

		/// <summary>
		/// Drops the gathered force.
		/// </summary>
		public void a()
		{
			force = Vector3D.Zero;
		}

		/// <summary>
		/// Drops the gathered torque.
		/// </summary>
		public void A()
		{
			torque = Vector3D.Zero;
		}
	}
}
