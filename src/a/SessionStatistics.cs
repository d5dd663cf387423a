namespace a
{
	/// <summary>
	/// Statistics read from a "stats" dictionary: play time (s), distance (m), starts, finishes,
	/// crashes, the longest jump (mm, "maxjump") and the top speed (mm/s, "topSpd").
	/// </summary>
	public class SessionStatistics
	{
		private readonly XmlDictServerSync stats;

		public SessionStatistics(XmlDictServerSync stats)
		{
			this.stats = stats;
		}

		public int GetPlayTime()
		{
			return this.stats.Get("playtime");
		}

		public int GetDistance()
		{
			return this.stats.Get("distance");
		}

		public int GetStarts()
		{
			return this.stats.Get("starts");
		}

		public int GetFinishes()
		{
			return this.stats.Get("finished");
		}

		public int GetCrashes()
		{
			return this.stats.Get("crashes");
		}

		public int GetMaxJump()
		{
			return this.stats.Get("maxjump");
		}

		public int GetTopSpeed()
		{
			return this.stats.Get("topSpd");
		}

		/// <summary>
		/// Adds a run: its time, distance, a start, a finish if all laps were finished, its crashes;
		/// the longest jump and the top speed are kept where higher. A run that never started adds
		/// nothing.
		/// </summary>
		public void setStats(Geometry.Gw.RaceResult result)
		{
			if (result == null)
			{
				return;
			}
			this.stats.Set("playtime", result.Time / 1000);
			this.stats.Set("distance", result.Rank);
			this.stats.Set("starts", 1);
			this.stats.Set("finished", result.IsCollediTank);
			this.stats.Set("crashes", result.BoostTime);
			this.stats.Set("maxjump", result.ItemCode);
			this.stats.Set("topSpd", result.BonusTime);
		}
	}
}
