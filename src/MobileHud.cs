using System.Collections.Generic;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Utilities;

/// <summary>
/// The race HUD of the phone (layout "Hud"): speed, the player's time, the fastest ghost's time
/// at the checkpoints, the jump distance, the time-attack countdown and bonus, the replay speed,
/// and the pause button (the back key pauses too). Each HUD state shows its widgets; the input
/// view of a live race is the control hint overlay.
/// </summary>
public class MobileHud : Hud
{
	public Label LabelSpeed;

	public Label LabelPlayer;

	public Label LabelGhost;

	public Label LabelJump;

	public Label LabelMessage;

	public Label LabelReplayFactor;

	public Button ButtonPause;

	/// <summary>
	/// The replay speed buttons, in a replay.
	/// </summary>
	public Game.SpeedInput ReplaySpeed;

	/// <summary>
	/// A widget that is a control of the layout, on while visible.
	/// </summary>
	private class ControlWidget : HudWidget
	{
		private readonly Control control;

		public ControlWidget(Control control)
		{
			this.control = control;
		}

		public override bool IsOn()
		{
			return this.control.IsVisible;
		}

		public override void SetOn(bool on)
		{
			this.control.IsVisible = on;
		}
	}

	public override void OnEnter()
	{
		base.OnEnter();
		this.SetGuiLayout(GuiReader.ReadRoot(this, "Hud"));
		this.HudSpeed = new ControlWidget(this.LabelSpeed);
		this.HudPlayer = new ControlWidget(this.LabelPlayer);
		this.HudGhost = new ControlWidget(this.LabelGhost);
		this.HudMessage = new ControlWidget(this.LabelMessage);
		foreach (Control control in new Control[] { this.LabelSpeed, this.LabelPlayer, this.LabelGhost, this.LabelJump, this.LabelMessage })
		{
			control.IsVisible = false;
		}
		this.isReplay = this.raceMode.IsReplay;
		this.isExtreme = this.raceMode.CurrentGameMode == GameMode.MINIMODE_EXTREME;
		this.isTimeBomb = this.raceMode.CurrentGameMode == GameMode.MINIMODE_TIMEATTACK;
		this.CheckPointDuration = 3f;
		// The fastest ghost at each checkpoint; the HUD compares with ghosts that reached them all.
		this.checkPointList = new List<IdxList>();
		for (int checkpoint = 0; checkpoint < this.raceMode.RaceWorld.checkpoints.Count; checkpoint++)
		{
			this.checkPointList.Add(new IdxList(checkpoint, this.raceMode.RaceInfo.skierDataList));
		}
		this.hasGhost = this.checkPointList.Count > 0 && this.checkPointList.TrueForAll(list => list.skierNameList.Count > 0);
		this.LabelReplayFactor.IsVisible = this.isReplay;
		this.ButtonPause.OnClick = delegate (Button button)
		{
			ControlNode.PostMessage(new PauseRequestEvent(), false);
		};
		if (!this.isReplay)
		{
			this.setControl(((RaceControls.ControlSchemeSelector)this.raceMode.LiveControls).GetCurrentScheme());
		}
		else
		{
			// A replay's input view: the speed buttons (the race changes the speed by them) and the
			// followed skier's recorded brake and throttle.
			// The input tree is found by name, which finds only active objects: it is switched on
			// again after the last race hid the HUD's objects.
			this.getHudObject().transform.Find("Input").gameObject.SetActive(true);
			this.ReplaySpeed = new Game.SpeedInput("ReplaySpeed");
			this.liveControls = new Game.ReplayHud(this.ReplaySpeed);
		}
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		if (this.RootControl != null)
		{
			this.LabelJump.IsVisible = this.jumpDistance >= 0 && this.HudSpeed.IsOn();
		}
	}

	/// <summary>
	/// Drawn only while the HUD is shown.
	/// </summary>
	public override void DrawScreen()
	{
		if (this.isVisible)
		{
			base.DrawScreen();
		}
	}

	/// <summary>
	/// The back key pauses the race as the pause button does.
	/// </summary>
	public override void ConsumeBackKey(ref bool handled)
	{
		base.ConsumeBackKey(ref handled);
		if (!handled && this.isVisible && this.CurrentState != HudState.FINISHED)
		{
			handled = true;
			ControlNode.PostMessage(new PauseRequestEvent(), false);
		}
	}

	/// <summary>
	/// The input view for the scheme; a scheme chosen outside a race is taken when the HUD next shows.
	/// </summary>
	public override void setControl(Game.ControlScheme control)
	{
		if (this.IsAttached())
		{
			this.liveControls = new Game.IntroOverlay(control);
		}
	}

	protected override void setToBeforeStarting()
	{
		this.HudSpeed.SetOn(false);
		this.HudMessage.SetOn(false);
		this.HudPlayer.SetOn(true);
		this.ShowPlayerTimeText(0);
	}

	protected override void setToStarting()
	{
		this.startingShowTime = 2f;
		this.HudSpeed.SetOn(true);
		this.HudPlayer.SetOn(true);
		if (this.hasGhost)
		{
			int last = this.checkPointList.Count - 1;
			this.ghostName = getCheckPointName(last, this.checkPointList);
			this.prepareGhostText(getCheckPointTime(last, this.checkPointList));
		}
	}

	protected override void setToRacing()
	{
		this.HudSpeed.SetOn(true);
		this.HudPlayer.SetOn(true);
	}

	protected override void setToPreCheckpoint()
	{
		this.checkPointNumber = this.eventCheckPoint.checkpointIndex;
		if (this.hasGhost && this.checkPointNumber < this.checkPointList.Count)
		{
			this.HudGhost.SetOn(true);
		}
		else
		{
			this.hasGhost = false;
		}
	}

	protected override void setToCheckpoint()
	{
		this.checkPointNumber = this.eventCheckPoint.checkpointIndex;
		this.ShowPlayerTimeText(this.eventCheckPoint.time);
		if (this.hasGhost && this.checkPointNumber < this.checkPointList.Count)
		{
			this.ghostName = getCheckPointName(this.checkPointNumber, this.checkPointList);
			this.prepareGhostText(getCheckPointTime(this.checkPointNumber, this.checkPointList));
		}
	}

	protected override void setToFocus()
	{
		this.showTimeBombMessage(this.playerName);
	}

	protected override void setToFinished()
	{
		this.HudSpeed.SetOn(false);
		this.HudPlayer.SetOn(true);
		this.ShowPlayerTimeText(this.camSkier.Race.TotalFinalTime());
		if (this.hasGhost)
		{
			int last = this.checkPointList.Count - 1;
			this.ghostName = getCheckPointName(last, this.checkPointList);
			this.prepareGhostText(getCheckPointTime(last, this.checkPointList));
		}
	}

	public void showSpeed(string text)
	{
		this.LabelSpeed.Text = text;
	}

	public void showPlayerTime(string text, bool final)
	{
		this.LabelPlayer.Text = text;
	}

	/// <summary>
	/// The ghost's name and time; hidden (empty) in the extreme mode.
	/// </summary>
	public void showGhostTime(string text, bool final, bool hidden)
	{
		this.LabelGhost.Text = (this.ghostName ?? string.Empty) + " " + text;
		this.HudGhost.SetOn(!hidden);
	}

	public void showJump(string text)
	{
		this.LabelJump.Text = text;
	}

	/// <summary>
	/// A message for two seconds: the time-attack countdown or bonus.
	/// </summary>
	public void showTimeBombMessage(string text)
	{
		this.LabelMessage.Text = text;
		this.HudMessage.SetOn(true);
		this.messageShowTime = 2f;
	}

	public void showReplayFactor(string text)
	{
		this.LabelReplayFactor.Text = text;
	}
}
