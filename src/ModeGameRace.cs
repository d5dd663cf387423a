using Utilities;

/// <summary>
/// The game's race mode, the leaf of ModePlay: it holds the race world, the race's skiers and
/// the live skier's controls.
/// </summary>
public class ModeGameRace : ModeRace
{
	public Cameras.RaceWorld RaceWorld;

	public Appearance.RaceInfo RaceInfo = new Appearance.RaceInfo();

	public Cameras.RaceControlBase LiveControls;

	/// <summary>
	/// The race could not be set up (its track data failed to load): the race is given up and
	/// the game goes back to the menu.
	/// </summary>
	public void ah()
	{
		AppGlobals.LogError("Race on track " + this.CurrentTrackName + " could not be started.", null);
		if (this.GotoModeMenuAction != null)
		{
			this.GotoModeMenuAction();
		}
	}
}
