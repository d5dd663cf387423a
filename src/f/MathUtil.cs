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
		public static double Sqrt(double value)
		{
			return Math.Sqrt(value);
		}

		/// <summary>
		/// Cosine of an angle in radians.
		/// </summary>
		public static double Cos(double angle)
		{
			return Math.Cos(angle);
		}

		/// <summary>
		/// Sine of an angle in radians.
		/// </summary>
		public static double Sin(double angle)
		{
			return Math.Sin(angle);
		}

		/// <summary>
		/// value clamped to min..max.
		/// </summary>
		public static double Clamp(double value, double min, double max)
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
		public static double Floor(double value)
		{
			return Math.Floor(value);
		}

		/// <summary>
		/// The smaller of two values.
		/// </summary>
		public static double Min(double a, double b)
		{
			return Math.Min(a, b);
		}

		/// <summary>
		/// The larger of two values.
		/// </summary>
		public static double Max(double a, double b)
		{
			return Math.Max(a, b);
		}

		/// <summary>
		/// Absolute value.
		/// </summary>
		public static double Abs(double value)
		{
			return Math.Abs(value);
		}

		/// <summary>
		/// The sign: -1, 0 or 1.
		/// </summary>
		public static int Sign(double value)
		{
			return Math.Sign(value);
		}

		/// <summary>
		/// The larger of two integers.
		/// </summary>
		public static int Max(int a, int b)
		{
			return Math.Max(a, b);
		}

		/// <summary>
		/// The smaller of two integers.
		/// </summary>
		public static int Min(int a, int b)
		{
			return Math.Min(a, b);
		}
	}
}
