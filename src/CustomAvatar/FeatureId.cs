namespace CustomAvatar
{
	/// <summary>
	/// The avatar's features, each stored as a variant index (the two dress colours as colours);
	/// NumberOfFeatures ends the list.
	/// </summary>
	public enum FeatureId
	{
		Dress,
		DressColor1,
		DressColor2,
		PlayerModel,
		Ski,
		Helmet,
		Gloves,
		StartingNumber,
		Boots,
		Bindings,
		SkinTone,
		Jersey,
		SkiDesign,
		SkiSticksBindings,
		Goggles,
		Flag,
		NumberOfFeatures
	}
}
