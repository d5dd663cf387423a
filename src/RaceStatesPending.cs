// PLACEHOLDER, to be removed when StateGameMobileRaceControls.cs (the options screen) and the ghost,
// ranking, replay and upload files (the next race issue) join the build: only the members that
// ControlSchemeSelector and the race states reach, so that they build before those states do. Each
// of these states opens and does nothing.

/// <summary>
/// Placeholder of StateGameMobileRaceControls.cs: only the choices ControlSchemeSelector saves, and
/// the message it posts when they change.
/// </summary>
public class StateGameMobileRaceControls : State
{
	public SwipeUnit CurrentSwipeUnit;

	public bool CamTilt
	{
		get { return false; }
	}

	public System.Collections.Generic.List<SwipeUnit> SwipeUnits
	{
		get { return new System.Collections.Generic.List<SwipeUnit>(); }
	}

	public struct SwipeUnit
	{
		public Game.ControlScheme scheme;
		public string schemeName;
	}

	public class ControlsPopup
	{
	}
}

