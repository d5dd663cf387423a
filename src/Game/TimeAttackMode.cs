/*
 * Runs a countdown race. The skier starts with the track's first bonus time, loses time each step
 * in SampleTime and earns more at checkpoints in TryPassCheckpoint. OnInitialized loads the bonus
 * list and lap penalty from XmlGameMiniModes by case-insensitive track name. Passing the last
 * checkpoint beams the skier back onto the track and starts another lap with a smaller bonus. When
 * time runs out, the final time is stored and flags are blocked and held. TimeAttackState carries
 * the mode's counters through save and restore.
 */
using System;
using System.Collections.Generic;
using Appearance;
using Nullables;
using UnityEngine;
using Utilities;

namespace Game
{
	public class TimeAttackMode : SkiPlayer
	{
		private double elapsedTime;
		private double remainingTime;
		private int lapCount;
		private double messageTimer;
		protected string TrackName;
		private double penaltyFactor;
		/// <summary>
		/// Index 0 is the starting time. Index n is the bonus for the nth checkpoint of a lap.
		/// </summary>
		private List<double> bonusTimes = new List<double>();
		/// <summary>
		/// Counts down from 240 s between checkpoints, and what is left scales the next bonus.
		/// </summary>
		private double segmentTime = 240.0;
		/// <summary>
		/// Starts at -1 so that the first countdown second is always traced.
		/// </summary>
		private int lastCountdownSecond = -1;

		public TimeAttackMode(string trackName)
		{
			this.TrackName = trackName;
		}

		public override SkiPlayer.SaveState CreateSaveState()
		{
			return new TimeAttackMode.TimeAttackState();
		}

		public override SkiPlayer.StatusKind GetStatusKind()
		{
			return SkiPlayer.StatusKind.Unknown;
		}

		protected override void ComputeBestTime()
		{
			// Takes the largest first-race final time across the records, or 0 when there are
			// none. SampleTime treats 0 as "no best time".
			this.bestFinishTime = 0;
			foreach (RaceInfo.SkierData skierData in this.raceRecord.skierDataList)
			{
				if (skierData.data.raceData[0].finalTime > this.bestFinishTime)
				{
					this.bestFinishTime = skierData.data.raceData[0].finalTime;
				}
			}
		}

		protected override void OnInitialized()
		{
			base.OnInitialized();
			XmlGameMiniModes xmlGameMiniModes = ConfigLoader.GetDocument<XmlGameMiniModes>();
			if (xmlGameMiniModes == null)
			{
				AppGlobals.LogError("GamePlayTimeAttack: could not load XmlGameMiniModes", null);
				return;
			}
			foreach (XmlGameMiniModes.TimeAttackInfo timeAttackInfo in xmlGameMiniModes.TimeAttack)
			{
				if (timeAttackInfo.TrackName.Equals(this.TrackName, StringComparison.InvariantCultureIgnoreCase))
				{
					foreach (XmlGameMiniModes.TimeAttackItem timeAttackItem in timeAttackInfo.TimeAttackItems)
					{
						this.bonusTimes.Add(timeAttackItem.BonusTime);
					}
					break;
				}
			}
			// With no match, remainingTime stays 0, so the first SampleTime call ends the race.
			if (this.bonusTimes.Count <= 0)
			{
				AppGlobals.TraceWarningMessage("GamePlayTimeAttack: no bonus times found for " + this.TrackName, null);
				return;
			}
			this.remainingTime = this.bonusTimes[0];
			this.penaltyFactor = xmlGameMiniModes.TimeAttackPenaltyFactor;
		}

		public override bool AllFlagsPassed()
		{
			return true;
		}

		protected override bool TryPassCheckpoint()
		{
			// CheckpointTimes entries are compared with track distance, not with time.
			double checkpointTime = this.CheckpointTimes[this.checkpointIndex];
			if (this.skierPhysics.TrackDistance() >= checkpointTime)
			{
				// Finds where in the step the checkpoint was crossed. With previous distance 98,
				// current 102 and checkpoint 100, fraction = 0.5, so a 0.02 s step gives an
				// overshoot of 0.01 s.
				double fraction = (checkpointTime - this.skierPhysics.PreviousTrackDistance()) / (this.skierPhysics.TrackDistance() - this.skierPhysics.PreviousTrackDistance());
				double overshoot = this.timeline.StepDuration() * fraction;
				double currentTime = this.skierPhysics.CurrentTime();
				int checkpointMs = (int)((currentTime + overshoot) * 1000.0);
				this.skierPhysics.Race.FirstLap.checkPointList.Add(checkpointMs);
				this.checkpointIndex++;
				this.segmentTime -= overshoot;
				// Example: a segment finished with 120 s left gives a ratio of 0.5 and halves the
				// bonus. A segment longer than 240 s makes the ratio negative.
				double segmentRatio = this.segmentTime / 240.0;
				this.segmentTime = 240.0;
				AppGlobals.LogCategory(LogCat.GAMEPLAY, "CurrentCheckpiont: " + this.checkpointIndex);
				// The list sizes must match because bonusTimes[0] is the start time. When they
				// don't, the checkpoint is already recorded and the index advanced, but no bonus
				// is added.
				if (this.CheckpointTimes.Count != this.bonusTimes.Count - 1)
				{
					AppGlobals.LogError("Checkpoints.Count != mBonusTimes.Count-1: " + string.Format("CP: {0}, BT: {1}", this.CheckpointTimes.Count, this.bonusTimes.Count), null);
					return false;
				}
				// Example: a bonus of 30 on lap 2 with penalty 0.1 and ratio 0.5 gives 30 × 0.8 ×
				// 0.5 = 12.
				double bonusTime = this.bonusTimes[this.checkpointIndex] * (1.0 - this.lapCount * this.penaltyFactor) * segmentRatio;
				AppGlobals.TraceCategory(LogCat.GAMEPLAY, "checkpoint: " + this.checkpointIndex + ", remaining time = " + this.remainingTime + ", got time bonus " + bonusTime, null);
				this.messageTimer = 4.0;
				AppGlobals.TraceCategory(LogCat.GAMEPLAY, "remaining time was: " + this.remainingTime, null);
				this.remainingTime += bonusTime;
				// After the last checkpoint, the indices reset for a new lap.
				if (this.checkpointIndex >= this.CheckpointTimes.Count)
				{
					this.skierPhysics.BeamToTrack(10.0, false);
					this.checkpointIndex = 0;
					this.flagIndex = 0;
					this.flagWindowIndex = 0;
					this.nextStartIndex = 0;
					this.lapCount++;
				}
				this.PassEvents.Add(new EventAddBonusTime
				{
					bonusTime = (float)bonusTime
				});
				return true;
			}
			return false;
		}

		protected override void TryArmCheckpoint()
		{
		}

		protected override void SampleTime()
		{
			double deltaTime = this.timeline.StepDuration();
			this.segmentTime -= deltaTime;
			this.elapsedTime += deltaTime;
			if (this.messageTimer > 0.0)
			{
				this.messageTimer -= deltaTime;
			}
			// Stops draining once the clock hits zero.
			if (this.remainingTime > 0.0)
			{
				this.remainingTime -= deltaTime;
			}
			if (this.remainingTime <= 5.0)
			{
				// Rounds up for display, so 3.2 s left reads as 4. The trace fires only when the
				// second changes.
				int seconds = (int)Mathf.Ceil((float)this.remainingTime);
				if (seconds != this.lastCountdownSecond)
				{
					AppGlobals.TraceCategory(LogCat.GAMEPLAY, "remaining time: " + this.remainingTime + ", seconds: " + seconds, null);
				}
				this.lastCountdownSecond = seconds;
				this.messageTimer = 5.0;
			}
			this.LastTime = this.remainingTime;
			if (this.remainingTime <= 0.0)
			{
				this.messageTimer = 10.0;
				// remainingTime is zero or negative here, so adding it removes the part of the
				// step past zero. For example, 62.01 + (-0.01) gives 62000 ms.
				this.skierPhysics.Race.FirstLap.finalTime = (int)((this.elapsedTime + this.remainingTime) * 1000.0);
				AppGlobals.TraceCategory(LogCat.GAMEPLAY, "finaltime = " + (int)((this.elapsedTime + this.remainingTime) * 1000.0), null);
				int timeDifference = this.skierPhysics.Race.FirstLap.finalTime - this.bestFinishTime;
				// Status 0 only when a best time exists and this final time is lower than it.
				// Every other case gives 1.
				if (this.bestFinishTime != 0 && timeDifference < 0)
				{
					this.FinishStatus = 0;
				}
				else
				{
					this.FinishStatus = 1;
				}
				this.ResetKeyState();
				this.SetFlagBlocked(true);
				this.SetFlagHeld(true);
			}
		}

		public class TimeAttackState : SkiPlayer.SaveState
		{
			private double savedElapsedTime;
			private double savedSegmentTime;
			private double savedRemainingTime;
			private int savedLastCountdownSecond;
			private int savedLapCount;
			private double savedMessageTimer;

			public TimeAttackState()
			{
			}

			/// <summary>
			/// Restores the six saved counters only into a TimeAttackMode. Other players get just
			/// the base state.
			/// </summary>
			public override void readData(SkiPlayer player)
			{
				base.readData(player);
				if (player is TimeAttackMode)
				{
					TimeAttackMode mode = player as TimeAttackMode;
					mode.elapsedTime = this.savedElapsedTime;
					mode.segmentTime = this.savedSegmentTime;
					mode.remainingTime = this.savedRemainingTime;
					mode.lastCountdownSecond = this.savedLastCountdownSecond;
					mode.lapCount = this.savedLapCount;
					mode.messageTimer = this.savedMessageTimer;
				}
			}

			public override void saveData(SkiPlayer player)
			{
				base.saveData(player);
				if (player is TimeAttackMode)
				{
					TimeAttackMode mode = player as TimeAttackMode;
					this.savedElapsedTime = mode.elapsedTime;
					this.savedSegmentTime = mode.segmentTime;
					this.savedRemainingTime = mode.remainingTime;
					this.savedLastCountdownSecond = mode.lastCountdownSecond;
					this.savedLapCount = mode.lapCount;
					this.savedMessageTimer = mode.messageTimer;
				}
			}
		}
	}
}
