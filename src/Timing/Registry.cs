namespace Timing
{
	/// <summary>
	/// The registry of the live instances of T.
	/// </summary>
	public class Registry<T>
	{
	}
}
