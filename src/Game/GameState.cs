namespace Game
{
	/// <summary>
	/// The touch buttons of the live skier's steering scheme: brake (c) and throttle (D).
	/// </summary>
	public static class GameState
	{
		private static ControlScheme Scheme()
		{
			return ((RaceControls.ControlSchemeSelector)State.FetchOrCreate<ModeGameRace>().LiveControls).ResetInitialSent();
		}

		public static TouchButton c()
		{
			return GameState.Scheme().Mf;
		}

		public static TouchButton D()
		{
			return GameState.Scheme().MG;
		}
	}
}
