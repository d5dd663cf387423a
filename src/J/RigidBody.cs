using Geometry;

namespace J
{
	/// <summary>
	/// A rigid body in double precision: position Qy, orientation Qz (columns are the body axes)
	/// and its transpose Qx, linear momentum Qv, angular momentum QZ, mass QY (inverse QX), body
	/// inertia QW (inverse Qw), world inverse inertia qa; forces and torques (qA) accumulate until
	/// A(dt) turns them into momentum.
	/// </summary>
	public class RigidBody
	{
		public Vector3D Qy;
		public Matrix3 Qz;
		public Matrix3 Qx;
		public Matrix3 qa;
		public Vector3D QZ;
		public Vector3D Qv;
		public double QY;
		public double QX;
		public Matrix3 QW;
		public Matrix3 Qw;
		public Vector3D qA;
		private Vector3D force;

		public RigidBody(Matrix3 inertia, double mass, Vector3D position, Matrix3 orientation)
		{
			QW = inertia;
			Qw = inertia.Inverse();
			QY = mass;
			QX = 1.0 / mass;
			Qy = position;
			Qz = orientation;
			UpdateDerived();
		}

		public RigidBody(RigidBody other)
		{
			A(other);
		}

		/// <summary>
		/// Copies the whole state of other.
		/// </summary>
		public void A(RigidBody other)
		{
			Qy = other.Qy;
			Qz = other.Qz;
			Qx = other.Qx;
			qa = other.qa;
			QZ = other.QZ;
			Qv = other.Qv;
			QY = other.QY;
			QX = other.QX;
			QW = other.QW;
			Qw = other.Qw;
			qA = other.qA;
			force = other.force;
		}

		/// <summary>
		/// The linear velocity.
		/// </summary>
		public Vector3D A()
		{
			return Qv * QX;
		}

		/// <summary>
		/// Sets the linear velocity.
		/// </summary>
		public void c(Vector3D velocity)
		{
			Qv = velocity * QY;
		}

		/// <summary>
		/// Sets the force accumulator.
		/// </summary>
		public void b(Vector3D value)
		{
			force = value;
		}

		/// <summary>
		/// Adds a force.
		/// </summary>
		public void A(Vector3D value)
		{
			force += value;
		}

		/// <summary>
		/// An impulse at offset r from the centre: changes both momenta at once.
		/// </summary>
		public void a(Vector3D r, Vector3D impulse)
		{
			Qv += impulse;
			QZ += Vector3D.Cross(r, impulse);
		}

		/// <summary>
		/// The velocity of the point at offset r.
		/// </summary>
		public Vector3D B(Vector3D r)
		{
			return A() + Vector3D.Cross(qa * QZ, r);
		}

		/// <summary>
		/// The inverse mass that an impulse along n at offset r meets.
		/// </summary>
		public double B(Vector3D r, Vector3D n)
		{
			Vector3D rn = Vector3D.Cross(r, n);
			return QX + Vector3D.Dot(rn, qa * rn);
		}

		/// <summary>
		/// Momenta from the accumulated force and torque over dt; the accumulators are used up.
		/// </summary>
		public void A(double dt)
		{
			Qv += force * dt;
			QZ += qA * dt;
			force = Vector3D.Zero;
			qA = Vector3D.Zero;
		}

		/// <summary>
		/// Position and orientation over dt (the orientation re-orthonormalised).
		/// </summary>
		public void a(double dt)
		{
			Qy += A() * dt;
			Vector3D w = qa * QZ;
			Vector3D x = Qz.A(0), y = Qz.A(1), z = Qz.A(2);
			x += Vector3D.Cross(w, x) * dt;
			y += Vector3D.Cross(w, y) * dt;
			z += Vector3D.Cross(w, z) * dt;
			z.Normalize();
			x = Vector3D.Cross(y, z);
			x.Normalize();
			y = Vector3D.Cross(z, x);
			Qz = new Matrix3(x, y, z, true);
			UpdateDerived();
		}

		private void UpdateDerived()
		{
			Qx = Qz.d();
			qa = Qz * Qw * Qx;
		}
	}
}
