namespace h
{
	/// <summary>
	/// Holds the game's play statistics.
	/// </summary>
	public static class StatisticsHolder
	{
		private static readonly a.PlayStatistics statistics = new a.PlayStatistics();

		public static object GetStatistics()
		{
			return statistics;
		}
	}
}
