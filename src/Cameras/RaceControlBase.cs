/*
 * Turns per-frame control samples into key events for a replay stream. Each Update fills
 * curControlValues, either from the subclass's SampleControls or with zeros during a crash. It
 * then writes a full snapshot of all controls on the first call after construction or
 * ResetInitialSent, and afterwards only the controls whose value changed since the previous call.
 */
using System;
using System.Collections.Generic;

namespace Cameras
{
    public abstract class RaceControlBase
    {
        protected bool initialSent;
        protected ModeGameRace raceMode;
        protected int lastFrame;
        protected List<Game.ControlScheme> controls;
        protected int[] curControlValues = new int[(int)Controls.QUANTITY];
        protected int[] lastControlValues = new int[(int)Controls.QUANTITY];

        public RaceControlBase()
        {
            this.raceMode = State.FetchOrCreate<ModeGameRace>();
        }

        public void ResetInitialSent()
        {
            this.initialSent = false;
        }

        /// <summary>
        /// Overrides fill curControlValues; a slot left unwritten keeps its previous value and so
        /// produces no event.
        /// </summary>
        protected abstract void SampleControls();

        public void Update(ref Replay.KeyEventStream keyEvents, int frame)
        {
            // A null stream returns before sampling, leaving initialSent and lastControlValues as
            // they were.
            if (keyEvents == null)
            {
                return;
            }

            // While the live skier's crash timer runs, all controls are recorded as zero, so no
            // input reaches the stream during the crash.
            if (this.raceMode.RaceWorld.getLiveSkier().IsCrashTimerRunning())
            {
                for (int i = 0; i < (int)Controls.QUANTITY; i++)
                {
                    this.curControlValues[i] = 0;
                }
            }
            else
            {
                this.SampleControls();
            }

            if (!this.initialSent)
            {
                this.initialSent = true;
                for (int i = 0; i < (int)Controls.QUANTITY; i++)
                {
                    keyEvents.addEvent(frame, i, this.curControlValues[i]);
                }
            }
            else
            {
                for (int i = 0; i < (int)Controls.QUANTITY; i++)
                {
                    if (this.curControlValues[i] != this.lastControlValues[i])
                    {
                        keyEvents.addEvent(frame, i, this.curControlValues[i]);
                    }
                }
            }

            // Saved after emitting so the next call diffs against it: after the initial snapshot,
            // THROTTLE going 0, 1, 1 emits only on the frame it becomes 1.
            this.curControlValues.CopyTo(this.lastControlValues, 0);
        }

        [ObfuscatorSkipType]
        public enum Controls
        {
            THROTTLE = 0,
            STEERING_ANALOG = 1,
            JUMP = 2,
            QUICKCP = 3,
            STEERING_DIGITAL = 4,
            ACTION = 5,
            QUANTITY = 6
        }
    }
}
