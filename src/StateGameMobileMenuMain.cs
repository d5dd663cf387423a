/*
 * Mobile version of the main menu state. On top of base initialization, it loads the game edition
 * and wires up a visible button.
 */
using System;

using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;

public class StateGameMobileMenuMain : StateGameMenuMain {

  public Button ButtonCuche;

  protected XmlGameEdition Edition;

  protected override bool Initialize() {
    if (!base.Initialize()) {
      return false;
    }

    // The edition stored in the shared GameArgumentsBase is assumed to be an XmlGameEdition. The
    // cast throws if it is another type.
    Edition = (XmlGameEdition)State.FetchOrCreate<GameArgumentsBase>().Edition;
    this.ButtonCuche.OnClick = new System.Action<Button>(this.OnButtonCucheClicked);
    this.ButtonCuche.IsVisible = true;
    return true;
  }

  public override void OnExit() {
    base.OnExit();
  }

  private void OnButtonCucheClicked(Button button) {
    // This opens a custom-scheme URL, handing control to whatever app has registered that scheme
    // on the device.
    Application.OpenURL("togc21:");
  }


  public override void HandleEvent(object eventData, ref bool handled) {
    base.HandleEvent(eventData, ref handled);
  }


}
