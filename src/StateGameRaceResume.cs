using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Utilities;

/// <summary>
/// Resumes the paused race: counts the seconds down (layout "StateGameRaceResume", LabelCountdown),
/// then unpauses the race and closes.
/// </summary>
public class StateGameRaceResume : State
{
	public const float CountdownSeconds = 3f;

	public Label LabelCountdown;

	private float resumeAt;

	public override void OnEnter()
	{
		base.OnEnter();
		this.SetGuiLayout(GuiReader.ReadRoot(this, "StateGameRaceResume"));
		this.resumeAt = AppGlobals.RealtimeSinceStartup() + CountdownSeconds;
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		float left = this.resumeAt - AppGlobals.RealtimeSinceStartup();
		if (left <= 0f)
		{
			State.FetchOrCreate<ModeGameRace>().SetPaused(false);
			this.Close();
			return;
		}
		this.LabelCountdown.Text = ((int)left + 1).ToString();
	}
}
