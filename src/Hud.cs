/*
 * Drives the in-race heads-up display as a State. Race events (checkpoint, jump, bonus time) and
 * RefreshRaceState choose a HudState through SetState, which hands off to the abstract setTo*
 * hooks a subclass implements. UpdateOrdered runs every frame: it counts down the show timers,
 * returns to RACING when one expires, and pushes speed, time, jump and countdown text through a
 * cast to MobileHud. initHud must run before OnEnter, because OnEnter and the per-frame code both
 * read raceMode. IdxList ranks skiers by checkpoint or final time, giving the fastest name and
 * time for ghost display.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Appearance;
using Magic.Game.Common.User;
using Utilities;
using UnityEngine;

public abstract class Hud : State
{
	/// <summary>
	/// On/off switch for one HUD element; IsOn gates per-frame work such as the speed and jump
	/// text.
	/// </summary>
	public abstract class HudWidget
	{
		public abstract bool IsOn();
		
		public abstract void SetOn(bool on);
	}

	/// <summary>
	/// Three parallel lists kept in the same order, sorted by ascending time, so index 0 is always
	/// the fastest skier; skierIdxList holds each entry's position in the source skierData list.
	/// </summary>
	public class IdxList
	{
		public List<string> skierNameList;

		public List<int> skierTimeList;

		public List<int> skierIdxList;

        /// <summary>
        /// Ranks skiers by their time at checkpoint index number. A skier is left out if they have
        /// no entry at that index or their entry is 0.
        /// </summary>
        public IdxList(int number, List<RaceInfo.SkierData> skierData)
		{
			skierNameList = new List<string>();
			skierTimeList = new List<int>();
			skierIdxList = new List<int>();
			for (int i = skierData.Count - 1; i >= 0; i--)
			{
                RaceGhostData data = skierData[i].data;
				AppGlobals.trace(LogCat.GAMEPLAY, data.SkiSetup.nick + " -> anzahl Checkpoints: " + data.FirstLap.checkPointList.Count, null);
				if (data.FirstLap.checkPointList.Count > number)
				{
                    int time = data.FirstLap.checkPointList[number];
					if (time != 0)
					{
						string skierName = data.SkiSetup.nick;
						int position = skierIdxList.Count - 1;
						// Insertion sort from the back: a new time moves left past every strictly
						// larger time. Times 25, 20, 30 arriving in that order give [25], then
						// [20, 25], then [20, 25, 30]. An equal time goes after the existing one.
						while (position >= 0 && time < skierTimeList[position])
						{
							position--;
						}
						position++;
						skierNameList.Insert(position, skierName);
						skierTimeList.Insert(position, time);
						skierIdxList.Insert(position, i);
						if (AppGlobals.isTrace())
						{
							AppGlobals.trace(LogCat.GAMEPLAY, "Hud-Idx-Liste checkpoint: " + number + "  Time: " + time + "  Position: " + position, null);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Same ranking as the checkpoint constructor, but on FirstLap.finalTime; skiers whose
		/// final time is 0 are left out.
		/// </summary>
		public IdxList(List<RaceInfo.SkierData> skierData)
		{
			skierNameList = new List<string>();
			skierTimeList = new List<int>();
			skierIdxList = new List<int>();
			for (int i = skierData.Count - 1; i >= 0; i--)
			{
                RaceGhostData data = skierData[i].data;
				int finalTime = data.FirstLap.finalTime;
				if (finalTime != 0)
				{
					string skierName = data.SkiSetup.nick;
					int position = skierIdxList.Count - 1;
					while (position >= 0 && finalTime < skierTimeList[position])
					{
						position--;
					}
					position++;
					skierNameList.Insert(position, skierName);
					skierTimeList.Insert(position, finalTime);
					skierIdxList.Insert(position, i);
					if (AppGlobals.isTrace())
					{
						AppGlobals.trace(LogCat.GAMEPLAY, "Hud-Idx-Liste finaltime: Time: " + finalTime + "  Position: " + position, null);
					}
				}
			}
		}
	}

	public enum HudState
	{
		UNINITIALIZED,
		BEFORE_STARTING,
		STARTING,
		RACING,
		PRE_CHECKPOINT,
		CHECKPOINT,
		FOCUS,
		FINISHED
	}

	/// <summary>
	/// Changed only by SetState and ResetState.
	/// </summary>
	public HudState CurrentState;
	public HudWidget HudSpeed;
	public HudWidget HudOnlineTime;
	public HudWidget HudPlayer;
	public HudWidget HudGhost;
	public HudWidget HudMessage;
	public HudWidget HudAdSpeed;
	public List<IdxList> checkPointList;
	/// <summary>
	/// Lets liveControls keep updating while the HUD is hidden.
	/// </summary>
	public bool ForceInputViewUpdate;
	protected Cameras.SkierPhysic camSkier;
	protected Game.FadingOverlay liveControls;
	protected ModeGameRace raceMode;
	protected string playerName;
	protected string ghostName;
	protected bool isReplay;
	protected bool isExtreme;
	protected bool isTimeBomb;
	protected bool hasGhost;
	/// <summary>
	/// Set true by SetState and false by HideAllHudObjects; while false, UpdateOrdered stops after
	/// the input view and the event handlers return at once.
	/// </summary>
	protected bool isVisible;
	protected bool isOneSkierFinished;
	protected float deltaTime;
	protected float CheckPointDuration;
	protected Game.EventCheckPoint eventCheckPoint;
	protected int checkPointNumber;
	/// <summary>
	/// Show timers in seconds; a positive value means the timer is running, and it expires on the
	/// frame it reaches 0 or below.
	/// </summary>
	protected float checkPointShowTime;
	protected float startingShowTime;
	protected float focusShowTime;
	/// <summary>
	/// True while no bonus-time message is showing, which allows the time-attack countdown to write
	/// into the message widget.
	/// </summary>
	protected bool messageIsRemainTime;
	protected float messageShowTime;
	protected float jumpDistanceShowTime;
	private GameObject objectHud;
	private GameObject objectHudAds;

	public abstract void setControl(Game.ControlScheme control);
	protected abstract void setToBeforeStarting();
	protected abstract void setToCheckpoint();
	protected abstract void setToFinished();
	protected abstract void setToFocus();
	protected abstract void setToPreCheckpoint();
	protected abstract void setToRacing();
	protected abstract void setToStarting();

	/// <summary>
	/// -1 means no jump is being shown; prepareJump returns early until OnJump sets a distance.
	/// </summary>
	protected int jumpDistance = -1;
	protected int toValue = -1;
	protected int tyValue = -1;
	
	protected Hud()
	{
	}
	
	/// <summary>
	/// Reads entry 0, the fastest skier; an IdxList with no entries makes this and
	/// getCheckPointTime throw.
	/// </summary>
	public static string getCheckPointName(int checkPointNumber, List<IdxList> checkPointList)
	{
		return checkPointList[checkPointNumber].skierNameList[0];
	}
	
	public static int getCheckPointTime(int checkPointNumber, List<IdxList> checkPointList)
	{
		return checkPointList[checkPointNumber].skierTimeList[0];
	}
	
	public Game.FadingOverlay InputView
	{
		get
		{
			return liveControls;
		}
	}
	
	public bool Visible
	{
		get
		{
			return isVisible;
		}
	}
	
	public override void OnExit()
	{
        AppGlobals.trace(LogCat.HUD, "Hud OnExit", null);
		HideAllHudObjects();
		base.OnExit();
	}
	
	/// <summary>
	/// ResetState runs after base.OnEnter so that every timer and flag starts from zero. In a
	/// replay the input controls keep their state.
	/// </summary>
	public override void OnEnter()
	{
        AppGlobals.trace(LogCat.HUD, "Hud OnEnter", null);
		base.OnEnter();
		ResetState();
		if (!raceMode.IsReplay)
		{
			ResetControls();
		}
		camSkier = raceMode.RaceWorld.getCamSkier();
		playerName = Localizer.Translate(camSkier.Race.SkiSetup.nick);
	}
	
	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		// Input view updates happen before the visibility check, so ForceInputViewUpdate works
		// even while the HUD is hidden.
		if (liveControls != null && (isVisible || ForceInputViewUpdate))
		{
			liveControls.Update();
		}
		if (!isVisible || raceMode.RaceWorld == null)
		{
			return;
		}
		// While paused, deltaTime is 0, which freezes every timer below and in prepareJump.
		deltaTime = ((!raceMode.IsPaused) ? Time.deltaTime : 0f);
		// The starting, focus and checkpoint timers each fall back to RACING when they run out.
		if (startingShowTime > 0f)
		{
			startingShowTime -= deltaTime;
			if (startingShowTime <= 0f)
			{
				SetState(HudState.RACING);
			}
		}
		if (focusShowTime > 0f)
		{
			focusShowTime -= deltaTime;
			if (focusShowTime <= 0f)
			{
				SetState(HudState.RACING);
			}
		}
		if (checkPointShowTime > 0f)
		{
			checkPointShowTime -= deltaTime;
			if (checkPointShowTime <= 0f)
			{
				SetState(HudState.RACING);
			}
		}
		if (messageShowTime > 0f)
		{
			messageShowTime -= deltaTime;
			if (messageShowTime < 0f)
			{
				HudMessage.SetOn(false);
				messageIsRemainTime = true;
			}
		}
		// The prepare calls run after the timers so they read this frame's CurrentState.
		UpdateFinishedStatus();
		preparePlayerTime();
		preparePreCheckPoint();
		prepareSpeed();
		prepareJump();
		if (raceMode != null && raceMode.CurrentGameMode == GameMode.MINIMODE_TIMEATTACK)
		{
			ShowTimeBombCountdown();
		}
	}

	protected void UpdateFinishedStatus()
	{
		foreach (Cameras.SkierPhysic current in raceMode.RaceWorld.GetSkiers())
		{
			// The flag only ever turns true here; ResetState is the only place that clears it.
			isOneSkierFinished |= (current.GetStatus() == Cameras.SkierBase.SkierStatus.FINISHED);
		}
	}
	
	public virtual void destroyHud()
	{
		AppGlobals.LogCategory(LogCat.HUD, "Destroying Hud");
		camSkier = null;
		HudSpeed = null;
		HudPlayer = null;
		HudGhost = null;
		HudOnlineTime = null;
		HudMessage = null;
		checkPointList = null;
	}
	
	protected virtual void OnHudInit()
	{
	}
	
	/// <summary>
	/// Caches the scene lookup. While the object is missing, every call searches again and logs a
	/// warning.
	/// </summary>
	protected GameObject getHudObject()
	{
		if (objectHud != null)
		{
			return objectHud;
		}
		objectHud = GameObject.Find("Hud");
		if (objectHud == null)
		{
			AppGlobals.TraceWarningMessage("gameobject Hud not found", null);
		}
		return objectHud;
	}
	
	protected GameObject getHudAdsObject()
	{
		if (objectHudAds != null)
		{
			return objectHudAds;
		}
		objectHudAds = GameObject.Find("HudAds");
		if (objectHudAds == null)
		{
			AppGlobals.TraceWarningMessage("game object Ads Hud not found", null);
		}
		return objectHudAds;
	}
	
	/// <summary>
	/// Every transition goes through here so the visibility, ghost and focus bookkeeping happens
	/// before the subclass hook runs.
	/// </summary>
	public virtual void SetState(HudState state)
	{
		// Once the camera skier has stopped, any requested state becomes FINISHED. The recursion
		// ends because FINISHED skips this branch.
		if (camSkier.IsStopped() && state != HudState.FINISHED)
		{
			SetState(HudState.FINISHED);
			return;
		}
		AppGlobals.LogCategory(LogCat.HUD, "Changing to state: " + state);
		CurrentState = state;
		isVisible = true;
		// The ghost widget is switched off on every change; the subclass hook decides whether to
		// show it again.
		if (hasGhost)
		{
			HudGhost.SetOn(false);
		}
		// Clears a pending focus timer so it cannot later force RACING. Callers that want FOCUS
		// set focusShowTime before calling, because FOCUS keeps it.
		if (CurrentState != HudState.FOCUS)
		{
			focusShowTime = 0f;
		}
		// UNINITIALIZED has no case, so no hook runs for it.
		switch (CurrentState)
		{
		case HudState.BEFORE_STARTING:
			setToBeforeStarting();
			break;
		case HudState.STARTING:
			setToStarting();
			break;
		case HudState.RACING:
			setToRacing();
			break;
		case HudState.CHECKPOINT:
			setToCheckpoint();
			break;
		case HudState.PRE_CHECKPOINT:
			setToPreCheckpoint();
			break;
		case HudState.FOCUS:
			setToFocus();
			break;
		case HudState.FINISHED:
			setToFinished();
			break;
		}
	}
	
	/// <summary>
	/// Deactivates the two root objects, but leaves isVisible alone.
	/// </summary>
	public void HideHud()
	{
		AppGlobals.TraceCategory(LogCat.HUD, "Hiding Hud", null);
		GameObject hud = getHudObject();
		if (hud != null)
		{
			hud.SetActive(false);
		}
		GameObject hudAds = getHudAdsObject();
		if (hudAds != null)
		{
			hudAds.SetActive(false);
		}
	}
	
	/// <summary>
	/// Deactivates each child of both roots but keeps the roots active, and clears isVisible, which
	/// halts per-frame HUD work until the next SetState.
	/// </summary>
	public virtual void HideAllHudObjects()
	{
		AppGlobals.TraceCategory(LogCat.HUD, "Hiding All Hud Objects", null);
		GameObject hud = getHudObject();
		if (hud != null)
		{
			for (int i = 0; i < hud.transform.childCount; i++)
			{
				hud.transform.GetChild(i).gameObject.SetActive(false);
			}
		}
		GameObject hudAds = getHudAdsObject();
		if (hudAds != null)
		{
			for (int i = 0; i < hudAds.transform.childCount; i++)
			{
				hudAds.transform.GetChild(i).gameObject.SetActive(false);
			}
		}
		isVisible = false;
	}
	
	public void ResetControls()
	{
		if (liveControls != null)
		{
			liveControls.Reset();
		}
	}
		
	/// <summary>
	/// Sets raceMode, which OnEnter, UpdateOrdered and RefreshRaceState read.
	/// </summary>
	public virtual void initHud()
	{
		AppGlobals.LogCategory(LogCat.HUD, "initHud");
		raceMode = State.FetchOrCreate<ModeGameRace>();
		liveControls = null;
	}
	
	public void OnCheckPoint(Game.EventCheckPoint thisEvent)
	{
		if (!isVisible)
		{
			return;
		}
		eventCheckPoint = thisEvent;
		if (thisEvent.isPreCheckPoint)
		{
			SetState(HudState.PRE_CHECKPOINT);
		}
		else
		{
			SetState(HudState.CHECKPOINT);
			// The timer is set after SetState, so the checkpoint view lasts CheckPointDuration
			// seconds before UpdateOrdered returns to RACING.
			checkPointShowTime = CheckPointDuration;
		}
	}
	
	/// <summary>
	/// Rebuilds the HUD state for the current camera skier, for example after the camera moves to
	/// another skier.
	/// </summary>
	public void RefreshRaceState()
	{
		camSkier = raceMode.RaceWorld.getCamSkier();
		if (isReplay)
		{
            if (State.FetchOrCreate<OfflineProfileManager>().isShowControls)
            {
                ((Game.ReplayHud)liveControls).setCamSkierControl(camSkier.GetData());
            }
            else
            {
                ((Game.ReplayHud)liveControls).setCamSkierControl(null);
            }
		}
		playerName = camSkier.Race.SkiSetup.nick;
		checkPointShowTime = 0f;
		// In extreme mode the checkpoint timer is cleared and the state is left as it is.
		if (isExtreme)
		{
			return;
		}
		// The indices are turned into checkpoint positions by subtracting 1. For example,
		// checkpoint index 3 and next-start index 4 give 2 and 3; 3 equals 2 + 1, so the HUD shows
		// the approach to checkpoint 3.
		int checkpoint = camSkier.GetData().GetCheckpointIndex() - 1;
		int nextStart = camSkier.GetData().GetNextStartIndex() - 1;
		if (startingShowTime > 0f)
		{
			SetState(HudState.STARTING);
		}
		else if (nextStart >= 0 && nextStart == checkpoint + 1)
		{
			eventCheckPoint = new Game.EventCheckPoint(nextStart, 0, true);
			SetState(HudState.PRE_CHECKPOINT);
		}
		else if (nextStart >= 0 && nextStart == checkpoint)
		{
			float raceTime = (float)raceMode.RaceWorld.GetRaceClock().SimulatedTime();
			raceTime = Mathf.Max(raceTime, 0f);
            float checkpointTime = camSkier.Race.FirstLap.checkPointList[checkpoint] * 0.001f;
			// Resumes the 3-second checkpoint view for the part that is left: race time 41.2 s and
			// checkpoint time 40.0 s give 1.8 s still to show.
			if (raceTime - checkpointTime < 3f)
			{
				eventCheckPoint = new Game.EventCheckPoint(checkpoint, camSkier.Race.FirstLap.checkPointList[checkpoint], false);
				SetState(HudState.CHECKPOINT);
				checkPointShowTime = 3f - (raceTime - checkpointTime);
			}
			else
			{
				focusShowTime = 3f;
				SetState(HudState.FOCUS);
			}
		}
		else
		{
			focusShowTime = 3f;
			SetState(HudState.FOCUS);
		}
	}
	
	/// <summary>
	/// A take-off stores the distance and zeroes the timer, so prepareJump shows the live distance
	/// while the skier is in the air. Landing starts a 2.5 s hold of the last value.
	/// </summary>
	public void OnJump(Game.EventJump thisEvent)
	{
		if (!isVisible)
		{
			return;
		}
		if (thisEvent.isJumping)
		{
			jumpDistance = (int)thisEvent.distance;
			jumpDistanceShowTime = 0f;
		}
		else
		{
			jumpDistanceShowTime = 2.5f;
		}
	}
	
	/// <summary>
	/// Showing the bonus message pauses the time-attack countdown in the same widget, until
	/// UpdateOrdered's message timer sets messageIsRemainTime back to true.
	/// </summary>
	public virtual void OnBonusTime(Game.EventAddBonusTime thisEvent)
	{
		((MobileHud)this).showTimeBombMessage("+" + ((int)thisEvent.bonusTime).ToString() + " sec");
		messageIsRemainTime = false;
	}
	
	public void Reset()
	{
		ResetState();
		AppGlobals.LogCategory(LogCat.HUD, "Resetting Hud");
		HideAllHudObjects();
	}
	
	public virtual void setExtremeMode()
	{
		HideAllHudObjects();
	}
	
	protected void prepareGhostText(int time)
	{
		// Outside replays, extreme mode shows an empty ghost time until the race is finished.
		if (isExtreme && !isReplay && CurrentState != HudState.FINISHED)
		{
			((MobileHud)this).showGhostTime(string.Empty, true, true);
			return;
		}
		// States with a running clock use the running-time format; all others use the final-time
		// format.
		if (this.CurrentState == HudState.STARTING || this.CurrentState == HudState.PRE_CHECKPOINT)
		{
			string text = ModeGameRace.FormatRunningTime(time);
			((MobileHud)this).showGhostTime(text, false, false);
		}
		else
		{
			string text = ModeGameRace.FormatTime(time);
			((MobileHud)this).showGhostTime(text, true, false);
		}
	}
	
	protected virtual void ShowPlayerTimeText(int time)
	{
		if (CurrentState == HudState.CHECKPOINT || CurrentState == HudState.FINISHED || CurrentState == HudState.BEFORE_STARTING)
		{
			((MobileHud)this).showPlayerTime(ModeGameRace.FormatTime(time), true);
		}
		else
		{
			((MobileHud)this).showPlayerTime(ModeGameRace.FormatRunningTime(time), false);
		}
	}
	
	/// <summary>
	/// Only the Hud root is activated; HudAds and isVisible are left unchanged.
	/// </summary>
	public virtual void ShowHud()
	{
		AppGlobals.LogCategory(LogCat.HUD, "Show Hud");
		GameObject hud = getHudObject();
		if (hud != null)
		{
			hud.SetActive(true);
		}
	}
	
	protected void preparePreCheckPoint()
	{
		// Shows the fastest recorded skier at checkpointNumber as the ghost.
		if (CurrentState == HudState.PRE_CHECKPOINT && hasGhost)
		{
			ghostName = getCheckPointName(checkPointNumber, checkPointList);
			prepareGhostText(getCheckPointTime(checkPointNumber, checkPointList));
		}
	}
	
	protected void prepareSpeed()
	{
		if (HudSpeed.IsOn())
		{
			float speed = (float)camSkier.Speed();
			// The factor 3.6 turns m/s into km/h, so 10 becomes "36.0 km/h".
			speed *= 3.6f;
			((MobileHud)this).showSpeed(speed.ToString("0.0") + " km/h");
		}
	}
	
	protected void preparePlayerTime()
	{
		// Skipped in FINISHED and CHECKPOINT so that whatever those states show is not overwritten
		// each frame.
		if (CurrentState != HudState.FINISHED && CurrentState != HudState.CHECKPOINT)
		{
			float time = (float)camSkier.GetData().LastTime;
			// Negative clock values are shown as 0. Seconds become milliseconds, so 12.345 becomes
			// 12345.
			time = Mathf.Max(time, 0f);
			((MobileHud)this).showPlayerTime(ModeGameRace.FormatRunningTime((int)(time * 1000f)), false);
		}
	}
	
	protected void prepareJump()
	{
		if (!HudSpeed.IsOn())
		{
			return;
		}
		if (jumpDistance < 0)
		{
			return;
		}
		// After landing, the hold timer counts down and only distances over 5 m are shown. When it
		// expires, jumpDistance goes back to -1 and nothing is shown until the next jump.
		if (jumpDistanceShowTime > 0f)
		{
			jumpDistanceShowTime -= deltaTime;
			if (jumpDistanceShowTime <= 0f)
			{
				jumpDistance = -1;
			}
			else if (jumpDistance > 5)
			{
				((MobileHud)this).showJump(jumpDistance + " m");
			}
		}
		else
		{
			// While in the air (timer at 0), the distance is read live from the camera skier every
			// frame.
			jumpDistance = (int)camSkier.GetJumpDistance();
			((MobileHud)this).showJump(jumpDistance + " m");
		}
	}
	
	protected void ShowTimeBombCountdown()
	{
		if (!messageIsRemainTime)
		{
			return;
		}
		float remainingTime = (float)camSkier.GetData().LastTime;
		// The countdown shows only in the last five seconds, 0 inclusive, and never during
		// STARTING or while the race world is not running.
		if (CurrentState != HudState.STARTING && raceMode.RaceWorld.IsRunning() && remainingTime >= 0f && remainingTime < 5f)
		{
			((MobileHud)this).showTimeBombMessage(remainingTime.ToString("0.0"));
		}
	}
	
	/// <summary>
	/// Leaves every timer stopped and messageIsRemainTime true, so the countdown can show again.
	/// </summary>
	private void ResetState()
	{
		CurrentState = HudState.UNINITIALIZED;
		focusShowTime = 0f;
		checkPointShowTime = 0f;
		startingShowTime = 0f;
		jumpDistanceShowTime = 0f;
		jumpDistance = -1;
		isOneSkierFinished = false;
		ForceInputViewUpdate = false;
		messageIsRemainTime = true;
	}
}
