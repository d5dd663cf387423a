using System;

namespace f
{
	/// <summary>
	/// Double-precision maths helpers of the physics and geometry code.
	/// </summary>
	public static class MathUtil
	{
		/// <summary>
		/// Square root.
		/// </summary>
		public static double H(double value)
		{
			return Math.Sqrt(value);
		}

		/// <summary>
		/// Cosine of an angle in radians.
		/// </summary>
		public static double J(double angle)
		{
			return Math.Cos(angle);
		}

		/// <summary>
		/// Sine of an angle in radians.
		/// </summary>
		public static double L(double angle)
		{
			return Math.Sin(angle);
		}

		/// <summary>
		/// value clamped to min..max.
		/// </summary>
		public static double A(double value, double min, double max)
		{
			if (value < min)
			{
				return min;
			}
			if (value > max)
			{
				return max;
			}
			return value;
		}

		/// <summary>
		/// Rounded down.
		/// </summary>
		public static double j(double value)
		{
			return Math.Floor(value);
		}

		/// <summary>
		/// The smaller of two values.
		/// </summary>
		public static double F(double a, double b)
		{
			return Math.Min(a, b);
		}

		/// <summary>
		/// The larger of two values.
		/// </summary>
		public static double e(double a, double b)
		{
			return Math.Max(a, b);
		}

		/// <summary>
		/// Absolute value.
		/// </summary>
		public static double e(double value)
		{
			return Math.Abs(value);
		}

		/// <summary>
		/// The sign: -1, 0 or 1.
		/// </summary>
		public static int g(double value)
		{
			return Math.Sign(value);
		}

		/// <summary>
		/// The larger of two integers.
		/// </summary>
		public static int A(int a, int b)
		{
			return Math.Max(a, b);
		}

		/// <summary>
		/// The smaller of two integers.
		/// </summary>
		public static int a(int a, int b)
		{
			return Math.Min(a, b);
		}
	}
}
