/*
 * Mobile pause screen that adds one enabled button; clicking it passes the "togc21:" URL string to
 * Unity's Application.OpenURL.
 */
using System;
using Magic.Gui.Unity.Reader;
using Magic.Gui.Unity.Controls;
using UnityEngine;

public class StateGameMobileRacePaused : StateGameRacePaused
{
	public Magic.Gui.Unity.Controls.Button ButtonSellenia;
	public StateGameMobileRacePaused() { }

	public override void OnEnter()
	{
		base.OnEnter();
		ButtonSellenia.OnClick = new Action<Magic.Gui.Unity.Controls.Button>(openDrift21);
		ButtonSellenia.Enabled = true;
	}

	private void openDrift21(Magic.Gui.Unity.Controls.Button button)
	{
		Application.OpenURL("togc21:");
	}
}
