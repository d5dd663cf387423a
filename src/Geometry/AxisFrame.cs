namespace Geometry
{
	/// <summary>
	/// 3x3 matrix of doubles, rows (M11, M12, M13), (M21, M22, M23), (M31, M32, M33). Vector3D.TransformTo
	/// multiplies a row vector by it, so with the three axes of a frame as rows it takes
	/// frame-local coordinates to the outer space.
	/// </summary>
	public struct AxisFrame
	{
		public double M11;
		public double M12;
		public double M13;
		public double M21;
		public double M22;
		public double M23;
		public double M31;
		public double M32;
		public double M33;

		/// <summary>
		/// The axes as rows; transpose puts them in the columns instead, which gives the inverse of
		/// an orthonormal frame (outer space to frame-local).
		/// </summary>
		public AxisFrame(ref Vector3D xAxis, ref Vector3D yAxis, ref Vector3D zAxis, bool transpose)
		{
			if (transpose)
			{
				M11 = xAxis.X; M12 = yAxis.X; M13 = zAxis.X;
				M21 = xAxis.Y; M22 = yAxis.Y; M23 = zAxis.Y;
				M31 = xAxis.Z; M32 = yAxis.Z; M33 = zAxis.Z;
			}
			else
			{
				M11 = xAxis.X; M12 = xAxis.Y; M13 = xAxis.Z;
				M21 = yAxis.X; M22 = yAxis.Y; M23 = yAxis.Z;
				M31 = zAxis.X; M32 = zAxis.Y; M33 = zAxis.Z;
			}
		}
	}
}
