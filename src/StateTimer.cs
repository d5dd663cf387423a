using System;

/// <summary>
/// Runs actions of a state after a delay, in the root's late pass, while the state is attached.
/// </summary>
public class StateTimer
{
    private readonly State owner;

    public StateTimer(State owner)
    {
        this.owner = owner;
    }

    /// <summary>
    /// Runs action once, seconds from now.
    /// </summary>
    public void RunAfter(Action action, double seconds)
    {
        State state = this.owner;
        state.AddLateAction(delegate (ControlNode node)
        {
            if (node == state)
            {
                action();
            }
        }, RootNode.AppTime + (float)seconds);
    }
}
