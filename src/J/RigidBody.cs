using Geometry;

namespace J
{
	/// <summary>
	/// A rigid body in double precision: Position, Orientation (columns are the body axes)
	/// and its transpose InverseOrientation, LinearMomentum, AngularMomentum, Mass (and InverseMass), body
	/// Inertia (and InverseInertia), InverseInertiaWorld; forces and torques (Torque) accumulate until
	/// IntegrateMomentum(dt) turns them into momentum.
	/// </summary>
	public class RigidBody
	{
		public Vector3D Position;
		public Matrix3 Orientation;
		public Matrix3 InverseOrientation;
		public Matrix3 InverseInertiaWorld;
		public Vector3D AngularMomentum;
		public Vector3D LinearMomentum;
		public double Mass;
		public double InverseMass;
		public Matrix3 Inertia;
		public Matrix3 InverseInertia;
		public Vector3D Torque;
		private Vector3D force;

		public RigidBody(Matrix3 inertia, double mass, Vector3D position, Matrix3 orientation)
		{
			Inertia = inertia;
			InverseInertia = inertia.Inverse();
			Mass = mass;
			InverseMass = 1.0 / mass;
			Position = position;
			Orientation = orientation;
			UpdateDerived();
		}

		public RigidBody(RigidBody other)
		{
			CopyFrom(other);
		}

		/// <summary>
		/// Copies the whole state of other.
		/// </summary>
		public void CopyFrom(RigidBody other)
		{
			Position = other.Position;
			Orientation = other.Orientation;
			InverseOrientation = other.InverseOrientation;
			InverseInertiaWorld = other.InverseInertiaWorld;
			AngularMomentum = other.AngularMomentum;
			LinearMomentum = other.LinearMomentum;
			Mass = other.Mass;
			InverseMass = other.InverseMass;
			Inertia = other.Inertia;
			InverseInertia = other.InverseInertia;
			Torque = other.Torque;
			force = other.force;
		}

		/// <summary>
		/// The linear velocity.
		/// </summary>
		public Vector3D GetVelocity()
		{
			return LinearMomentum * InverseMass;
		}

		/// <summary>
		/// Sets the linear velocity.
		/// </summary>
		public void SetVelocity(Vector3D velocity)
		{
			LinearMomentum = velocity * Mass;
		}

		/// <summary>
		/// Sets the force accumulator.
		/// </summary>
		public void SetForce(Vector3D value)
		{
			force = value;
		}

		/// <summary>
		/// Adds a force.
		/// </summary>
		public void AddForce(Vector3D value)
		{
			force += value;
		}

		/// <summary>
		/// An impulse at offset r from the centre: changes both momenta at once.
		/// </summary>
		public void ApplyImpulse(Vector3D r, Vector3D impulse)
		{
			LinearMomentum += impulse;
			AngularMomentum += Vector3D.Cross(r, impulse);
		}

		/// <summary>
		/// The velocity of the point at offset r.
		/// </summary>
		public Vector3D GetPointVelocity(Vector3D r)
		{
			return GetVelocity() + Vector3D.Cross(InverseInertiaWorld * AngularMomentum, r);
		}

		/// <summary>
		/// The inverse mass that an impulse along n at offset r meets.
		/// </summary>
		public double GetInverseMassAlong(Vector3D r, Vector3D n)
		{
			Vector3D rn = Vector3D.Cross(r, n);
			return InverseMass + Vector3D.Dot(rn, InverseInertiaWorld * rn);
		}

		/// <summary>
		/// Momenta from the accumulated force and torque over dt; the accumulators are used up.
		/// </summary>
		public void IntegrateMomentum(double dt)
		{
			LinearMomentum += force * dt;
			AngularMomentum += Torque * dt;
			force = Vector3D.Zero;
			Torque = Vector3D.Zero;
		}

		/// <summary>
		/// Position and orientation over dt (the orientation re-orthonormalised).
		/// </summary>
		public void IntegratePose(double dt)
		{
			Position += GetVelocity() * dt;
			Vector3D w = InverseInertiaWorld * AngularMomentum;
			Vector3D x = Orientation.Column(0), y = Orientation.Column(1), z = Orientation.Column(2);
			x += Vector3D.Cross(w, x) * dt;
			y += Vector3D.Cross(w, y) * dt;
			z += Vector3D.Cross(w, z) * dt;
			z.Normalize();
			x = Vector3D.Cross(y, z);
			x.Normalize();
			y = Vector3D.Cross(z, x);
			Orientation = new Matrix3(x, y, z, true);
			UpdateDerived();
		}

		private void UpdateDerived()
		{
			InverseOrientation = Orientation.Transpose();
			InverseInertiaWorld = Orientation * InverseInertia * InverseOrientation;
		}
	}
}
