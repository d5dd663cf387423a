/// <summary>
/// The avatar screen: closing a feature's chooser.
/// </summary>
public partial class StateGameAvatar
{
	/// <summary>
	/// Closes the feature's chooser (ButtonOkay keeps the choice, ButtonCancel puts back the one the
	/// feature had when it was opened) and shows the feature buttons again.
	/// </summary>
	protected void CloseFeature(AvatarFeatureDescriptor descriptor, bool cancel)
	{
		if (IsDisabledByModalState)
		{
			return;
		}
		if (descriptor.OnClosed != null)
		{
			descriptor.OnClosed(descriptor, cancel);
		}
		else if (cancel && descriptor.SwitchTo != null)
		{
			descriptor.SwitchTo(descriptor, SavedConfig[descriptor.FeatureId]);
		}
		descriptor.MainCanvas.IsVisible = false;
		if (descriptor.SecondaryCanvas != null)
		{
			descriptor.SecondaryCanvas.IsVisible = false;
		}
		ClearVariationItems();
		CanvasOneVariation.IsVisible = false;
		CanvasOneVariationPage.IsVisible = false;
		ActiveFeature = null;
		CanvasMain.IsVisible = true;
		SetMenuVisible(false);
	}
}
