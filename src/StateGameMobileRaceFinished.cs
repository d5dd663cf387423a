/*
 * Mobile race end screen: makes an extra button visible, and its click hands a fixed URL to the
 * platform.
 */
using UnityEngine;
using Magic.Gui.Unity.Controls;

public class StateGameMobileRaceFinished : StateGameRaceFinished
{
	public Button ButtonSellenia;

	protected override void SetupButtons()
	{
		base.SetupButtons();
		ButtonSellenia.OnClick = on_ButtonSellenia_Clicked;
		ButtonSellenia.IsVisible = true;
	}

	private void on_ButtonSellenia_Clicked(Button Sender)
	{
		Application.OpenURL("togc21:");
	}

}
