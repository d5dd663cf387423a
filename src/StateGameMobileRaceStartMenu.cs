/*
 * Adds a button to the race start menu that opens a fixed URL scheme through Application.OpenURL
 * when released.
 */
using Magic.Diagnostics;
using Magic.Framework;
using Magic.Game;
using Magic.Game.Common;
using Magic.Game.Common.Avatar;
using Magic.Game.Common.Framework;
using Magic.Game.Common.Ladder;
using Magic.Game.Common.Language;
using Magic.Game.Common.NewsFeed;
using Magic.Game.Common.Profile;
using Magic.Gui;
using Magic.Gui.Framework;
using Magic.Gui.Layouts;
using Magic.Gui.Unity.Controls;
using Magic.Xml.Collections;
using UnityEngine;

public class StateGameMobileRaceStartMenu : StateGameRaceStartMenu
{
	
	public Magic.Gui.Unity.Controls.Button ButtonSellenia;

	protected override bool SetupButtons() {
		// If base setup fails, this button stays unwired.
		if (!base.SetupButtons())	return false;
		
		ButtonSellenia.InputOnRelease = true;
		ButtonSellenia.OnClick = (s) => buyCredit();
		
		return true;
	}
	
	void buyCredit() {
		Application.OpenURL("togc21:");
	}
}
