using System;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

/// <summary>
/// The main menu, the first state of the menu mode (layout "StateGameMenuMain"); its screen comes with
/// the game's leaf (StateGameMobileMenuMain). Play opens the mode selection and Credits the credits in
/// its place; the back key asks whether to quit.
/// </summary>
public class StateGameMenuMain : State
{
    public Button ButtonCredits;

    public Button ButtonPlay;

    public override void OnEnter()
    {
        base.OnEnter();
        this.Initialize();
    }

    /// <summary>
    /// Reads the layout and binds the buttons.
    /// </summary>
    /// <returns>False if the layout could not be read.</returns>
    protected new virtual bool Initialize()
    {
        this.SetGuiLayout(GuiReader.ReadRoot(this, "StateGameMenuMain"));
        if (this.RootControl == null)
        {
            return false;
        }
        this.ButtonCredits.OnClick = new Action<Button>(this.OnButtonCreditsClicked);
        this.ButtonPlay.OnClick = new Action<Button>(this.OnButtonPlayClicked);
        return true;
    }

    public override void ConsumeBackKey(ref bool handled)
    {
        base.ConsumeBackKey(ref handled);
        if (!handled)
        {
            handled = true;
            this.PushState<StateMenuExit>();
        }
    }

    private void OnButtonPlayClicked(Button button)
    {
        this.SwitchState(State.FetchOrCreate<StateGameMenuModeSelection>());
    }

    private void OnButtonCreditsClicked(Button button)
    {
        this.SwitchState(State.FetchOrCreate<StateMenuCredits>());
    }
}
