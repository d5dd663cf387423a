/*
 * Shows a modal message using the "StateConfirm" layout with only the OK button visible, and OK
 * closes it. The menu bar is hidden on enter and shown again on exit.
 */
using System;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Utilities;

public class MyStateMessage : State
{
	public Image ImageBackground;
	public Button ButtonCancel;
	public Button ButtonOk;
	public Text Text;

	public override void OnExit()
	{
		FetchOrCreate<MenuBarManager>().Show(this);
		base.OnExit();
	}

	public override void OnEnter()
	{
		base.OnEnter();
		this.IsModal = true;
		// The layout has to be read before the button fields are used on the next lines.
		base.SetGuiLayout(GuiReader.ReadRoot(this, "StateConfirm"));
		FetchOrCreate<MenuBarManager>().Hide(this);
		this.ButtonOk.OnClick = new Action<Button>(this.OnOkClicked);
		// Only OK remains visible, so this message can only be acknowledged, not cancelled.
		this.ButtonCancel.IsVisible = false;
	}

	private void OnOkClicked(Button button)
	{
		this.Close();
	}
}
