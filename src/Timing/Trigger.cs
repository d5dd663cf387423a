namespace Timing
{
	/// <summary>
	/// A trigger held by a TimingHub.
	/// </summary>
	public class Trigger
	{
	}
}
