// PLACEHOLDER, to be removed when Hud.cs, StateGameRaceRacing.cs and
// StateGameMobileRaceControls.cs join the build (the race issue and the options screen): only
// the members that RaceWorld and ControlSchemeSelector reach, so that they build before those
// states do.

/// <summary>
/// Placeholder of Hud.cs: no HUD yet, so there is no race state to refresh.
/// </summary>
public class Hud : State
{
	public void RefreshRaceState()
	{
	}
}

/// <summary>
/// Placeholder of StateGameRaceRacing.cs: only the followed skier.
/// </summary>
public class StateGameRaceRacing : State
{
	public Cameras.SkierPhysic camSkier;
}

/// <summary>
/// Placeholder of StateGameMobileRaceControls.cs: only the choices ControlSchemeSelector saves.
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
}
