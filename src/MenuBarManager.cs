using System.Collections.Generic;

/// <summary>
/// The service that keeps the menu bar; the application attaches it to the root at start.
/// </summary>
public class MenuBarManager : State
{
    /// <summary>
    /// The states that make up the menu bar.
    /// </summary>
    public List<State> BarStates = new List<State>();

    private readonly List<State> hidingStates = new List<State>();

    /// <summary>
    /// Hides the menu bar while state is up (counted per state).
    /// </summary>
    public void Hide(State state)
    {
        if (!this.hidingStates.Contains(state))
        {
            this.hidingStates.Add(state);
        }
        this.ApplyVisibility();
    }

    /// <summary>
    /// state no longer hides the menu bar; it shows again once no state hides it.
    /// </summary>
    public void Show(State state)
    {
        this.hidingStates.Remove(state);
        this.ApplyVisibility();
    }

    private void ApplyVisibility()
    {
        foreach (State bar in this.BarStates)
        {
            if (bar.RootControl != null)
            {
                bar.RootControl.IsVisible = this.hidingStates.Count == 0;
            }
        }
    }
}
