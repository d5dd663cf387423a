using Magic.Gui.Unity.Reader;

/// <summary>
/// Shown over the paused race beside the pause menu (layout "StateGameRaceOverlay"); SetVisible hides it
/// while another screen is up and shows it again.
/// </summary>
public class StateGameRaceOverlay : State
{
	public override void OnEnter()
	{
		base.OnEnter();
		this.SetGuiLayout(GuiReader.ReadRoot(this, "StateGameRaceOverlay"));
	}

	public void SetVisible(bool show)
	{
		if (this.RootControl != null)
		{
			this.RootControl.IsVisible = show;
		}
	}
}
