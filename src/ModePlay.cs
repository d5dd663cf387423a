using System;

/// <summary>
/// The play mode (a race); ModeRace and its game leaf fill it in.
/// </summary>
public class ModePlay : State
{
    /// <summary>
    /// Set by the application: goes back to the menu mode.
    /// </summary>
    public Action GotoModeMenuAction;

    protected ModePlay()
    {
    }

    /// <summary>
    /// Leaves the play mode for the menu.
    /// </summary>
    public void GotoModeMenu()
    {
        this.GotoModeMenuAction();
    }
}
