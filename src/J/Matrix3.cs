using Geometry;

namespace J
{
	/// <summary>
	/// A 3x3 matrix of doubles (row r, column c in m[r*3+c]).
	/// </summary>
	public struct Matrix3
	{
		private double m00, m01, m02, m10, m11, m12, m20, m21, m22;

		/// <summary>
		/// The rotation of a unit quaternion.
		/// </summary>
		public Matrix3(Frame3D q)
		{
			double xx = q.X * q.X, yy = q.Y * q.Y, zz = q.Z * q.Z;
			double xy = q.X * q.Y, xz = q.X * q.Z, yz = q.Y * q.Z;
			double wx = q.W * q.X, wy = q.W * q.Y, wz = q.W * q.Z;
			m00 = 1.0 - 2.0 * (yy + zz); m01 = 2.0 * (xy - wz); m02 = 2.0 * (xz + wy);
			m10 = 2.0 * (xy + wz); m11 = 1.0 - 2.0 * (xx + zz); m12 = 2.0 * (yz - wx);
			m20 = 2.0 * (xz - wy); m21 = 2.0 * (yz + wx); m22 = 1.0 - 2.0 * (xx + yy);
		}

		/// <summary>
		/// From three vectors, as columns or as rows.
		/// </summary>
		public Matrix3(Vector3D a, Vector3D b, Vector3D c, bool columns)
		{
			if (columns)
			{
				m00 = a.X; m01 = b.X; m02 = c.X;
				m10 = a.Y; m11 = b.Y; m12 = c.Y;
				m20 = a.Z; m21 = b.Z; m22 = c.Z;
			}
			else
			{
				m00 = a.X; m01 = a.Y; m02 = a.Z;
				m10 = b.X; m11 = b.Y; m12 = b.Z;
				m20 = c.X; m21 = c.Y; m22 = c.Z;
			}
		}

		/// <summary>
		/// The diagonal matrix.
		/// </summary>
		public static Matrix3 Diagonal(double xx, double yy, double zz)
		{
			Matrix3 result = default(Matrix3);
			result.m00 = xx;
			result.m11 = yy;
			result.m22 = zz;
			return result;
		}

		/// <summary>
		/// The identity.
		/// </summary>
		public static Matrix3 Identity()
		{
			return Diagonal(1.0, 1.0, 1.0);
		}

		/// <summary>
		/// Column i (for a rotation, the body's right, up and forward axes).
		/// </summary>
		public Vector3D Column(int i)
		{
			switch (i)
			{
				case 0:
					return new Vector3D(m00, m10, m20);
				case 1:
					return new Vector3D(m01, m11, m21);
				default:
					return new Vector3D(m02, m12, m22);
			}
		}

		/// <summary>
		/// The transpose.
		/// </summary>
		public Matrix3 Transpose()
		{
			return new Matrix3(Column(0), Column(1), Column(2), false);
		}

		/// <summary>
		/// The inverse (the matrix must not be singular).
		/// </summary>
		public Matrix3 Inverse()
		{
			double c00 = m11 * m22 - m12 * m21, c01 = m12 * m20 - m10 * m22, c02 = m10 * m21 - m11 * m20;
			double inv = 1.0 / (m00 * c00 + m01 * c01 + m02 * c02);
			Matrix3 r = default(Matrix3);
			r.m00 = c00 * inv; r.m01 = (m02 * m21 - m01 * m22) * inv; r.m02 = (m01 * m12 - m02 * m11) * inv;
			r.m10 = c01 * inv; r.m11 = (m00 * m22 - m02 * m20) * inv; r.m12 = (m02 * m10 - m00 * m12) * inv;
			r.m20 = c02 * inv; r.m21 = (m01 * m20 - m00 * m21) * inv; r.m22 = (m00 * m11 - m01 * m10) * inv;
			return r;
		}

		public static Vector3D operator *(Matrix3 a, Vector3D v)
		{
			return new Vector3D(a.m00 * v.X + a.m01 * v.Y + a.m02 * v.Z, a.m10 * v.X + a.m11 * v.Y + a.m12 * v.Z, a.m20 * v.X + a.m21 * v.Y + a.m22 * v.Z);
		}

		public static Matrix3 operator *(Matrix3 a, Matrix3 b)
		{
			return new Matrix3(a * b.Column(0), a * b.Column(1), a * b.Column(2), true);
		}
	}
}
