using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Utilities;

/// <summary>
/// Modal error dialog that hides the menu bar while open and restores it on close; subclasses
/// supply their own layout name and confirm action.
/// </summary>
public class StateError : State
{
    public Button ButtonOk;
    public Canvas CanvasMenuBar;
    public Text Text;

    #region Properties

    #endregion

    #region Constructor

    public StateError()
    {
    }

    #endregion

    #region Methods

    public override void OnExit()
    {
        FetchOrCreate<MenuBarManager>().Show(this);
        
        // Call the base dispose method which deletes all children
        base.OnExit();
    }

    public override void OnEnter()
    {
        IsModal = true;

        GuiLayout dialogRoot = GuiReader.ReadRoot(this, GetLayoutName());
        SetGuiLayout(dialogRoot);


        // Hidden only after the layout is assigned; OnExit shows it again, so the two calls stay
        // paired.
        FetchOrCreate<MenuBarManager>().Hide(this);

        ButtonOk.OnClick = handleOkButtonClick;
    
        // Call the base method which enables all children
        base.OnEnter();
    }

    /// <summary>
    /// Swallows the back key so the dialog can only be dismissed through the OK button.
    /// </summary>
    public override void ConsumeBackKey(ref bool usedGui)
    {
        usedGui = true;
    }
    
    /// <summary>
    /// Confirms this dialog and performs the necessary actions.
    /// </summary>
    protected virtual void OnConfirm()
    {
        // Close this state
        Close();
    }

    /// <summary>
    /// Returns the name of the state resource in which to find the controls.
    /// </summary>
    /// <returns></returns>
    protected virtual string GetLayoutName()
    {
        return "StateError";
    }

    private void handleOkButtonClick(Button button)
    {
        OnConfirm();
    }

    #endregion
}
