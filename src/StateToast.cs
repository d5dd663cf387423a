using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Utilities;

/// <summary>
/// A short message (layout "StateToast", its Text) over the screen; it closes itself after
/// Visiblity seconds.
/// </summary>
public class StateToast : State
{
	public Text Text;

	/// <summary>
	/// How long the toast shows, in seconds.
	/// </summary>
	public float Visiblity = 2f;

	private float closeAt;

	public override void OnEnter()
	{
		base.OnEnter();
		this.SetGuiLayout(GuiReader.ReadRoot(this, "StateToast"));
		this.SetZ(true);
		this.closeAt = AppGlobals.RealtimeSinceStartup() + this.Visiblity;
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		if (AppGlobals.RealtimeSinceStartup() >= this.closeAt)
		{
			this.Close();
		}
	}
}
