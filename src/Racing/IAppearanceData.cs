namespace Racing
{
	/// <summary>
	/// A racer's appearance as race data carries it (Appearance.AvatarAppearance).
	/// </summary>
	public interface IAppearanceData
	{
	}
}
