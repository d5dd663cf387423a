using System.Globalization;

namespace Geometry
{
	/// <summary>
	/// Text form of the vectors' components: culture-independent, shortest form that reads back
	/// to the same double.
	/// </summary>
	public static class DoubleFormatter
	{
		public static string Format(double value)
		{
			return value.ToString("R", CultureInfo.InvariantCulture);
		}
	}
}
