using UnityEngine;

/// <summary>
/// The application state, attached to the root once the start has loaded: it runs its start
/// hook, then holds one mode (ModeMenu or ModePlay) as its child and switches between them.
/// </summary>
public class MagicApplication : State
{
    private State currentMode;

    private State pendingMode;

    private int pendingModeFrames;

    /// <summary>
    /// The skin of the GUI, taken from the first GUI pass.
    /// </summary>
    public GUISkin GuiSkin { get; set; }

    /// <summary>
    /// Switches to the mode T (its most-derived class) after the given number of updates, at
    /// once for 0.
    /// </summary>
    public void ChangeMode<T>(int frames) where T : State
    {
        this.pendingMode = State.FetchOrCreate<T>();
        this.pendingModeFrames = frames;
        if (frames <= 0)
        {
            this.SwitchMode();
        }
    }

    /// <summary>
    /// Run when the application is detached.
    /// </summary>
    public virtual void StopApplication()
    {
    }

    /// <summary>
    /// The start hook, run when the application is attached, before the menu mode is entered.
    /// </summary>
    public virtual void StartApplication()
    {
    }

    public override void OnEnter()
    {
        base.OnEnter();
        this.StartApplication();
        this.ChangeMode<ModeMenu>(0);
    }

    public override void OnExit()
    {
        this.StopApplication();
        base.OnExit();
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();
        if (this.pendingMode != null && --this.pendingModeFrames <= 0)
        {
            this.SwitchMode();
        }
    }

    private void SwitchMode()
    {
        State next = this.pendingMode;
        this.pendingMode = null;
        if (next == this.currentMode && next.Parent == this)
        {
            return;
        }
        if (this.currentMode != null)
        {
            this.CloseState(this.currentMode);
        }
        this.currentMode = next;
        this.AddChild(next);
    }
}
