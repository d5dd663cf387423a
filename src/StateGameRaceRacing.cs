using UnityEngine;
using System.Collections.Generic;
using Magic.Game.Common;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Reader;

/// <summary>
/// Base racing state for racing.
/// </summary>
public class StateGameRaceRacing : State
{
    /// <summary>
    /// For Multi-Ghost, If ReplaySingleGhost, Ignore loading all ghosts from current profile.
    /// </summary>
    public int IsSingleGhostReplay = 0;  // 0-no; 1-yes;2-ignore

    /// <summary>
    /// The player camera object that is parented to the start cam during the intro animation.
    /// </summary>
    private GameObject playerGo;

    /// <summary>
    /// True once the input has been released after entering the state.
    /// </summary>
    private bool wasInputReleased = false;

    /// <summary>
    /// User configuration.
    /// </summary>
    protected XmlGameUserConfig userConfig;

    /// <summary>
    /// Hud root game object.
    /// </summary>
    protected GameObject hudRoot;

    /// <summary>
    /// True if the finish camera may be selected.
    /// </summary>
    protected bool isFinishCameraAllowed;

    /// <summary>
    /// True once the finish has been triggered.
    /// </summary>
    protected bool isFinishTriggered;

    /// <summary>
    /// The remaining finish delay.
    /// </summary>
    protected float remainingTime;

    /// <summary>
    /// The current skier.
    /// </summary>
    public global::Cameras.SkierPhysic camSkier;

    /// <summary>
    /// The hud.
    /// </summary>
    protected Hud hud;

    /// <summary>
    /// The racing mode.
    /// </summary>
    protected ModeGameRace raceMode;

    /// <summary>
    /// Start cam object transform to be restored.
    /// </summary>
    private Transform startCamGoOriginalTransform;

    /// <summary>
    /// The skier status.
    /// </summary>
    private global::Cameras.SkierBase.SkierStatus skierStatus;

    /// <summary>
    /// The current replay speed index.
    /// </summary>
    protected int replaySpeedIndex;

    /// <summary>
    /// The replay speed settings.
    /// </summary>
    protected List<float> replaySpeeds;

    /// <summary>
    /// The replay speed.
    /// </summary>
    protected float GetReplaySpeed()
    {
        return replaySpeeds[replaySpeedIndex];
    }

    /// <summary>
    /// Start cam root object.
    /// </summary>
    private GameObject startCamRootGo;

    /// <summary>
    /// True once the race has been finished and the ranking requested.
    /// </summary>
    private bool isShowedRanking;

    /// <summary>
    /// Last write time of the offline profiles file.
    /// </summary>
    public long lastChangeTime;

    /// <summary>
    /// Polling counter for checkProfile; 9999 stops further polling, 0 restarts it after a ghost
    /// request.
    /// </summary>
    public int countCheck = 0;

    /// <summary>
    /// The skiers of the race.
    /// </summary>
    protected List<global::Cameras.SkierPhysic> skierEntries = new List<global::Cameras.SkierPhysic>();

    /// <summary>
    /// Called when a control node is added.
    /// </summary>
    public override void OnChildAttached(ControlNode node)
    {
        base.OnChildAttached(node);
        this.SetInputBlocked(false);
    }

    /// <summary>
    /// Called when the state is left.
    /// </summary>
    public override void OnExit()
    {
        // Built before base.OnExit and before raceMode is cleared, since it reads the live skier
        // and mode.
        global::Geometry.Gw.RaceResult result = BuildRaceResult();
        if (!raceMode.IsReplay)
        {
            global::a.PlayStatistics statistics = global::h.StatisticsHolder.GetStatistics() as global::a.PlayStatistics;
            statistics.GetTotals().setStats(result);
            // When the ranking was shown, saving is left to the finished state; otherwise the
            // result is saved here.
            if (!isShowedRanking)
            {
                State.FetchOrCreate<StateSaveGame>().SaveToDisk();
            }
        }

        base.OnExit();

        if (raceMode.RaceWorld != null && raceMode.RaceWorld.CameraObject != null)
        {
            MobileTiltCam tiltCam = raceMode.RaceWorld.CameraObject.GetComponentInChildren<MobileTiltCam>();
            if (tiltCam != null)
            {
                tiltCam.Enabled = false;
            }
        }

        // Reset on exit so the single-ghost replay flag only ever covers one run of this state.
        IsSingleGhostReplay = 0;
        remainingTime = 0f;
        camSkier = null;
        if (raceMode.StartBeepActive)
            raceMode.SoundScriptBeep.Stop();
        RestoreStartCamera();
        State.FetchOrCreate<Hud>().ResetControls();
        raceMode = null;
    }

    /// <summary>
    /// Called when the state is loaded.
    /// </summary>
    public override void OnEnter()
    {
        base.OnEnter();
        userConfig = (XmlGameUserConfig)State.FetchOrCreate<UserConfigManager>().Config;
        loadProfile();
    }

    private void showToast(string text)
    {
        StateToast stateToast = State.FetchOrCreate<StateToast>();
        if (stateToast.IsAttached())
        {
            stateToast.Close();
        }

        stateToast.Visiblity = 1.5F;
        ControlNode.Instance.AddChild(stateToast);
        stateToast.Text.Text = text;
    }

    /// <summary>
    /// Called when the state is about to become active.
    /// </summary>
    public override void OnStart()
    {
        isShowedRanking = false;
        wasInputReleased = false;
        // Restores 1x speed on every entry, since replay speed may have been changed earlier.
        InitReplaySpeeds();

        raceMode = State.FetchOrCreate<ModeGameRace>();
        hud = State.FetchOrCreate<Hud>();
        // The ghosts are read anew for each run.
        raceMode.RaceInfo.skierDataList.Clear();

        // Counted down only once the skier has reached a finished status; GetFinishDelay gives one
        // second.
        remainingTime = GetFinishDelay();

        isFinishCameraAllowed = !(raceMode.RaceWorld.FinishCurves.GetCurve(0) == null);

        this.SetInputBlocked(false);

        // Set up game state
        this.SetGuiLayout(GuiReader.ReadRoot(this, "StateGameRaceRacing"));
        skierStatus = global::Cameras.SkierBase.SkierStatus.UNINITIALIZED;
        raceMode.SetGameSpeed(1f);  // Set speed to 1

        raceMode.StartBeepActive = false;

        if (raceMode.SoundScriptBeep != null)
        {
            SoundGroupPair volume = userConfig.SoundVolumes.Find(delegate(SoundGroupPair pair)
            {
                return pair.Id == "STARTBEEP";
            });
            // The beep is played only when the volume is missing or exactly 1.0; any other value
            // silences it.
            if (volume == null || volume.Value == 1.0f)
            {
                raceMode.StartBeepActive = true;
            }
        }
        raceMode.SetPaused(false);

        // Load ghost information for skiers
        string trackArenaName = raceMode.CurrentTrackName;
        Weather weather = raceMode.CurrentWeather;
        GameMode gameMode = raceMode.CurrentGameMode;

        if (!raceMode.IsReplay)
        {
            bool noGhostFound;
            XmlGameOfflineProfile.GhostDataPair trainingGhost = XmlGameOfflineProfile.GetTrainingGhostForRacing(trackArenaName, weather, gameMode, out noGhostFound);
            if (trainingGhost != null)
            {
                global::Appearance.RaceInfo.SkierData ghostSkier = new global::Appearance.RaceInfo.SkierData(trainingGhost.Data, -1, false);
                if (ghostSkier.data != null)
                {
                    // Only version 5 training ghosts are raced against; other versions get a toast
                    // instead.
                    if (ghostSkier.data.Version == 5)
                    {
                        this.raceMode.RaceInfo.addData(ghostSkier);
                    }
                    else
                    {
                        showToast(global::Utilities.Localizer.Translate("StateGameRaceRacing.WrongVersion"));
                    }
                }
            }
        }

        if (State.FetchOrCreate<OfflineProfileManager>().isMultiGhost)
        {
            if (!raceMode.IsReplay || IsSingleGhostReplay == 1)
            {
                // Turning 1 into 2 means a later entry with the same flag loads no profile ghosts
                // again.
                if (IsSingleGhostReplay == 1) { IsSingleGhostReplay = 2; }  //ignore loading all ghosts from current profile during ghost replay
                XmlGameOfflineProfile ghostChiefAnalystProfile = (XmlGameOfflineProfile)State.FetchOrCreate<OfflineProfileManager>().FindProfile("CHIEFANALYSTPROFIL");
                if (ghostChiefAnalystProfile != null)
                {
                    for (int index = 0; index < ghostChiefAnalystProfile.TrainingGhosts.Count; ++index)
                    {
                        XmlGameOfflineProfile.GhostDataPair pair = ghostChiefAnalystProfile.TrainingGhosts[index];
                        if (pair.Track == trackArenaName && pair.Weather == weather && pair.GameMode == gameMode)
                        {
                            string ghostData = pair.Data;
                            global::Appearance.RaceInfo.SkierData ghostSkier = new global::Appearance.RaceInfo.SkierData(ghostData, -1, false);
                            // Version 2 or higher is accepted here, unlike the stricter check on
                            // the training ghost; a ghost that does not load is skipped.
                            if (ghostSkier.data != null && ghostSkier.data.Version >= 2)
                            {
                                this.raceMode.RaceInfo.addData(ghostSkier);
                            }
                        }
                    }
                }
            }
        }
        raceMode.RaceWorld.SetCameraLocked(true);
        this.raceMode.SetShowGhostLine(this.userConfig.ShowGhostLine);
        // Ghosts always show in a replay; in a live race only when the ghost or ghost line option
        // is set.
        this.raceMode.SetShowGhosts(!this.raceMode.IsReplay && !this.userConfig.ShowGhost && !this.userConfig.ShowGhostLine ? false : true);
        this.raceMode.CreateSkiers();
        this.playerGo = this.raceMode.RaceWorld.CameraObject;
        if (this.raceMode.IsReplay)
        {
            this.raceMode.RaceWorld.TrySetCameraType(global::Cameras.CameraRig.CameraType.CAM_REPLAY);
        }
        else
        {
            this.startCamRootGo = GameObject.Find("StartCam");
            if (!(this.startCamRootGo == null))
            {
                // The original parent is stored so RestoreStartCamera can put the camera back
                // after the intro.
                this.startCamGoOriginalTransform = this.playerGo.transform.parent;
                this.playerGo.transform.parent = this.startCamRootGo.transform;
                this.playerGo.transform.localPosition = Vector3.zero;
                this.playerGo.transform.localRotation = Quaternion.identity;
                this.playerGo.transform.localScale = Vector3.one;
                // The world's camera is turned off while the start cam animation drives the view.
                this.raceMode.RaceWorld.SetCameraLocked(false);
                this.startCamRootGo.GetComponent<Animation>().Play();
            }
        }
        this.camSkier = this.raceMode.RaceWorld.getCamSkier();
        this.PushState<Hud>().SetState(Hud.HudState.BEFORE_STARTING);
        if (this.raceMode.StartBeepActive)
            this.raceMode.SoundScriptBeep.Play();
        this.isFinishTriggered = false;
    }

    /// <summary>
    /// Loads the player profile and requests a new training ghost from the server when due.
    /// </summary>
    public void loadProfile()
    {
        if (!State.FetchOrCreate<ModeGameRace>().IsReplay)
        {
            State.FetchOrCreate<OfflineProfileManager>().Load();
            lastChangeTime = readProfileTime();
            float nextGhostLoad = State.FetchOrCreate<ModeGameRace>().nextGhostLoad;
            // A ghost is requested at most once every 60 seconds of real time; the delay is set
            // before the request.
            if (!(nextGhostLoad > global::Utilities.AppGlobals.RealtimeSinceStartup()))
            {
                string data = userConfig.GhostAutoChange;
                if (!string.IsNullOrEmpty(data) && State.FetchOrCreate<ModeGameRace>().credit3TC == 0L)
                {
                    State.FetchOrCreate<ModeGameRace>().nextGhostLoad = global::Utilities.AppGlobals.RealtimeSinceStartup() + 60f;
                    global::Game.RaceKey raceKey = State.FetchOrCreate<ModeGameRace>().GetSki();
                    bool noGhostFound;
                    XmlGameOfflineProfile.GhostDataPair trainingGhost = XmlGameOfflineProfile.GetTrainingGhostForRacing(raceKey.track, raceKey.weather, raceKey.gameMode, out noGhostFound);
                    int ghostTime = trainingGhost != null ? trainingGhost.Time : 0;
                    // Without a stored password no request is sent and countCheck becomes 9999, so
                    // no profile polling follows.
                    if (!string.IsNullOrEmpty(PlayerPrefs.GetString("password", null)))
                    {
                        string nickname = State.FetchOrCreate<ProfileManager>().CurrentProfile.Player.Nickname;
                        MyStateGhostDownload ghostDownload = State.FetchOrCreate<MyStateGhostDownload>();
                        ghostDownload.url = userConfig.ServerURL;
                        ghostDownload.nick = nickname;
                        // The message is colon-separated: auto-change value, race key, nickname,
                        // current ghost time, auto nick and auto time; a ghost time of 0 means
                        // none.
                        data += ":";
                        data = data + raceKey.ToMessage() + ":";
                        data = data + nickname + ":";
                        data = data + ghostTime + ":";
                        data = data + userConfig.GhostAutoNick + ":";
                        data = data + userConfig.GhostAutoTime;
                        ghostDownload.data = data;
                        ghostDownload.MyStateGhostDownloadCallback = ghostDownloadResult;
                        this.PushState<MyStateGhostDownload>();
                        countCheck = 0;
                        return;
                    }
                }
            }
        }
        countCheck = 9999;
    }

    /// <summary>
    /// Stores the downloaded training ghost in the current profile.
    /// </summary>
    /// <param name="result">The server answer: time and ghost data separated by '|'.</param>
    public void ghostDownloadResult(string result)
    {
        if (!string.IsNullOrEmpty(result))
        {
            XmlGameOfflineProfile profile = (XmlGameOfflineProfile)State.FetchOrCreate<OfflineProfileManager>().CurrentProfile;
            global::Game.RaceKey raceKey = State.FetchOrCreate<ModeGameRace>().GetSki();
            // The answer is expected as "time|data"; one without a '|' or with a time that is not
            // a whole number is dropped.
            string[] parts = result.Split('|');
            int time;
            if (parts.Length >= 2 && int.TryParse(parts[0], out time))
            {
                XmlGameOfflineProfile.GhostDataPair pair = new XmlGameOfflineProfile.GhostDataPair();
                pair.Data = parts[1];
                pair.Track = raceKey.track;
                pair.Weather = raceKey.weather;
                pair.GameMode = raceKey.gameMode;
                pair.Time = time;
                profile.SetTrainingGhost(pair);
            }
        }
        // The profile is saved even for an empty answer.
        State.FetchOrCreate<OfflineProfileManager>().save();
    }

    public void checkProfile()
    {
        // Compares the file time only on every fourth call; e.g. calls 4, 8, 12; after 125 calls
        // polling stops by setting 9999.
        countCheck += 1;
        if (countCheck % 4 != 0) {
            if (countCheck >= 125 ) countCheck = 9999;
            return;
        }
        // A changed write time means the downloaded ghost was stored, so the profile is reloaded
        // once and polling ends.
        if (lastChangeTime != readProfileTime()) {
            countCheck = 9999;
            State.FetchOrCreate<OfflineProfileManager>().Load();
        }
    }

    public long readProfileTime() {
        string profilePath = global::Utilities.AppGlobals.DataDirectory() + "/OfflineProfiles.xml";
        return new System.IO.FileInfo(profilePath).LastWriteTime.Ticks;
    }

    public void PlayTrackMusic()
    {
        GameObject soundTrackObj = UnityEngine.GameObject.FindWithTag("TrackMusic");
            if (soundTrackObj != null)
            {
                ScriptSoundGroup music = soundTrackObj.GetComponent<ScriptSoundGroup>();
                if (music != null)
                    music.Play();
            }

    } 

    public override void HandleEvent(object sender, ref bool handled)
    {
        base.HandleEvent(sender, ref handled);
        if (sender is global::Utilities.PauseRequestEvent)
        {
            PauseIfRunning();
        }
    }

    /// <summary>
    /// Updates the race state.
    /// </summary>
    public override void UpdateOrdered()
    {
        base.UpdateOrdered();

        if (raceMode == null || raceMode.RaceWorld == null) return;

        // The race can only start after input has once been released, so a held button from the
        // menu does not start it.
        if (!wasInputReleased && !global::Splines.GameStateFlags.PointerHeld())
        {
            wasInputReleased = true;
        }

        // A paused race does not use up the finish delay.
        float timePassed = raceMode.IsPaused ? 0f : Time.deltaTime;

        if (!raceMode.RaceWorld.IsRunning())
        {
            if (this.startCamRootGo != null)
            {
                if (!startCamRootGo.GetComponent<Animation>().isPlaying)
                {
                    RestoreStartCamera();
                }
            }

            // While waiting for input the start cam keeps playing; a replay starts without
            // waiting.
            if (raceMode.IsPaused || (!IsRaceReady() && !raceMode.IsReplay))
            {
                return;
            }

            RestoreStartCamera();

            StartRace();
        }

        ProcessRaceEvents();

        if (raceMode == null) {
            return;
        }

        if (this.camSkier == null)
        return;


        global::Cameras.SkierBase.SkierStatus result = this.camSkier.GetStatus();
        // True only on the update where the status changed, so camera switches run once per
        // status.
        bool statusChanged = this.skierStatus != result;

        switch (result)
        {
            case global::Cameras.SkierBase.SkierStatus.STARTING:
                if (!statusChanged)
                {
                    break;
                }
                if (!raceMode.IsReplay)
                {
                    if (raceMode.CurrentGameMode == Magic.Game.Common.User.GameMode.MINIMODE_EXTREME)
                    {
                        raceMode.RaceWorld.TrySetCameraType(global::Cameras.CameraRig.CameraType.CAM_FIRST_PERSON);
                        hud.setExtremeMode();
                        hud.ForceInputViewUpdate = true;
                    }
                    else
                    {
                        raceMode.RaceWorld.TrySetCameraType(!userConfig.FirstPerson ? global::Cameras.CameraRig.CameraType.CAM_THIRD_PERSON : global::Cameras.CameraRig.CameraType.CAM_FIRST_PERSON);
                    }
                    break;
                }
                raceMode.RaceWorld.TrySetCameraType((global::Cameras.CameraRig.CameraType)userConfig.ReplayCameraMode);
                break;

            case global::Cameras.SkierBase.SkierStatus.FINISHED:
            case global::Cameras.SkierBase.SkierStatus.FINISHANIMATION:
            case global::Cameras.SkierBase.SkierStatus.FINISHEDCRASH:
                // FINISHANIMATION and the statuses after it get the finish camera even when it is
                // not allowed in general.
                if (isFinishCameraAllowed || result >= global::Cameras.SkierBase.SkierStatus.FINISHANIMATION)
                {
                    if (statusChanged)
                    {
                        // Falls back to third person when the replay camera cannot be selected.
                        if (!this.raceMode.RaceWorld.TrySetCameraType(global::Cameras.CameraRig.CameraType.CAM_REPLAY))
                        {
                            this.raceMode.RaceWorld.TrySetCameraType(global::Cameras.CameraRig.CameraType.CAM_THIRD_PERSON);
                        }
                        this.raceMode.SetGameSpeed(1f);
                    }
                }
                this.remainingTime -= timePassed;
                if (this.remainingTime <= 0f && !this.isFinishTriggered)
                {
                    TriggerFinish();
                }
                break;
        }
        this.skierStatus = result;
    }

    /// <summary>
    /// Computes and creates a ranking for the skiers at race.
    /// </summary>
    protected virtual global::Geometry.Gw.RaceResult BuildRaceResult()
    {
        if (this.camSkier == null || this.raceMode == null || this.raceMode.RaceWorld == null || this.camSkier.GetStatus() == global::Cameras.SkierBase.SkierStatus.BEFORE_START)
        {
            return null;
        }

        global::Appearance.RaceGhostData data = this.raceMode.RaceWorld.getLiveSkier().Race;
        int trackId = raceMode.CurrentTrackId;
        int weather = (int)raceMode.CurrentWeather;
        GameMode gameMode = raceMode.CurrentGameMode;
        float liveTimeSeconds = (float)this.raceMode.RaceWorld.GetRaceClock().SimulatedTime();

        // The live clock is used, in milliseconds, when no overall time is recorded; e.g. 63.2 s
        // gives 63200; a positive final lap total replaces both.
        int time = data.OverallTime <= 0 ? (int)(liveTimeSeconds * 1000f) : data.OverallTime;

        int finalTime = data.TotalFinalTime();

        if (finalTime > 0)
            time = finalTime;

        int rank = data.TotalDistance();
        int isMainSkier = 1;
        int isCollediTank = data.AllLapsFinished() ? 1 : 0;
        int isPenalty = 0;
        int boostTime = data.TotalCrashes();
        int bonustime = data.MaxSpeed();
        int itemCode = data.MaxJumpDistance();

        int replay = 0;
        if (raceMode.IsReplay)
        {
            replay = 1;
        }

        global::Geometry.Gw.RaceResult raceResult = State.FetchOrCreate<AdManagerIga>().GetInstance().GetRaceTracker().CreateRaceResult(trackId, -1, weather, gameMode, Magic.Game.Common.User.RaceType.TRAINING, time, rank, isMainSkier, isCollediTank, isPenalty, bonustime, itemCode, boostTime, replay);

        return raceResult;
    }

    /// <summary>
    /// Updates the speed of the replay
    /// </summary>
    /// <param name="boost">True is replay has to be sped up, false to slow it down</param>
    protected virtual void ChangeReplaySpeed(bool boost)
    {
        // Clamped to the list bounds, so repeated presses stop at 0.125x or 8x.
        replaySpeedIndex += boost ? 1 : -1;
        replaySpeedIndex = replaySpeedIndex >= 0 ? replaySpeedIndex : 0;
        replaySpeedIndex = replaySpeedIndex < replaySpeeds.Count ? replaySpeedIndex : replaySpeeds.Count - 1;

        ((StateGameMobileRaceRacing)this).mobileHud.showReplayFactor(replaySpeeds[replaySpeedIndex] + "x");

        raceMode.SetGameSpeed(replaySpeeds[replaySpeedIndex]);
    }

    /// <summary>
    /// Can the race be paused?
    /// </summary>
    /// <returns></returns>
    protected virtual bool CanPauseRace()
    {
        return true;
    }

    /// <summary>
    /// Returns the base finish delay.
    /// </summary>
    /// <returns></returns>
    protected virtual float GetFinishDelay()
    {
        return 1f;
    }

    /// <summary>
    /// Finishes the race and switches to the finished state.
    /// </summary>
    protected virtual void FinishRace()
    {
        global::Appearance.RaceInfo raceInfo = this.raceMode.RaceInfo;
        global::Appearance.RaceGhostData ghost = null;

        // The first skier that is not the main one is passed to the ranking as the training ghost,
        // or null if there is none.
        for (int i = 0; i < raceInfo.getSkierCount(); ++i)
        {
            global::Appearance.RaceInfo.SkierData data = raceInfo.readData(i);
            if (!data.isMain)
            {
                ghost = data.data;
                break;
            }
        }

        State.FetchOrCreate<StateGameRaceRanking>().GhostDataTraining = ghost;
        // Marked before leaving so OnExit skips saving the game.
        isShowedRanking = true;
        State.FetchOrCreate<StateGameRaceFinished>().IsSingleGhostReplay = this.IsSingleGhostReplay;
        this.SwitchState(State.FetchOrCreate<StateGameRaceFinished>());
    }

    /// <summary>
    /// Shows pause state.
    /// </summary>
    protected virtual void PauseRace()
    {
        // From FINISHED on the race cannot be paused.
        if (this.camSkier != null && this.camSkier.GetStatus() >= global::Cameras.SkierBase.SkierStatus.FINISHED)
            return;

        // Turned off before the pause state opens; OnChildAttached turns it on again.
        this.SetInputBlocked(true);
        this.PushState<StateGameRacePaused>();
    }

    /// <summary>
    /// Restart state.
    /// </summary>
    protected void OpenRestart()
    {
        this.SwitchState(State.FetchOrCreate<StateGameRaceRestart>());
    }

    /// <summary>
    /// Apply the default replay speed
    /// </summary>
    protected virtual void InitReplaySpeeds()
    {
        this.replaySpeeds = new List<float>()
        {
            0.125f,
            0.25f,
            0.5f,
            1f,
            2f,
            4f,
            8f
        };

        replaySpeedIndex = 3;
    }

    /// <summary>
    /// Pauses the race if it is running.
    /// </summary>
    protected virtual void PauseIfRunning()
    {
        if (!this.raceMode.IsPaused)
            this.PauseRace();
    }

    /// <summary>
    /// If the application is paused, the racing must be paused
    /// </summary>
    public void OnApplicationPause()
    {
        // Only acts while this state is active.
        if (!this.IsAttached())
            return;

        if (this.raceMode != null && !this.raceMode.IsPaused)
            this.PauseRace();
    }

    /// <summary>
    /// Vibrate the device if vibration is not disabled.
    /// </summary>
    protected void Vibrate()
    {
        if (userConfig.Vibration)
            global::Splines.VibrationService.Vibrate();
    }

    /// <summary>
    /// Switch to the ranking state.
    /// </summary>
    protected void TriggerFinish()
    {
        // Set before FinishRace so later updates cannot finish twice while the state changes.
        isFinishTriggered = true;

        FinishRace();
    }

    /// <summary>
    /// Checks the events to be shown for camera skier.
    /// </summary>
    protected void ProcessRaceEvents()
    {
        global::Cameras.SkierPhysic cameraSkier = this.raceMode.RaceWorld.getCamSkier();

        var events = cameraSkier.GetData().PassEvents;
        // Events are taken from the front in order; the raceMode check stops the loop if a handler
        // ended the state.
        while (events.Count > 0 && this.raceMode != null)
        {
            global::Game.RaceEvent eventData = events[0];

            events.RemoveAt(0);

            global::Utilities.AppGlobals.LogCategory(LogCat.GAMEPLAY, "Event: " + eventData);

            if (eventData is global::Game.EventCheckPoint)
            {
                State.FetchOrCreate<Hud>().OnCheckPoint(eventData as global::Game.EventCheckPoint);
            }
            else if (eventData is global::Game.EventJump)
            {
                State.FetchOrCreate<Hud>().OnJump(eventData as global::Game.EventJump);
            }
            else if (eventData is global::Game.EventVibrate)
            {
                Vibrate();
            }
            else if (eventData is global::Game.EventAddBonusTime)
            {
                State.FetchOrCreate<Hud>().OnBonusTime(eventData as global::Game.EventAddBonusTime);
            }
        }
    }

    /// <summary>
    /// Returns a value that indicates whether the race is ready to start, based on input and keys state.
    /// </summary>
    /// <returns></returns>
    protected virtual bool IsRaceReady()
    {
        return wasInputReleased && global::Splines.GameStateFlags.PointerHeld() && !Input.GetKey(KeyCode.Escape);
    }

    /// <summary>
    /// Displays the race start hud and starts the race.
    /// </summary>
    public virtual void StartRace()
    {
        if (!raceMode.IsReplay)
        {
            userConfig.ShowControlHint = false;
        }

        State.FetchOrCreate<Hud>().SetState(Hud.HudState.STARTING);
        raceMode.RaceWorld.StartSkiers();
    }

    /// <summary>
    /// Removes the start camera.
    /// </summary>
    protected void RestoreStartCamera()
    {
        if (this.startCamRootGo != null)
        {
            this.startCamRootGo.GetComponent<Animation>().Stop();

            //player camera restore
            if (this.playerGo.transform.parent != this.startCamGoOriginalTransform)
            {
                this.playerGo.transform.parent = this.startCamGoOriginalTransform;
                this.playerGo.transform.localPosition = Vector3.zero;
                this.playerGo.transform.localRotation = Quaternion.identity;
                this.playerGo.transform.localScale = Vector3.one;
            }

            this.raceMode.RaceWorld.SetCameraLocked(true);

            // Cleared so later calls from UpdateOrdered and OnExit do nothing.
            this.startCamRootGo = null;
        }
    }
}
