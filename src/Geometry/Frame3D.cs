using System;

namespace Geometry
{
	/// <summary>
	/// An orientation as a unit quaternion in doubles.
	/// </summary>
	public struct Frame3D
	{
		public double X;
		public double Y;
		public double Z;
		public double W;

		public static readonly Frame3D Identity = new Frame3D(0.0, 0.0, 0.0, 1.0);

		public Frame3D(double x, double y, double z, double w)
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		public Frame3D(UnityEngine.Quaternion q) : this(q.x, q.y, q.z, q.w)
		{
		}

		public UnityEngine.Quaternion ToQuaternion()
		{
			return new UnityEngine.Quaternion((float)X, (float)Y, (float)Z, (float)W);
		}

		public static Frame3D FromAxes(AxisFrame axes)
		{
			Frame3D result;
			FromAxes(ref axes, out result);
			return result;
		}

		/// <summary>
		/// The orientation whose x, y and z axes are the frame's rows.
		/// </summary>
		public static void FromAxes(ref AxisFrame f, out Frame3D result)
		{
			// Rotation matrix with the axes as columns: m[r][c] = axis c, component r.
			double m00 = f.M11, m10 = f.M12, m20 = f.M13;
			double m01 = f.M21, m11 = f.M22, m21 = f.M23;
			double m02 = f.M31, m12 = f.M32, m22 = f.M33;
			double trace = m00 + m11 + m22;
			if (trace > 0.0)
			{
				double s = Math.Sqrt(trace + 1.0) * 2.0;
				result = new Frame3D((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25 * s);
			}
			else if (m00 > m11 && m00 > m22)
			{
				double s = Math.Sqrt(1.0 + m00 - m11 - m22) * 2.0;
				result = new Frame3D(0.25 * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
			}
			else if (m11 > m22)
			{
				double s = Math.Sqrt(1.0 + m11 - m00 - m22) * 2.0;
				result = new Frame3D((m01 + m10) / s, 0.25 * s, (m12 + m21) / s, (m02 - m20) / s);
			}
			else
			{
				double s = Math.Sqrt(1.0 + m22 - m00 - m11) * 2.0;
				result = new Frame3D((m02 + m20) / s, (m12 + m21) / s, 0.25 * s, (m10 - m01) / s);
			}
		}
	}
}
