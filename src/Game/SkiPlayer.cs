/*
 * Tracks one skier's progress down a gated course for gameplay and race recording. On each step,
 * Update tests the skier against the current gate in Flags. It counts passes and marks crashes and
 * misses, and while Running it counts down a delayed restart a little behind a missed gate.
 * ProcessCheckpoints then arms and passes checkpoints and reports jumps into PassEvents, writing
 * interpolated millisecond times and the final time to the lap record. Crashes come from gate
 * contacts in a two-gate window or from the alpha of CrashMap, and the input fields are replayed
 * from the lap's recorded key events. Create picks a subclass per game mode, CreateWithData and
 * SetSkierPhysics must supply the clock, race record and physics before use, and SaveState copies
 * progress out and back.
 */
using Game;
using Utilities;
using f;
using Geometry;
using Magic.Game.Common.User;
using UnityEngine;
using Appearance;
using Cameras;
using J;
using System.Collections.Generic;

namespace Game
{
    public class SkiPlayer
    {
        public enum StatusKind
        {
            Unknown,
            Normal
        }

        public enum RunState
        {
            Idle,
            Running
        }

        protected const int FlagLookahead = 10;

        /// <summary>
        /// Distance ahead of a checkpoint at which TryArmCheckpoint sends its arm event: a
        /// checkpoint at 1500 is armed once the track distance reaches 1400.
        /// </summary>
        protected const int ArmDistance = 100;

        /// <summary>
        /// Entries are compared with skierPhysics.TrackDistance(), so each is a position along the
        /// track. They are taken in list order, and passing the last one finishes the run.
        /// </summary>
        public List<double> CheckpointTimes;

        /// <summary>
        /// Sampled at the skier's position by CheckCrashMap; a missing sample or an alpha below
        /// crashLimit counts as a crash.
        /// </summary>
        public FeatureMap CrashMap;

        /// <summary>
        /// Checkpoint pass, checkpoint arm and jump events, appended in the order they occur.
        /// </summary>
        public List<RaceEvent> PassEvents = new List<RaceEvent>();

        /// <summary>
        /// Set on finish: 0 when a best time existed and this run's total was slower, 1 otherwise
        /// (no best time, or an equal or faster total).
        /// </summary>
        public int FinishStatus;

        public List<Splines.SplineCurve> ZoneList;

        /// <summary>
        /// Gates in course order; each Spacing is compared with the track distance, and flagIndex
        /// and flagWindowIndex index into this list.
        /// </summary>
        public List<Gate> Flags;

        public double SpeedFactor = 1.0;

        public RaceKey Tuning = new RaceKey();

        public Vector3D InitialDirection = Vector3D.Zero;

        /// <summary>
        /// Read by GetScoreValue at the skier's position.
        /// </summary>
        public FeatureMap ScoreMap;

        /// <summary>
        /// This and the following input fields are set by ReadKeyEvents from recorded key events
        /// and cleared by ResetKeyState; notUsed is only copied by SaveState.
        /// </summary>
        public int actionArcade;

        public int sprungDruecken;

        public int notUsed;

        public int linksRechts;

        public int linksRechtsDigital;

        public int hockeBremse;

        /// <summary>
        /// Physics time captured at the end of every Update by SampleTime.
        /// </summary>
        public double LastTime;

        /// <summary>
        /// Follows ChangeState: 2.2 while Running, 0 otherwise.
        /// </summary>
        public double GetPositionOffset()
        {
            return positionOffset;
        }

        protected void SetPositionOffset(double value)
        {
            positionOffset = value;
        }

        public bool IsCrashed()
        {
            return crashed;
        }

        protected void SetCrashed(bool value)
        {
            crashed = value;
        }

        public int GetCheckpointIndex()
        {
            return checkpointIndex;
        }

        /// <summary>
        /// Only valid while checkpointIndex is below CheckpointTimes.Count; once the finish is
        /// passed the index equals Count.
        /// </summary>
        public double GetCheckpointTime()
        {
            return CheckpointTimes[checkpointIndex];
        }

        public int GetFlagIndex()
        {
            return flagIndex;
        }

        public int GetNextStartIndex()
        {
            return nextStartIndex;
        }

        public bool IsFlagBlocked()
        {
            return flagBlocked;
        }

        protected void SetFlagBlocked(bool value)
        {
            flagBlocked = value;
        }

        public bool IsFlagHeld()
        {
            return flagHeld;
        }

        protected void SetFlagHeld(bool value)
        {
            flagHeld = value;
        }

        public bool IsMissedLeft()
        {
            return missedLeft;
        }

        protected void SetMissedLeft(bool value)
        {
            missedLeft = value;
        }

        public bool IsMissedFlag()
        {
            return missedFlag;
        }

        protected void SetMissedFlag(bool value)
        {
            missedFlag = value;
        }

        public bool IsCrossedFlag()
        {
            return crossedFlag;
        }

        protected void SetCrossedFlag(bool value)
        {
            crossedFlag = value;
        }

        public int GetFlagsPassed()
        {
            return flagsPassed;
        }

        protected void SetFlagsPassed(int value)
        {
            flagsPassed = value;
        }

        public bool IsAttemptReset()
        {
            return attemptReset;
        }

        protected void SetAttemptReset(bool value)
        {
            attemptReset = value;
        }

        public RunState GetCurrentState()
        {
            return currentState;
        }

        /// <summary>
        /// Goes through ChangeState so positionOffset follows the new state.
        /// </summary>
        public void SetCurrentState(RunState value)
        {
            ChangeState(value);
        }

        public bool IsStarted()
        {
            return started;
        }

        protected void SetStarted(bool value)
        {
            started = value;
        }

        /// <summary>
        /// The base rule checks only gate contacts; CheckCrashMap is a separate test.
        /// </summary>
        public virtual bool CheckCrash()
        {
            return CheckFlagWindowCrash();
        }

        public bool CheckCrashMap()
        {
            if (CrashMap != null)
            {
                Color color;
                bool found = CrashMap.TryGetFeature(skierPhysics.GetPosition(), out color, false);
                // A missing sample counts as a crash, as does an alpha below crashLimit; with the
                // default limit of 1.0 only a fully opaque sample avoids one. The method sets
                // crashed but never clears it.
                if (!found || !(color.a >= crashLimit))
                {
                    // Logged only while no crash timer runs, so a crashing skier does not flood the
                    // trace every frame.
                    if (!skierPhysics.IsCrashTimerRunning())
                    {
                        AppGlobals.TraceCategory(LogCat.PHYSICS, "CrashMap value: " + color.a + " limit: " + crashLimit + " worked: " + found, null);
                    }
                    SetCrashed(true);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Handles the pause after a missed gate. The first call after a miss records a restart
        /// point 20 units behind the skier and starts a countdown of 1.0, which later calls reduce
        /// by timeline.StepDuration(). Example: a miss at distance 350 restarts at 330. While the
        /// countdown runs, Update skips gate checks, and TakeSavedPosition can claim the pending
        /// restart instead.
        /// </summary>
        protected virtual void UpdateDelayedRestore()
        {
            if (IsMissedFlag() && remainingDelay <= 0.0)
            {
                restorePosition = skierPhysics.TrackDistance() - 20.0;
                remainingDelay = 1.0;
                // CheckCurrentFlag already moved past the missed gate; stepping back makes that
                // gate current again, so it has to be passed after the restart.
                flagIndex--;
            }
            if (remainingDelay > 0.0)
            {
                double delta = timeline.StepDuration();
                remainingDelay -= delta;
                // The restart happens on the step the countdown first reaches zero or below, and
                // is skipped once MarkKeepPosition has been called.
                if (remainingDelay <= 0.0 && !keepPosition)
                {
                    skierPhysics.BeginRace(restorePosition);
                }
            }
        }

        /// <summary>
        /// Fastest positive finalTime in raceRecord, in the same milliseconds TryPassCheckpoint
        /// writes, or 0 when there is none; 0 makes FinishStatus 1.
        /// </summary>
        protected int bestFinishTime;

        /// <summary>
        /// Turns off CheckFlagWindowCrash and makes CheckCurrentFlag pass false instead of true as
        /// the second argument of TestCrossing.
        /// </summary>
        protected bool crashDisabled;

        /// <summary>
        /// Limits ComputeBestTime to the first InitializeRun of this object.
        /// </summary>
        protected bool initialized;

        private double restorePosition;

        /// <summary>
        /// Positive while a restart is pending; Update suppresses gate checks then.
        /// TakeSavedPosition, or the countdown ending, brings it to zero or below.
        /// </summary>
        private double remainingDelay;

        /// <summary>
        /// Next checkpoint to pass; equals CheckpointTimes.Count after the finish.
        /// </summary>
        protected int checkpointIndex;

        /// <summary>
        /// Current gate in Flags; advanced on a pass or a miss, and stepped back by
        /// UpdateDelayedRestore after a miss.
        /// </summary>
        protected int flagIndex;

        /// <summary>
        /// Set by MarkKeepPosition and not cleared anywhere in this class; it suppresses the
        /// BeginRace call when a restart countdown ends.
        /// </summary>
        protected bool keepPosition;

        protected J.RaceClock timeline;

        protected Appearance.RaceInfo raceRecord;

        protected Cameras.SkierPhysic skierPhysics;

        protected RunState currentState = RunState.Idle;

        private double positionOffset;

        private bool crashed;

        /// <summary>
        /// CrashMap alpha threshold: samples below this count as crashes.
        /// </summary>
        protected double crashLimit = 1.0;

        /// <summary>
        /// First gate of the two-gate crash window, kept between calls so the search in
        /// CheckFlagWindowCrash only walks from the last position.
        /// </summary>
        protected int flagWindowIndex;

        /// <summary>
        /// Next checkpoint to arm; runs ahead of checkpointIndex.
        /// </summary>
        protected int nextStartIndex;

        private bool flagBlocked;

        private bool flagHeld;

        private bool missedLeft;

        private bool missedFlag;

        private bool crossedFlag;

        private int flagsPassed;

        private bool attemptReset;

        private bool started;

        /// <summary>
        /// Maps the mode to a player type: MINIMODE_EXTREMEICE gives ReactionTimeMode,
        /// MINIMODE_ROWDY ContinuousMode, MINIMODE_TIMEATTACK a TimeAttackMode with the name, and
        /// any other mode the base class.
        /// </summary>
        public static SkiPlayer Create(GameMode mode, string name, Splines.SplineCurve curve)
        {
            if (mode != GameMode.MINIMODE_EXTREMEICE)
            {
                if (mode != GameMode.MINIMODE_ROWDY)
                {
                    if (mode != GameMode.MINIMODE_TIMEATTACK)
                    {
                        return new SkiPlayer();
                    }
                    return new TimeAttackMode(name);
                }
                else
                {
                    return new ContinuousMode();
                }
            }
            else
            {
                return new ReactionTimeMode();
            }
        }

        /// <summary>
        /// Fills in the clock, race record and crash setting before OnInitialized, so a subclass
        /// hook sees them; the physics object still has to be supplied through SetSkierPhysics.
        /// </summary>
        public static SkiPlayer CreateWithData(GameMode mode, J.RaceClock clock, Appearance.RaceInfo raceInfo, bool disableCrash, string name, Splines.SplineCurve curve)
        {
            SkiPlayer player = SkiPlayer.Create(mode, name, curve);
            player.timeline = clock;
            player.raceRecord = raceInfo;
            player.crashDisabled = disableCrash;
            player.OnInitialized();
            return player;
        }

        public virtual SaveState CreateSaveState()
        {
            return new SaveState();
        }

        public virtual StatusKind GetStatusKind()
        {
            return StatusKind.Normal;
        }

        public void MarkKeepPosition()
        {
            keepPosition = true;
        }

        public void ResetState()
        {
        }

        public virtual void OnStart()
        {
        }

        /// <summary>
        /// Prepares a new attempt by clearing per-attempt flags and reading this frame's key
        /// events. The indices, flagsPassed, the crash window and any pending restart are left as
        /// they are.
        /// </summary>
        public virtual void InitializeRun()
        {
            // The best time is computed once per object, on the first call, and raceRecord must be
            // set by then.
            if (!initialized)
            {
                initialized = true;
                ComputeBestTime();
            }
            SetCrashed(false);
            SetMissedFlag(false);
            SetMissedLeft(false);
            SetCrossedFlag(false);
            SetFlagHeld(false);
            SetAttemptReset(false);
            SetStarted(false);
            // Loads input recorded for the current physics frame so the first step already sees
            // it.
            ReadKeyEvents();
        }

        /// <summary>
        /// Example: final times 0, 62000 and 58000 give 58000; if every time is zero or negative,
        /// bestFinishTime stays 0. Only raceData[0] of each skier is read.
        /// </summary>
        protected virtual void ComputeBestTime()
        {
            bestFinishTime = 0;
            int bestTime = int.MaxValue;
            foreach (Appearance.RaceInfo.SkierData skierData in raceRecord.skierDataList)
            {
                int finalTime = skierData.data.raceData[0].finalTime;
                if (finalTime > 0 && finalTime < bestTime)
                {
                    bestTime = finalTime;
                }
            }
            if (bestTime < int.MaxValue)
            {
                bestFinishTime = bestTime;
            }
        }

        /// <summary>
        /// Returns the alpha at the skier's position, or -1 when there is no score map or no sample
        /// there.
        /// </summary>
        public virtual double GetScoreValue()
        {
            if (ScoreMap == null)
            {
                return -1.0;
            }
            Color color;
            bool found = ScoreMap.TryGetFeature(skierPhysics.GetPosition(), out color, true);
            if (!found)
            {
                return -1.0;
            }
            return color.a;
        }

        /// <summary>
        /// Hands a pending restart to the caller and cancels it here, so UpdateDelayedRestore will
        /// not call BeginRace for it. Returns false with zeros when no restart is pending.
        /// </summary>
        public bool TakeSavedPosition(out double delay, out double position)
        {
            delay = 0.0;
            position = 0.0;
            if (remainingDelay > 0.0)
            {
                delay = remainingDelay;
                position = restorePosition;
                remainingDelay = 0.0;
                return true;
            }
            return false;
        }

        protected virtual void OnInitialized()
        {
        }

        /// <summary>
        /// flagsPassed grows only on FLAG_PASSED, so a missed gate counts only once it is passed
        /// after the restart.
        /// </summary>
        public virtual bool AllFlagsPassed()
        {
            AppGlobals.LogCategory(LogCat.GAMEPLAY, "flag pair count: " + Flags.Count);
            AppGlobals.LogCategory(LogCat.GAMEPLAY, "passed flag count: " + GetFlagsPassed());
            return Flags.Count == GetFlagsPassed();
        }

        protected virtual bool TryPassCheckpoint()
        {
            // Interpolates the crossing within the step. Example: a previous distance of 990, a
            // current distance of 1010 and a checkpoint at 1000 give a fraction of 0.5. At current
            // time 12.0 with step 0.02, the crossing time is 12.01, stored as 12010 ms.
            double checkpointDistance = CheckpointTimes[checkpointIndex];
            if (skierPhysics.TrackDistance() >= checkpointDistance)
            {
                double currentTime = skierPhysics.CurrentTime();
                double fraction = (checkpointDistance - skierPhysics.PreviousTrackDistance()) / (skierPhysics.TrackDistance() - skierPhysics.PreviousTrackDistance());
                double crossTime = currentTime + timeline.StepDuration() * fraction;
                int timeMillis = (int)(crossTime * 1000.0);
                EventCheckPoint checkpointEvent = new EventCheckPoint(checkpointIndex, timeMillis, false);
                PassEvents.Add(checkpointEvent);
                skierPhysics.Race.FirstLap.checkPointList.Add(timeMillis);
                checkpointIndex++;
                // Passing the last entry is the finish: the final time is stored and compared with
                // bestFinishTime, input is cleared, and flagHeld is set so ProcessCheckpoints does
                // nothing from then on.
                if (checkpointIndex >= CheckpointTimes.Count)
                {
                    AppGlobals.LogCategory(LogCat.PHYSICS, "Finish, finaltime = " + timeMillis);
                    skierPhysics.Race.FirstLap.finalTime = timeMillis;
                    int difference = bestFinishTime - skierPhysics.Race.TotalFinalTime();
                    FinishStatus = (bestFinishTime != 0 && difference < 0) ? 0 : 1;
                    ResetKeyState();
                    SetFlagHeld(true);
                }
                // Returning true lets ProcessCheckpoints pass several checkpoints in one step.
                return true;
            }
            return false;
        }

        protected virtual void TryArmCheckpoint()
        {
            if (nextStartIndex >= CheckpointTimes.Count && nextStartIndex > checkpointIndex)
            {
                return;
            }
            // Each checkpoint is armed once, when the track distance first reaches ArmDistance
            // before it; the event carries checkpointIndex, not nextStartIndex.
            double armDistance = CheckpointTimes[nextStartIndex] - ArmDistance;
            if (skierPhysics.TrackDistance() >= armDistance)
            {
                EventCheckPoint armEvent = new EventCheckPoint(checkpointIndex, 0, true);
                PassEvents.Add(armEvent);
                nextStartIndex++;
            }
        }

        /// <summary>
        /// Drains every event stored for the current frame; readEvent returns false at the first
        /// later event. Types 0, 1, 2, 4 and 5 set input fields, and any other type, including the
        /// 255 rewind marker, is consumed and ignored.
        /// </summary>
        protected virtual void ReadKeyEvents()
        {
            int eventType;
            int eventValue;
            for (bool hasEvent = skierPhysics.Race.FirstLap.raceData.readEvent(skierPhysics.GetCurrentFrame(), out eventType, out eventValue); hasEvent; hasEvent = skierPhysics.Race.FirstLap.raceData.readEvent(skierPhysics.GetCurrentFrame(), out eventType, out eventValue))
            {
                switch (eventType)
                {
                case 0:
                    linksRechts = eventValue;
                    break;
                case 1:
                    hockeBremse = eventValue;
                    break;
                case 2:
                    sprungDruecken = eventValue;
                    break;
                case 4:
                    linksRechtsDigital = eventValue;
                    break;
                case 5:
                    actionArcade = eventValue;
                    break;
                }
            }
        }

        /// <summary>
        /// notUsed is left untouched.
        /// </summary>
        protected virtual void ResetKeyState()
        {
            actionArcade = 0;
            sprungDruecken = 0;
            linksRechts = 0;
            linksRechtsDigital = 0;
            hockeBremse = 0;
        }

        public virtual void OnCrashStateChanged(bool value)
        {
        }

        public void SetSkierPhysics(SkierPhysic value)
        {
            skierPhysics = value;
        }

        /// <summary>
        /// positionOffset is 2.2 while Running and 0 in any other state.
        /// </summary>
        protected void ChangeState(RunState value)
        {
            currentState = value;
            SetPositionOffset(0.0);
            if (currentState == RunState.Running)
            {
                SetPositionOffset(2.2);
            }
        }

        /// <summary>
        /// Order per step: test the current gate unless a restart is pending, advance the restart
        /// only while Running, then sample the time.
        /// </summary>
        public virtual void Update()
        {
            if (remainingDelay <= 0.0)
            {
                CheckCurrentFlag();
            }
            if (GetCurrentState() == RunState.Running)
            {
                UpdateDelayedRestore();
            }
            SampleTime();
        }

        /// <summary>
        /// Asks splineTrack.GetLengthInRange for the length at the current position, searching only
        /// a window of twice the last movement plus 1 on each side. Example: a movement of 3 at
        /// distance 100 gives 93 to 107; at distance 2 the start is clamped to 0.
        /// </summary>
        public virtual double ComputeSnapDistance()
        {
            double step = (skierPhysics.GetPosition() - skierPhysics.GetPreviousPosition()).Magnitude();
            double range = 2.0 * step;
            double start = skierPhysics.TrackDistance() - range - 1.0;
            double end = skierPhysics.TrackDistance() + range + 1.0;
            // Both bounds are held between 0 and the track length.
            start = global::f.MathUtil.Max(start, 0.0);
            start = global::f.MathUtil.Min(start, skierPhysics.splineTrack.GetLength());
            end = global::f.MathUtil.Max(end, 0.0);
            end = global::f.MathUtil.Min(end, skierPhysics.splineTrack.GetLength());
            double result = skierPhysics.splineTrack.GetLengthInRange(skierPhysics.GetPosition(), start, end, false);
            return result;
        }

        public virtual void ProcessCheckpoints()
        {
            // After the finish flagHeld is set, and no more checkpoint or jump events are
            // produced.
            if (IsFlagHeld())
            {
                return;
            }
            TryArmCheckpoint();
            // The index check comes first so TryPassCheckpoint never reads past the list.
            while (checkpointIndex < CheckpointTimes.Count && TryPassCheckpoint())
            {
            }
            if (skierPhysics.IsJumping())
            {
                // In the air, a jump event is sent once, on the step the jump distance reaches 5;
                // the early return skips the other branch.
                if (skierPhysics.GetPreviousJumpDistance() < 5.0 && skierPhysics.GetJumpDistance() >= 5.0)
                {
                    EventJump jumpEvent = new EventJump(skierPhysics.IsJumping(), (float)skierPhysics.GetJumpDistance());
                    PassEvents.Add(jumpEvent);
                    return;
                }
            }
            else if (skierPhysics.WasJumping() && skierPhysics.GetPreviousJumpDistance() >= 5.0)
            {
                // After landing, a second event is sent with IsJumping() false, but only when the
                // jump had reached 5.
                EventJump jumpEvent = new EventJump(skierPhysics.IsJumping(), (float)skierPhysics.GetJumpDistance());
                PassEvents.Add(jumpEvent);
            }
        }

        protected virtual void SampleTime()
        {
            LastTime = skierPhysics.CurrentTime();
        }

        public virtual void OnFinish()
        {
        }

        /// <summary>
        /// Checks the two gates around the skier for contact crashes, independent of flagIndex. The
        /// window start moves forward while the next gate's Spacing is behind the skier, and back
        /// while its own Spacing lies ahead. The forward walk stops at Count - 2 so index + 1 stays
        /// valid, which needs at least two gates. Example: spacings 100, 200, 300 and 400 at
        /// distance 250, starting from index 0, settle on 1, testing the gates at 200 and 300.
        /// </summary>
        private bool CheckFlagWindowCrash()
        {
            if (crashDisabled)
            {
                return false;
            }
            int index = flagWindowIndex;
            while (index < Flags.Count - 2 && Flags[index + 1].Spacing < skierPhysics.TrackDistance())
            {
                index++;
            }
            while (index > 0 && Flags[index].Spacing > skierPhysics.TrackDistance())
            {
                index--;
            }
            flagWindowIndex = index;
            for (int i = 0; i < 2; i++)
            {
                Gate gate = Flags[flagWindowIndex + i];
                Gate.FlagPassed flagPassed;
                bool crossed;
                if (gate.TestCrossing(skierPhysics, true, out flagPassed, out crossed))
                {
                    // crossedFlag accumulates: once any test reports a crossing, it stays set
                    // until InitializeRun.
                    SetCrossedFlag(IsCrossedFlag() | crossed);
                    if (flagPassed == Gate.FlagPassed.FLAG_CRASHED_LEFT || flagPassed == Gate.FlagPassed.FLAG_CRASHED_RIGHT)
                    {
                        AppGlobals.TraceCategory(LogCat.PHYSICS, "Skicrash: flag2: " + flagIndex + " " + flagPassed, null);
                        SetCrashed(true);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the current gate's Spacing, or -1 after the last gate.
        /// </summary>
        public double GetNextFlagTime()
        {
            if (flagIndex < Flags.Count)
            {
                Gate gate = Flags[flagIndex];
                return gate.Spacing;
            }
            return -1.0;
        }

        /// <summary>
        /// Tests only the current gate. A pass advances flagIndex and flagsPassed, and a contact
        /// crash sets crashed. A miss while moving advances flagIndex and sets missedFlag, which
        /// starts the restart in UpdateDelayedRestore. A miss while stopped leaves the gate
        /// current, so it is tested again next step.
        /// </summary>
        private void CheckCurrentFlag()
        {
            if (flagIndex < Flags.Count)
            {
                Gate gate = Flags[flagIndex];
                Gate.FlagPassed flagPassed;
                bool crossed;
                if (gate.TestCrossing(skierPhysics, !crashDisabled, out flagPassed, out crossed))
                {
                    SetCrossedFlag(IsCrossedFlag() | crossed);
                    switch (flagPassed)
                    {
                    case Gate.FlagPassed.FLAG_PASSED:
                        AppGlobals.TraceCategory(LogCat.PHYSICS, "flag passed: " + flagIndex, null);
                        flagIndex++;
                        SetFlagsPassed(GetFlagsPassed() + 1);
                        return;
                    case Gate.FlagPassed.FLAG_CRASHED_LEFT:
                    case Gate.FlagPassed.FLAG_CRASHED_RIGHT:
                        AppGlobals.TraceCategory(LogCat.PHYSICS, "Skicrash: flag" + flagIndex, null);
                        SetCrashed(true);
                        return;
                    case Gate.FlagPassed.FLAG_MISSED_LEFT:
                    case Gate.FlagPassed.FLAG_MISSED_RIGHT:
                        AppGlobals.TraceCategory(LogCat.PHYSICS, "flag missed: " + flagIndex + " " + flagPassed, null);
                        if (!skierPhysics.IsStopped())
                        {
                            flagIndex++;
                            SetMissedFlag(true);
                            SetMissedLeft(flagPassed == Gate.FlagPassed.FLAG_MISSED_LEFT);
                            return;
                        }
                        break;
                    case Gate.FlagPassed.FLAG_NOT_PASSED:
                        break;
                    default:
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Snapshot of the progress fields; missedFlag, missedLeft, crossedFlag, flagBlocked,
        /// attemptReset, started, currentState, positionOffset and PassEvents are not copied.
        /// </summary>
        public class SaveState
        {
            public int SavedFinishStatus;

            public int SavedActionArcade;

            public int SavedJumpPressed;

            public int SavedNotUsed;

            public int SavedLeftRight;

            public int SavedLeftRightDigital;

            public int SavedTuckBrake;

            public int SavedFlagsPassed;

            public bool SavedCrashed;

            public bool SavedFlagHeld;

            protected int SavedBestTime;

            protected int SavedCheckpointIndex;

            protected int SavedFlagIndex;

            protected int SavedFlagWindow;

            protected int SavedNextStart;

            protected double SavedPosition;

            protected double SavedRemainingDelay;

            public SaveState()
            {
            }

            /// <summary>
            /// Copying remainingDelay back also restores a pending restart, which keeps Update from
            /// testing gates until it ends.
            /// </summary>
            public virtual void readData(SkiPlayer player)
            {
                player.SetCrashed(SavedCrashed);
                player.actionArcade = SavedActionArcade;
                player.sprungDruecken = SavedJumpPressed;
                player.notUsed = SavedNotUsed;
                player.linksRechts = SavedLeftRight;
                player.linksRechtsDigital = SavedLeftRightDigital;
                player.hockeBremse = SavedTuckBrake;
                player.FinishStatus = SavedFinishStatus;
                player.SetFlagHeld(SavedFlagHeld);
                player.SetFlagsPassed(SavedFlagsPassed);
                player.bestFinishTime = SavedBestTime;
                player.checkpointIndex = SavedCheckpointIndex;
                player.flagIndex = SavedFlagIndex;
                player.flagWindowIndex = SavedFlagWindow;
                player.nextStartIndex = SavedNextStart;
                player.restorePosition = SavedPosition;
                player.remainingDelay = SavedRemainingDelay;
            }

            /// <summary>
            /// Mirror of readData; the two must list the same fields for a save and load to
            /// round-trip.
            /// </summary>
            public virtual void saveData(SkiPlayer player)
            {
                SavedCrashed = player.IsCrashed();
                SavedActionArcade = player.actionArcade;
                SavedJumpPressed = player.sprungDruecken;
                SavedNotUsed = player.notUsed;
                SavedLeftRight = player.linksRechts;
                SavedLeftRightDigital = player.linksRechtsDigital;
                SavedTuckBrake = player.hockeBremse;
                SavedFinishStatus = player.FinishStatus;
                SavedFlagHeld = player.IsFlagHeld();
                SavedFlagsPassed = player.GetFlagsPassed();
                SavedBestTime = player.bestFinishTime;
                SavedCheckpointIndex = player.checkpointIndex;
                SavedFlagIndex = player.flagIndex;
                SavedFlagWindow = player.flagWindowIndex;
                SavedNextStart = player.nextStartIndex;
                SavedPosition = player.restorePosition;
                SavedRemainingDelay = player.remainingDelay;
            }
        }
    }
}
