using ProtoBuf;

namespace Racing
{
	/// <summary>
	/// The header of a recorded race (who skied it); carried by RaceData.SkiSetup.
	/// </summary>
	[ProtoContract]
	public class ReplayHeader
	{
	}
}
