using Geometry;

namespace J
{
	/// <summary>
	/// A collision proxy body moved along with a skier; BcN tells that it touched an obstacle.
	/// </summary>
	public class Jm
	{
		public Anchor BcM = new Anchor(true);

		public bool BcN;

		/// <summary>
		/// Clears the contact before the next collision test.
		/// </summary>
		public void g()
		{
			BcN = false;
		}
	}
}
