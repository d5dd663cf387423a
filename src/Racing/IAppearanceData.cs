using ProtoBuf;

namespace Racing
{
	/// <summary>
	/// A racer's appearance as race data carries it (Appearance.AvatarAppearance).
	/// </summary>
	[ProtoContract]
	[ProtoInclude(1, typeof(Appearance.AvatarAppearance))]
	public interface IAppearanceData
	{
	}
}
