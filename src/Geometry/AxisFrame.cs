namespace Geometry
{
	/// <summary>
	/// 3x3 matrix of doubles, rows (aOd, aOE, aOe), (aOF, aOf, aOG), (aOg, aOH, aOh). Vector3D.TransformTo
	/// multiplies a row vector by it, so with the three axes of a frame as rows it takes
	/// frame-local coordinates to the outer space.
	/// </summary>
	public struct AxisFrame
	{
		public double aOd;
		public double aOE;
		public double aOe;
		public double aOF;
		public double aOf;
		public double aOG;
		public double aOg;
		public double aOH;
		public double aOh;

		/// <summary>
		/// The axes as rows; transpose puts them in the columns instead, which gives the inverse of
		/// an orthonormal frame (outer space to frame-local).
		/// </summary>
		public AxisFrame(ref Vector3D xAxis, ref Vector3D yAxis, ref Vector3D zAxis, bool transpose)
		{
			if (transpose)
			{
				aOd = xAxis.X; aOE = yAxis.X; aOe = zAxis.X;
				aOF = xAxis.Y; aOf = yAxis.Y; aOG = zAxis.Y;
				aOg = xAxis.Z; aOH = yAxis.Z; aOh = zAxis.Z;
			}
			else
			{
				aOd = xAxis.X; aOE = xAxis.Y; aOe = xAxis.Z;
				aOF = yAxis.X; aOf = yAxis.Y; aOG = yAxis.Z;
				aOg = zAxis.X; aOH = zAxis.Y; aOh = zAxis.Z;
			}
		}
	}
}
