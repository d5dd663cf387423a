/// <summary>
/// The menu's mode selection; the start needs only its game types, which tracks and the edition
/// name in the config.
/// </summary>
public class StateGameMenuModeSelection : State
{
	public enum GameType
	{
		RACE
	}
}
