using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Utilities;

/// <summary>
/// A short message (layout "StateToast") that closes itself after Visiblity seconds.
/// </summary>
public class StateToast : State
{
	public Text Text;

	/// <summary>
	/// How long the toast stays, in seconds.
	/// </summary>
	public float Visiblity;

	private float shownAt;

	public override void OnEnter()
	{
		base.OnEnter();
		SetGuiLayout(GuiReader.ReadRoot(this, "StateToast"));
		shownAt = AppGlobals.AppTimeSeconds();
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		if (AppGlobals.AppTimeSeconds() - shownAt >= Visiblity)
		{
			Close();
		}
	}
}
