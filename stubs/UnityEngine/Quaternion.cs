// The engine stand-in (UnityEngine): not the engine; only what src calls.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Only part of Unity's Quaternion: there is no Inverse, Dot, Angle, Lerp, == operator or Euler
	/// overload taking three floats.
	/// </summary>
	public struct Quaternion
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

		/// <summary>
		/// Degrees, each in 0..360; Unity's order: z first, then x, then y (q = y * x * z).
		/// </summary>
		public Vector3 eulerAngles
		{
			get
			{
				float sinX = 2f * (w * x - y * z);
				float angleX;
				float angleY;
				float angleZ;
				if (Math.Abs(sinX) >= 0.99999f)
				{
					// Gimbal lock: the z angle is folded into y.
					angleX = (float)(Math.Sign(sinX) * Math.PI / 2.0);
					angleY = (float)Math.Atan2(2f * (w * y - x * z), 1f - 2f * (y * y + z * z));
					angleZ = 0f;
				}
				else
				{
					angleX = (float)Math.Asin(sinX);
					angleY = (float)Math.Atan2(2f * (w * y + x * z), 1f - 2f * (x * x + y * y));
					angleZ = (float)Math.Atan2(2f * (w * z + x * y), 1f - 2f * (x * x + z * z));
				}
				return new Vector3(Mathf.Repeat(angleX * Mathf.Rad2Deg, 360f), Mathf.Repeat(angleY * Mathf.Rad2Deg, 360f), Mathf.Repeat(angleZ * Mathf.Rad2Deg, 360f));
			}
			set
			{
				this = Euler(value);
			}
		}

		public static Quaternion Euler(Vector3 euler)
		{
			return AngleAxis(euler.y, Vector3.up) * AngleAxis(euler.x, Vector3.right) * AngleAxis(euler.z, Vector3.forward);
		}

		/// <summary>Rotation by angle degrees around axis (normalised first).</summary>
		public static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			Vector3 unit = axis.normalized;
			double half = angle * Mathf.Deg2Rad * 0.5;
			float s = (float)Math.Sin(half);
			return new Quaternion(unit.x * s, unit.y * s, unit.z * s, (float)Math.Cos(half));
		}

		/// <summary>Rotation taking +z to forward with +y as near upwards as possible; zero forward gives identity.</summary>
		public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
		{
			Vector3 zAxis = forward.normalized;
			if (zAxis.sqrMagnitude == 0f)
			{
				// Unity also returns identity for a zero forward but logs a message about it; this
				// stub returns silently.
				return identity;
			}
			Vector3 xAxis = Vector3.Cross(upwards, zAxis).normalized;
			if (xAxis.sqrMagnitude == 0f)
			{
				// upwards parallel to forward: take any perpendicular axis.
				xAxis = Vector3.Cross(Math.Abs(zAxis.y) < 0.9f ? Vector3.up : Vector3.right, zAxis).normalized;
			}
			Vector3 yAxis = Vector3.Cross(zAxis, xAxis);
			return FromAxes(xAxis, yAxis, zAxis);
		}

		public static Quaternion LookRotation(Vector3 forward)
		{
			return LookRotation(forward, Vector3.up);
		}

		/// <summary>Shortest rotation turning fromDirection onto toDirection.</summary>
		public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
		{
			Vector3 from = fromDirection.normalized;
			Vector3 to = toDirection.normalized;
			float dot = Vector3.Dot(from, to);
			if (dot < -0.999999f)
			{
				Vector3 axis = Vector3.Cross(Vector3.right, from);
				if (axis.sqrMagnitude < 1E-06f)
				{
					axis = Vector3.Cross(Vector3.up, from);
				}
				return AngleAxis(180f, axis);
			}
			Vector3 cross = Vector3.Cross(from, to);
			Quaternion q = new Quaternion(cross.x, cross.y, cross.z, 1f + dot);
			float length = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
			return new Quaternion(q.x / length, q.y / length, q.z / length, q.w / length);
		}

		/// <summary>Quaternion of the rotation matrix whose columns are the three axes.</summary>
		private static Quaternion FromAxes(Vector3 xAxis, Vector3 yAxis, Vector3 zAxis)
		{
			float m00 = xAxis.x, m01 = yAxis.x, m02 = zAxis.x;
			float m10 = xAxis.y, m11 = yAxis.y, m12 = zAxis.y;
			float m20 = xAxis.z, m21 = yAxis.z, m22 = zAxis.z;
			float trace = m00 + m11 + m22;
			if (trace > 0f)
			{
				float s = (float)Math.Sqrt(trace + 1f) * 2f;
				return new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
			}
			if (m00 > m11 && m00 > m22)
			{
				float s = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f;
				return new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
			}
			if (m11 > m22)
			{
				float s = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f;
				return new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
			}
			float t = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f;
			return new Quaternion((m02 + m20) / t, (m12 + m21) / t, 0.25f * t, (m10 - m01) / t);
		}

		public static Quaternion operator *(Quaternion a, Quaternion b)
		{
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		/// <summary>Rotates the point.</summary>
		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			float x2 = q.x * 2f, y2 = q.y * 2f, z2 = q.z * 2f;
			float xx = q.x * x2, yy = q.y * y2, zz = q.z * z2;
			float xy = q.x * y2, xz = q.x * z2, yz = q.y * z2;
			float wx = q.w * x2, wy = q.w * y2, wz = q.w * z2;
			return new Vector3(
				(1f - (yy + zz)) * v.x + (xy - wz) * v.y + (xz + wy) * v.z,
				(xy + wz) * v.x + (1f - (xx + zz)) * v.y + (yz - wx) * v.z,
				(xz - wy) * v.x + (yz + wx) * v.y + (1f - (xx + yy)) * v.z);
		}

		/// <summary>Spherical interpolation along the shorter arc; t is clamped to 0..1.</summary>
		public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
		{
			t = Mathf.Clamp01(t);
			float dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
			if (dot < 0f)
			{
				dot = -dot;
				b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
			}
			float wa = 1f - t, wb = t;
			if (dot < 0.9995f)
			{
				float angle = (float)Math.Acos(dot), sin = (float)Math.Sin(angle);
				wa = (float)Math.Sin(wa * angle) / sin;
				wb = (float)Math.Sin(wb * angle) / sin;
			}
			Quaternion q = new Quaternion(a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb);
			float n = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
			return new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
		}
	}
}
