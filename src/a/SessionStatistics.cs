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

		public int e()
		{
			return this.stats.Get("playtime");
		}

		public int a()
		{
			return this.stats.Get("distance");
		}

		public int F()
		{
			return this.stats.Get("starts");
		}

		public int C()
		{
			return this.stats.Get("finished");
		}

		public int A()
		{
			return this.stats.Get("crashes");
		}

		public int E()
		{
			return this.stats.Get("maxjump");
		}

		public int f()
		{
			return this.stats.Get("topSpd");
		}
	}
}
