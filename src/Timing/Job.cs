namespace Timing
{
	/// <summary>
	/// A job held by a TimingHub.
	/// </summary>
	public class Job
	{
	}
}
