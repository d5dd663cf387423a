using System;

public class StateGameMenuBar : StateMenuBar
{
  public StateGameMenuBar() {}

  protected override void PopThenInvoke(Action action, bool closeState = true)
  {
    // Keeps the action so it can run after the save step.
    this.pendingSaveAction = action;
    if (closeState)
      this.TryCloseState();
    StateGameMenuBar.PushSaveGame(this);
  }

  public static void PushSaveGame(State state)
  {
    if (state == null)
    {
      return;
    }

    // The queued notifications are dropped before the save state is opened.
    State.FetchOrCreate<StateNotificationPopup>().ClearQueue();
    state.PushState<StateGameSaveGame>().SaveNow();
  }
}
