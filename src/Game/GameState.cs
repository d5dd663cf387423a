namespace Game
{
	/// <summary>
	/// The touch buttons of the live skier's steering scheme: brake and tuck.
	/// </summary>
	public static class GameState
	{
		private static ControlScheme Scheme()
		{
			return ((RaceControls.ControlSchemeSelector)State.FetchOrCreate<ModeGameRace>().LiveControls).GetCurrentScheme();
		}

		public static TouchButton BrakeButton()
		{
			return GameState.Scheme().BrakeButton;
		}

		public static TouchButton TuckButton()
		{
			return GameState.Scheme().TuckButton;
		}
	}
}
