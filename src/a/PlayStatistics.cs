namespace a
{
	/// <summary>
	/// The play statistics of the current profile.
	/// </summary>
	public class PlayStatistics
	{
		/// <summary>
		/// The totals over all sessions, kept in the profile's "stats" dictionary.
		/// </summary>
		public SessionStatistics GetTotals()
		{
			return new SessionStatistics(((XmlGameProfile)State.FetchOrCreate<ProfileManager>().CurrentProfile).Stats);
		}
	}
}
