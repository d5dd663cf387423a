// Stand-in for the in-game advertising screen: it shows no ad. The states that showed the ads
// register and unregister with it; there is nothing to hold.

/// <summary>
/// The in-game ad screen (stand-in: no ad is shown).
/// </summary>
public class StateIga : State
{
	/// <summary>
	/// The state no longer shows ads.
	/// </summary>
	public void Unregister(State state)
	{
	}
}
