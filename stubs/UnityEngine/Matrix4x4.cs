// The engine stand-in (UnityEngine): not the engine; only what src calls.

namespace UnityEngine
{
	/// <summary>Column-vector 4x4 matrix (mRowColumn), as Unity's.</summary>
	public struct Matrix4x4
	{
		/// <summary>
		/// Only these members exist, whereas Unity's Matrix4x4 also has inverse, transpose,
		/// MultiplyPoint and others.
		/// </summary>
		public float m00, m01, m02, m03;
		public float m10, m11, m12, m13;
		public float m20, m21, m22, m23;
		public float m30, m31, m32, m33;

		public Vector4 GetColumn(int index)
		{
			switch (index)
			{
				case 0: return new Vector4(m00, m10, m20, m30);
				case 1: return new Vector4(m01, m11, m21, m31);
				case 2: return new Vector4(m02, m12, m22, m32);
				case 3: return new Vector4(m03, m13, m23, m33);
				default: throw new System.IndexOutOfRangeException("Invalid column index!");
			}
		}

		public static Matrix4x4 identity
		{
			get { return TRS(Vector3.zero, Quaternion.identity, Vector3.one); }
		}

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
		{
			float[] x = a.Values(), y = b.Values(), r = new float[16];
			for (int row = 0; row < 4; row++)
				for (int column = 0; column < 4; column++)
					for (int k = 0; k < 4; k++)
						r[(row * 4) + column] += x[(row * 4) + k] * y[(k * 4) + column];
			Matrix4x4 m;
			m.m00 = r[0]; m.m01 = r[1]; m.m02 = r[2]; m.m03 = r[3];
			m.m10 = r[4]; m.m11 = r[5]; m.m12 = r[6]; m.m13 = r[7];
			m.m20 = r[8]; m.m21 = r[9]; m.m22 = r[10]; m.m23 = r[11];
			m.m30 = r[12]; m.m31 = r[13]; m.m32 = r[14]; m.m33 = r[15];
			return m;
		}

		private float[] Values()
		{
			return new[] { m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33 };
		}

		/// <summary>Translation * rotation * scale.</summary>
		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			Vector3 xAxis = q * new Vector3(s.x, 0f, 0f);
			Vector3 yAxis = q * new Vector3(0f, s.y, 0f);
			Vector3 zAxis = q * new Vector3(0f, 0f, s.z);
			Matrix4x4 m;
			m.m00 = xAxis.x; m.m01 = yAxis.x; m.m02 = zAxis.x; m.m03 = pos.x;
			m.m10 = xAxis.y; m.m11 = yAxis.y; m.m12 = zAxis.y; m.m13 = pos.y;
			m.m20 = xAxis.z; m.m21 = yAxis.z; m.m22 = zAxis.z; m.m23 = pos.z;
			m.m30 = 0f; m.m31 = 0f; m.m32 = 0f; m.m33 = 1f;
			return m;
		}

		public static Vector4 operator *(Matrix4x4 m, Vector4 v)
		{
			return new Vector4(m.m00 * v.x + m.m01 * v.y + m.m02 * v.z + m.m03 * v.w, m.m10 * v.x + m.m11 * v.y + m.m12 * v.z + m.m13 * v.w,
				m.m20 * v.x + m.m21 * v.y + m.m22 * v.z + m.m23 * v.w, m.m30 * v.x + m.m31 * v.y + m.m32 * v.z + m.m33 * v.w);
		}
	}
}
