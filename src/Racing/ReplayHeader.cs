using ProtoBuf;

namespace Racing
{
	/// <summary>
	/// The header of a recorded race (who skied it); carried by RaceData.SkiSetup.
	/// </summary>
	[ProtoContract]
	public class ReplayHeader
	{
		/// <summary>
		/// The skier's nickname, shown as the skier's name.
		/// </summary>
		[ProtoMember(1)]
		public string nick;

		/// <summary>
		/// The day of the run.
		/// </summary>
		[ProtoMember(2)]
		public string YYMMDD;

		/// <summary>
		/// The skier's location (its flag), and its text.
		/// </summary>
		[ProtoMember(3)]
		public int location;

		[ProtoMember(4)]
		public string locationText;

		/// <summary>
		/// The run's place, and the checkpoints it passed.
		/// </summary>
		[ProtoMember(5)]
		public int MaxPosition;

		[ProtoMember(6)]
		public int NumCheckpoints;
	}
}
