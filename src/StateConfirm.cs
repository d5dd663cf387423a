using System;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

/// <summary>
/// Modal question with OK and Cancel (layout "StateConfirm"); the opener sets the Text and reads
/// Confirmed when the dialog has closed. The back key cancels.
/// </summary>
public class StateConfirm : State
{
    public Button ButtonOk;
    public Button ButtonCancel;
    public Text Text;

    /// <summary>
    /// True if the dialog was closed with OK.
    /// </summary>
    public bool Confirmed { get; private set; }

    public override void ResetState()
    {
        base.ResetState();
        this.Confirmed = false;
    }

    public override void OnEnter()
    {
        base.OnEnter();
        this.IsModal = true;
        this.SetGuiLayout(GuiReader.ReadRoot(this, "StateConfirm"));
        this.ButtonOk.OnClick = new Action<Button>(this.OnOkClicked);
        this.ButtonCancel.OnClick = new Action<Button>(this.OnCancelClicked);
    }

    public override void ConsumeBackKey(ref bool handled)
    {
        handled = true;
        this.Close();
    }

    private void OnOkClicked(Button button)
    {
        this.Confirmed = true;
        this.Close();
    }

    private void OnCancelClicked(Button button)
    {
        this.Close();
    }
}
