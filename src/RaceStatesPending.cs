// PLACEHOLDER, to be removed when Hud.cs and StateGameRaceRacing.cs join the build (the race
// issue): only the members that RaceWorld and StateGameMobileRaceControls reach, so that they
// build before those states do.

/// <summary>
/// Placeholder of Hud.cs: no HUD yet, so there is no race state to refresh.
/// </summary>
public class Hud : State
{
	public void RefreshRaceState()
	{
	}

	public void setControl(Game.ControlScheme control)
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
