using System;
using UnityEngine;

/// <summary>
/// The menu mode: holds the menu states, remembers the last one entered to resume it, and loads
/// the menu scene.
/// </summary>
public class ModeMenu : State
{
    /// <summary>
    /// Set by the application: goes to the play mode.
    /// </summary>
    public Action GotoModePlayAction;

    /// <summary>
    /// The menu state last attached, resumed when the mode is entered again.
    /// </summary>
    public State LastMenuState;

    /// <summary>
    /// Loads the scene sceneName, unless it is the one loaded and reload is false.
    /// </summary>
    public void LoadLevel(string sceneName, bool reload)
    {
        if (reload || Application.loadedLevelName != sceneName)
        {
            Application.LoadLevel(sceneName);
        }
    }

    public override void Initialize()
    {
        base.Initialize();
        this.OnSetup();
    }

    /// <summary>
    /// Once, when the mode is initialized.
    /// </summary>
    protected virtual void OnSetup()
    {
    }

    /// <summary>
    /// After loading has finished with the mode attached.
    /// </summary>
    public virtual void OnRefresh()
    {
    }

    protected override void OnLateEnable()
    {
        base.OnLateEnable();
        this.OnRefresh();
    }

    public override void OnChildAttached(ControlNode child)
    {
        base.OnChildAttached(child);
        State state = child as State;
        // A sub-menu is not resumed on its own; the menu bar that opened it is.
        if (state != null && !state.IsSubState)
        {
            this.LastMenuState = state;
            this.OnStateChanged(state.GetType().Name);
        }
    }

    /// <summary>
    /// A menu state was attached; stateName is its class name.
    /// </summary>
    protected virtual void OnStateChanged(string stateName)
    {
    }
}
