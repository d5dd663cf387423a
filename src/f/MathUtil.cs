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
	}
}
