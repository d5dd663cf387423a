/*
 * Asks the user to confirm leaving through a pushed StateConfirm dialog with translated text. When
 * the dialog closes, a confirmation quits the application and a refusal closes this state.
 */
using Magic.Gui.Unity.Controls;
using Utilities;

public class StateMenuExit : State
{
	public override void OnEnter()
	{
		base.OnEnter();
		this.PushState<StateConfirm>().Text.Text = Localizer.Translate("StateMenuExit.Text");
	}

	public override void OnChildClosed(ControlNode child)
	{
		base.OnChildClosed(child);
		// Only the closing of a StateConfirm child triggers the quit-or-close decision.
		if (child is StateConfirm)
		{
			StateConfirm dialog = child as StateConfirm;
			if (dialog.Confirmed)
			{
				AppGlobals.Quit();
			}
			else
			{
				this.Close();
			}
		}
	}
}
