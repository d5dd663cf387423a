using Magic.Gui.Unity.Reader;

/// <summary>
/// The start menu's layout ("StateGameRaceStartMenu") and its buttons.
/// </summary>
public partial class StateGameRaceStartMenu
{
	/// <summary>
	/// Loads the layout and binds the buttons; false when the layout is missing.
	/// </summary>
	protected virtual bool SetupButtons()
	{
		this.SetGuiLayout(GuiReader.ReadRoot(this, "StateGameRaceStartMenu"));
		if (this.RootControl == null)
		{
			return false;
		}
		this.ButtonBack.OnClick = this.OnBackClicked;
		this.ButtonGhost.OnClick = this.OnGhostClicked;
		this.ButtonSettings.OnClick = this.OnSettingsClicked;
		this.ButtonSki.OnClick = this.OnSkiClicked;
		this.ButtonStart.OnClick = this.startRace;
		this.Button3TC.OnClick = this.startRace;
		this.InitializeMenu();
		return true;
	}
}
