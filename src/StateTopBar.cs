using System;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Racing;
using Utilities;

/// <summary>
/// The top bar (layout "StateTopBar"), opened as a child of the menus it is shown over. Profile and
/// Avatar ask the menu bar below to push the player profile or the avatar editor as its sub-menu.
/// </summary>
public class StateTopBar : State
{
    public Button ButtonProfile;

    public Button ButtonAvatar;

    public Label LabelNickname;

    public override void OnEnter()
    {
        base.OnEnter();
        this.SetGuiLayout(GuiReader.ReadRoot(this, "StateTopBar"));
        if (this.RootControl == null)
        {
            return;
        }
        this.ButtonProfile.OnClick = delegate (Button button)
        {
            this.OpenSubMenu(State.FetchOrCreate<StatePlayerProfile>());
        };
        this.ButtonAvatar.OnClick = delegate (Button button)
        {
            this.OpenSubMenu(State.FetchOrCreate<StateGameAvatar>());
        };
        this.ShowNickname();
    }

    /// <summary>
    /// Shows the player's nickname.
    /// </summary>
    public void ShowNickname()
    {
        if (this.LabelNickname != null)
        {
            this.LabelNickname.Text = State.FetchOrCreate<ProfileManager>().CurrentProfile.Player.Nickname;
        }
    }

    private void OpenSubMenu(State subMenu)
    {
        AppGlobals.LogCategory(LogCat.MENU, "StateTopBar: open " + subMenu.GetType().Name);
        IStatePushRequest request = new IStatePushRequest();
        request.SecondaryState = subMenu;
        ControlNode.PostMessage(request, false);
    }
}
