using System;
using UnityEngine;
using Magic.Game.Common;
using Magic.Game.Common.User;
using Magic.Game.Common.Profile;

/// <summary>
/// The racing state used in mobile mode.
/// </summary>
public class StateGameMobileRaceRacing : StateGameRaceRacing
{
    /// <summary>
    /// The hud in mobile mode.
    /// </summary>
    public MobileHud mobileHud;

    /// <summary>
    /// Removes the control hint before the race is paused.
    /// </summary>
    protected override void PauseRace()
    {
        // The hint is found by type among the child nodes; it is removed only when present so the
        // pause state does not stack on top of it.
        if (this.ChildList.Exists(node => node is StateGameMobileRaceControlHint))
        {
            this.CloseState(State.FetchOrCreate<StateGameMobileRaceControlHint>());
        }
        base.PauseRace();
    }

    /// <summary>
    /// Shows the ski setups of the loaded ghosts.
    /// </summary>
    private void ShowGhostSkiSetups()
    {
        string text = string.Empty;
        bool addLineBreak = false;

        for (int index = 0; index < raceMode.RaceInfo.getSkierCount(); ++index)
        {
            global::Appearance.RaceInfo.SkierData skierData = raceMode.RaceInfo.readData(index);
            // In a single-ghost replay every entry is shown, even one whose first lap has no final
            // time; otherwise only ghosts that finished a lap.
            if (IsSingleGhostReplay != 0 || (skierData.data != null && skierData.data.FirstLap.finalTime != 0))
            {
                global::Appearance.RaceGhostData ghostData = skierData.data;
                if (ghostData != null && ghostData.Settings != null)
                {
                    string ski = ghostData.Settings.carve + "-" + ghostData.Settings.grip + "-" + ghostData.Settings.speed;
                    string control = ghostData.Settings.control;
                    if (!String.IsNullOrEmpty(control)) ski = ski + "-" + control;
                    string name = ghostData.SkiSetup.nick;
                    // A line break goes before every entry except the first, so the text never
                    // starts or ends with an empty line.
                    if (addLineBreak) text = text + "\n";
                    text = text + global::Utilities.Localizer.Translate("StateNotificationPopup.TextDesc.Decryptor").Replace("%name%", global::Utilities.Localizer.Translate(name)).Replace("%ski%", ski);
                    addLineBreak = true;
                }
            }
        }

        // Nothing is enqueued when no ghost qualified, so no empty popup appears.
        if (!String.IsNullOrEmpty(text))
        {
            StateNotificationPopup popup = State.FetchOrCreate<StateNotificationPopup>();
            StateNotificationPopup.NotificationData notification = new StateNotificationPopup.NotificationData();
            notification.Message = text;
            notification.IconPath = global::Utilities.Localizer.Translate("StateNotificationPopup.IconPath.Decryptor");
            popup.EnqueueNotification(notification);
        }
    }

    /// <summary>
    /// Called when the state is left.
    /// </summary>
    public override void OnExit()
    {
        base.OnExit();
    }

    /// <summary>
    /// Called when the state is loaded.
    /// </summary>
    public override void OnEnter()
    {
        base.OnEnter();
    }

    /// <summary>
    /// Called when state becomes actived.
    /// </summary>
    public override void OnStart()
    {
        base.OnStart();

        // Runs after the base has loaded the ghosts into RaceInfo, so the popup lists this race's
        // ghosts.
        ShowGhostSkiSetups();

        mobileHud = State.FetchOrCreate<Hud>() as MobileHud;

        global::RaceControls.ControlSchemeSelector liveControls = raceMode.LiveControls as global::RaceControls.ControlSchemeSelector;

        // Enable tilt when necessary.
        if (liveControls != null && liveControls.GetCameraTilt() && liveControls.GetCurrentScheme() is global::Game.TiltSteeringControl)
        {
            // Tilt is enabled only for a live race; a replay keeps the camera fixed even when tilt
            // steering is configured.
            MobileTiltCam tiltCam = raceMode.RaceWorld.CameraObject.GetComponentInChildren<MobileTiltCam>();
            if (tiltCam != null && !raceMode.IsReplay)
            {
                tiltCam.Enabled = true;
            }
        }

        // request control hint
        if (!raceMode.IsReplay)
        {
          this.PushState<StateGameMobileRaceControlHint>();
        }

        // Index 3 is the 1x entry of the list set up in InitReplaySpeeds, so the replay starts at
        // "1x".
        if (raceMode.IsReplay) {
            replaySpeedIndex = 3;
            mobileHud.showReplayFactor(replaySpeeds[replaySpeedIndex] + "x");
        }
  }

    /// <summary>
    /// Changes the replay speed unless the game is frozen.
    /// </summary>
    /// <param name="boost">True if the replay has to be sped up, False to slow it down.</param>
    protected override void ChangeReplaySpeed(bool boost)
    {
        // While time is frozen (pause), a speed change is ignored.
        if (Time.timeScale == 0f)
            return;
        
        base.ChangeReplaySpeed(boost);
    }

    /// <summary>
    /// Notifications sent by child controls.
    /// </summary>
    /// <param name="sender">The sender of the notification.</param>
    /// <param name="handled">If set to true, no one else will be notified about this notification.</param>
    public override void HandleEvent(object sender, ref bool handled)
    {
        base.HandleEvent(sender, ref handled);

        // Update the tilt camera when settings change.
        if (sender is StateGameMobileRaceControls.ControlsPopup && raceMode != null && raceMode.LiveControls != null)
        {
            global::RaceControls.ControlSchemeSelector liveControls = raceMode.LiveControls as global::RaceControls.ControlSchemeSelector;
            MobileTiltCam tiltCam = raceMode.RaceWorld.CameraObject.GetComponentInChildren<MobileTiltCam>();
            // Re-evaluated on every options event, so turning tilt steering or camera tilt off
            // also disables the camera.
            if (tiltCam != null && !raceMode.IsReplay)
            {
                bool isTiltCamEnabled = liveControls.GetCurrentScheme() is global::Game.TiltSteeringControl && liveControls.GetCameraTilt();
                tiltCam.Enabled = isTiltCamEnabled;
            }
        }
    }

    /// <summary>
    /// In a replay the HUD's speed buttons make it slower or faster.
    /// </summary>
    public override void UpdateOrdered()
    {
        base.UpdateOrdered();
        if (raceMode != null && raceMode.IsReplay && mobileHud != null && mobileHud.ReplaySpeed != null)
        {
            mobileHud.ReplaySpeed.Update();
            if (mobileHud.ReplaySpeed.FasterPressed || mobileHud.ReplaySpeed.SlowerPressed)
            {
                ChangeReplaySpeed(mobileHud.ReplaySpeed.FasterPressed);
            }
        }
    }

    /// <summary>
    /// Removes the control hint before the race starts.
    /// </summary>
    public override void StartRace()
    {
        // The hint must go before the base call sets the HUD to STARTING.
        if (this.ChildList.Exists(node => node is StateGameMobileRaceControlHint))
        {
            this.CloseState(State.FetchOrCreate<StateGameMobileRaceControlHint>());
        }
        base.StartRace();
    }
}
