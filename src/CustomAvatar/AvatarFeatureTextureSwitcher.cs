namespace CustomAvatar
{
	/// <summary>
	/// The texture switcher of one avatar feature: one texture per variant.
	/// </summary>
	[ObfuscatorSkipMonoBehaviour]
	public class AvatarFeatureTextureSwitcher : TextureSwitcher
	{
		public FeatureId Id;

		public void ApplyVariant(int variant)
		{
			ApplyTexture(variant);
		}
	}
}
