/*
 * Runs one skier through a fixed-step simulation on a private BoardPhysics body. Each Tick feeds
 * input to the body, steps it, checks crashes, flags and the finish, and updates the distance
 * along the track spline. It then adds pose samples to anchor trails, which Simulate interpolates
 * for display along with ski tracks and the racing line. Every snapShotInterval frames the full
 * state is copied into a frame-ordered snapShot list, so gotoSnapShot can jump back or forward and
 * removeData can drop history past the current frame. The first skier run against empty race data
 * records positions for later runs, and later runs check themselves against those recordings.
 */
namespace Cameras {
	using Utilities;
	using f;
	using Geometry;
	using Game;
	using Splines;
	using Appearance;
	using Racing;
	using J;
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using Magic.Game.Common.User;
	
	
	/// <summary>
	/// Creates its BoardPhysics body and keeps it private: the getters below only read from it, and
	/// OwnsBody lets callers test whether a given body is this one.
	/// </summary>
	public class SkierPhysic : SkierBase {
		
		/// <summary>
		/// Velocity magnitude when a crash was detected; BeginRace sets it back to 0. The crash
		/// that CheckCrash triggers leaves it unchanged.
		/// </summary>
		public double crashSpeed;

		/// <summary>
		/// When true, ApplyInput logs the raw bit patterns of the input doubles before and after
		/// the time gating, so runs can be compared exactly.
		/// </summary>
		public bool extraTrace;
		
		/// <summary>
		/// Set from bodyTrail.WasSnapped on every Simulate call and forced true by gotoSnapShot; it
		/// is also saved and restored with snapshots.
		/// </summary>
		public bool isRestoring;
		
		/// <summary>
		/// Index of the last air-friction zone passed, or -1 before the first one. A snapshot
		/// restore sets it back, because lowering TrackDistance alone never moves it backward.
		/// </summary>
		private int airFrictionIndex;

		/// <summary>
		/// Walked in array order one entry at a time by comparing TrackDistance with each entry's
		/// Position, so entries are expected in ascending Position.
		/// </summary>
		private XmlAppTrackAirfriction[] airFrictions;

		/// <summary>
		/// Kept in ascending Frame order because Tick only appends when the last entry's Frame is
		/// below currentFrame. removeData and getPreviousSnapShot rely on this order.
		/// </summary>
		private List<snapShot> snapShotList;

		/// <summary>
		/// Number of frames between snapshots, worked out from a config value in seconds at 0.0333
		/// seconds per frame.
		/// </summary>
		private int snapShotInterval;
		
		/// <summary>
		/// Drives the skier after the finish, unless the finish ends in a crash or the crash timer
		/// is running.
		/// </summary>
		private FinishSequence finishSequence;
		
		public Anchor headTrail = new Anchor(true);
		
		public Anchor skiTrail = new Anchor(true);
		
		public Anchor tailTrail = new Anchor(true);
		
		/// <summary>
		/// Seconds used for crashTimer and finishCrashTimer when GetPositionOffset returns 0 or
		/// less.
		/// </summary>
		private double defaultCrashTime = 3.0;
		
		/// <summary>
		/// Set by FinishRace. When true, a crash after the finish goes to CRASHING with
		/// finishCrashTimer instead of just hiding the skier, and finishSequence is not updated.
		/// </summary>
		private bool crashOnFinish;
		
		/// <summary>
		/// Last unpaused sample of the forward and sideways speeds. UpdateTracks averages each one
		/// with the current value.
		/// </summary>
		private double previousForwardSpeed;
		
		private double previousSidewaysSpeed;
		
		/// <summary>
		/// Distance to restart at after a crash; -1 means none was saved, so RestartAfterCrash
		/// falls back to crashRewindDistance.
		/// </summary>
		private double restartDistance = -1.0;
		
		/// <summary>
		/// Seconds left until RestartAfterCrash. While it is above 0 the physics body is not
		/// stepped.
		/// </summary>
		protected double crashTimer;
		
		/// <summary>
		/// Seconds of forced braking after a missed flag. ApplyInput sets throttle to -0.5 while it
		/// is positive, and BeamToTrack clears it.
		/// </summary>
		protected double timeoutTimer;
		
		private double trackDistance;
		
		private double previousTrackDistance;
		
		protected double startSpeed;
		
		/// <summary>
		/// Index of the newest snapshot whose Frame is at or before currentFrame, or -1 when there
		/// is none.
		/// </summary>
		private int currentSnapShot = -1;
		
		/// <summary>
		/// Vertical offset of the head trail above the physics position; UpdateAnchors recomputes
		/// it every call.
		/// </summary>
		protected float headHeight;
		
		/// <summary>
		/// True for the skier whose run records positions into the first lap's race data; false for
		/// one that is checked against those recordings.
		/// </summary>
		public bool isLiveSkier;
		
		/// <summary>
		/// Metres of spline length to step back when restarting after a crash that had no saved
		/// restart distance.
		/// </summary>
		private double crashRewindDistance = 20.0;
		
		public SplineCurve splineTrack;
		
		/// <summary>
		/// Seconds until a skier who crashed after the finish is hidden and set to FINISHEDCRASH.
		/// </summary>
		protected double finishCrashTimer;
		
		protected global::SkierAnimator skierAnimator;

		private BoardPhysics physics;
		
		private XmlAppTrackAirfriction currentAirFriction;
		
		/// <summary>
		/// When set, UpdatePhysics poses it at the body and collides it against the track each
		/// step, and DetectCrash reads HitObstacle. When null, DetectCrash uses a ray cast instead.
		/// </summary>
		protected J.PhysicsBody collisionProxy;
		
		/// <summary>
		/// Builds the physics body and animator, then registers this skier with its player data. It
		/// also connects the finish curve and end zones for the first lap's lane.
		/// </summary>
		public SkierPhysic(string name, string modelName, RaceClock clock, RaceGhostData ghostData, Weather weather, SkiPlayer player, RaceWorld world, bool isGhost, bool isOnlyLine, XmlAppTrackAirfriction[] airFrictions, bool reserved = false, double initialSpeed = 5.0) : base(name, modelName, clock, ghostData, weather, player, world, isGhost, isOnlyLine) {
            startSpeed = initialSpeed;
			// A start speed of zero or less falls back to 5.0, so UpdatePhysics never starts the
			// run from a standstill.
			if (startSpeed <= 0.0) {
				startSpeed = 5.0;
			}
			this.GetData().SetSkierPhysics(this);
			this.physics = new BoardPhysics(clock, weather, false);
			this.physics.SetSkiSettings(ghostData.Settings, this.GetData().SpeedFactor);
			this.skierAnimator = new global::SkierAnimator(this, this.physics, base.WeatherType);
			this.snapShotList = new List<snapShot>();
            // The clamp keeps the interval between 30 and 30030 frames, so the modulo in Tick
            // never divides by zero. Example: a config value of 2 gives 2 / 0.0333 = 60.06, which
            // truncates to 60 frames.
            this.snapShotInterval = (int)(Mathf.Clamp(((XmlGameUserConfig)State.FetchOrCreate<UserConfigManager>().Config).SnapShotInterval, 1f, 1000f) / 0.0333f);
			// A skier built while the race data holds no positions becomes the recorder; any later
			// skier is checked against those recordings.
			if (Race.FirstLap.raceData.positionCount() == 0) {
				this.isLiveSkier = true;
			}
			this.ResetRaceStats();
			this.airFrictions = airFrictions;
			// -1 makes UpdateAirFriction test entry 0 first, and friction stays 1.0 until that
			// entry's Position is reached.
			this.airFrictionIndex = -1;
			this.finishSequence = new FinishSequence(this.Clock, this, this.physics);
			this.finishSequence.FinishCurve = this.RaceContext.FinishCurves.GetCurve(ghostData.FirstLap.laneIdx);
			this.finishSequence.EndZones = this.RaceContext.EndPositions.GetZones(ghostData.FirstLap.laneIdx);
		}
		
		public Vector3D GetForwardAxis() {
			return this.physics.GetForwardAxis();
		}
		
		public bool IsCrashTimerRunning() {
			return this.crashTimer > 0.0;
		}
		
		public bool IsJumping() {
			return this.physics.GetIsJumping();
		}
		
		public bool WasJumping() {
			return this.physics.GetWasJumping();
		}
		
		public double GetGripLevel() {
			return this.physics.GripLevel;
		}
		
		public double GetPreviousJumpDistance() {
			return this.physics.GetPreviousJumpDistance();
		}
		
		public double GetJumpDistance() {
			return this.physics.GetJumpDistance();
		}
		
		public double GetSlideSpeed() {
			return this.physics.SlideSpeed;
		}
		
		public double GetForwardSpeed() {
			return this.physics.GetForwardSpeed();
		}
		
		public double GetSidewaysSpeed() {
			return this.physics.GetSidewaysSpeed();
		}
		
		public Vector3D GetPosition() {
			return this.physics.GetPosition();
		}
		
		public Vector3D GetPreviousPosition() {
			return this.physics.GetPreviousPosition();
		}
		
		public int SnapShotCount() {
			if (this.snapShotList == null) {
				return 0;
			}
			return this.snapShotList.Count;
		}
		
		/// <summary>
		/// Returns an index to rewind to that lies strictly before the current frame. Example: with
		/// snapshots at frames 0, 30 and 60 and currentSnapShot 2, currentFrame 60 gives 1, while
		/// currentFrame 61 gives 2. It returns -1 when there is no snapshot.
		/// </summary>
		public int getPreviousSnapShot() {
			int index = this.currentSnapShot;
			if (index >= 0) {
				snapShot current = this.snapShotList[index];
				if (current.Frame >= this.currentFrame) {
					index--;
				}
			}
			return index;
		}
		
		public double Speed() {
			return this.physics.GetLongitudinalSpeed();
		}
		
		public double TrackDistance() {
			return this.trackDistance;
		}
		
		protected void SetTrackDistance(double value) {
			this.trackDistance = value;
		}
		
		public Vector3D Velocity() {
			return this.physics.GetVelocity();
		}
		
		public double PreviousTrackDistance() {
			return this.previousTrackDistance;
		}
		
		protected void SetPreviousTrackDistance(double value) {
			this.previousTrackDistance = value;
		}
		
		/// <summary>
		/// Puts the skier 5 units of spline length before the value GetCheckpointTime returns,
		/// which is used here as a spline distance. It does not keep the old velocity, and then
		/// passes 5.0 to ScaleForwardVelocity.
		/// </summary>
		public override void BeamBackToCheckpoint() {
			this.BeamToTrack(this.GetData().GetCheckpointTime() - 5.0, false);
			this.physics.ScaleForwardVelocity(5.0);
		}
		
		/// <summary>
		/// Stops the effects renderer and clears it, so a later Load can create a new one.
		/// </summary>
		public override void Cleanup() {
			base.Cleanup();
			if (base.Effects != null) {
				base.Effects.Stop();
				base.Effects = null;
			}
		}
		
		/// <summary>
		/// Steps the physics first so that the anchors, motion fields, shadow and racing line all
		/// read this frame's body state. After base.Tick it handles the snapshot bookkeeping.
		/// </summary>
		public override void Tick() {
			this.UpdatePhysics();
			this.UpdateAnchors(false);
			base.Motion.DesiredHeading = (float)this.physics.GetSteeringAngle();
			base.Motion.IsJumping = this.physics.GetIsJumping();
			base.Motion.TurnInput = (float)this.physics.SteerInput;
			base.Motion.TargetSteer = (float)this.physics.SteerDigitalInput;
			base.Motion.TargetLean = (float)this.physics.GripLevel;
			if (base.ShadowCaster != null) {
				Vector3D shadowPosition = this.physics.GetGroundPoint();
				shadowPosition.Y += 0.15;
				base.ShadowCaster.SetSamples(shadowPosition, this.physics.GetGroundNormal(), (float)this.physics.GetGroundDistance());
			}
			if (base.RacingLine != null) {
				Vector3D linePosition = this.physics.GetGroundPoint();
				linePosition.Y += 0.125;
				base.RacingLine.SetCentre(linePosition, this.physics.GetRightAxis());
			}
			if (base.IsEnabled) {
				this.skierAnimator.UpdateSpray(base.currentFrame);
			}
			base.Tick();
			// Once the status reaches STOPPED or beyond, no more snapshots are taken and
			// currentSnapShot is not updated.
			if (this.snapShotList == null || base.GetStatus() >= SkierStatus.STOPPED) {
				return;
			}
			// A snapshot is due only on positive multiples of the interval: with an interval of 30
			// that is frames 30, 60, 90, and never frame 0.
			if (this.Clock.Frame > 0 && this.Clock.Frame % this.snapShotInterval == 0) {
				// After a rewind, currentFrame can be at or below the last stored frame. In that
				// case nothing is appended until the clock passes it, which keeps the list ordered
				// and free of duplicates.
				if (this.snapShotList.Count <= 0 || this.snapShotList[this.snapShotList.Count - 1].Frame < base.currentFrame) {
					// The snapshot is filled in a local first and then added. snapShot is a
					// struct, so calling saveData through the list indexer would only change a
					// copy.
					snapShot item = default(snapShot);
					item.saveData(this);
					this.snapShotList.Add(item);
					if (AppGlobals.isTrace()) {
						AppGlobals.trace(LogCat.PHYSICS, "Add physic snapshot " + this.snapShotList.Count, null);
					}
				}
			}
			// After a rewind the cursor may point past the list or at a later frame. Resetting it
			// to -1 makes the scan below start again from entry 0.
			if (this.currentSnapShot >= this.snapShotList.Count || (this.currentSnapShot >= 0 && this.snapShotList[this.currentSnapShot].Frame > base.currentFrame)) {
				this.currentSnapShot = -1;
			}
			if (this.snapShotList.Count > 0) {
				// Moves the cursor forward to the last snapshot not after currentFrame. Example:
				// frames 0, 30, 60 with currentFrame 45 stops at index 1.
				for (int i = this.currentSnapShot + 1; i < this.snapShotList.Count; i++) {
					if (this.snapShotList[i].Frame > base.currentFrame) {
						break;
					}
					this.currentSnapShot = i;
				}
			}
		}
		
		/// <summary>
		/// Live skiers add a recorded position on every 300th clock frame. Other skiers compare the
		/// recording for currentFrame with the body position using exact equality, so any drift in
		/// replayed physics is logged.
		/// </summary>
		public override void ReadSettings() {
			base.ReadSettings();
			if (base.GetStatus() <= SkierStatus.STOPPED) {
				if (this.isLiveSkier) {
					if (this.Clock.Frame % 300 == 0) {
						Race.FirstLap.raceData.addPosition(this.Clock.Frame, this.physics.GetPosition());
						return;
					}
				} else {
					Vector3D recordedPosition;
					bool found = Race.FirstLap.raceData.readPosition(base.currentFrame, out recordedPosition);
					if (found && recordedPosition != this.physics.GetPosition()) {
						AppGlobals.LogError("Physic is asynchron! " + base.currentFrame, null);
						AppGlobals.LogError(recordedPosition.ToString(), null);
						AppGlobals.LogError(this.physics.GetPosition().ToString(), null);
					}
				}
			}
		}
		
		/// <summary>
		/// When the body trail was snapped since the last call, motion and the shadow and
		/// racing-line samples are reset to the current ground point. The display is then placed by
		/// interpolating the trail at the given fraction.
		/// </summary>
		public override void Simulate(double deltaTime, double interpolation, bool ghostOffset) {
			this.isRestoring = base.bodyTrail.WasSnapped();
			if (this.isRestoring) {
				base.bodyTrail.ClearSnapped();
				base.Motion.Reset();
				if (base.ShadowCaster) {
					base.ShadowCaster.SetSamples(this.physics.GetGroundPoint(), this.physics.GetGroundNormal(), 0f);
					base.ShadowCaster.SetSamples(this.physics.GetGroundPoint(), this.physics.GetGroundNormal(), 0f);
				}
				if (base.RacingLine) {
					base.RacingLine.SetCentre(this.physics.GetGroundPoint(), this.physics.GetRightAxis());
					base.RacingLine.SetCentre(this.physics.GetGroundPoint(), this.physics.GetRightAxis());
					base.RacingLine.AddStripe(false, false);
				}
			}
			// Rendering uses the body trail's interpolated pose rather than the raw physics pose,
			// so display frames between fixed steps move smoothly.
			base.BaseTransform.position = base.bodyTrail.GetInterpolatedPosition(interpolation).ToVector3();
			base.BaseTransform.rotation = base.bodyTrail.GetInterpolatedOrientation(interpolation).ToQuaternion();
			base.Simulate(deltaTime, interpolation, ghostOffset);
			if (base.ShadowCaster != null) {
				base.ShadowCaster.UpdateManual((float)interpolation);
			}
			this.UpdateTracks(ghostOffset);
			this.UpdateRacingLine(interpolation);
		}
		
		/// <summary>
		/// Ghost skiers get no SkierRenderer, so Effects stays null for them and Cleanup skips
		/// them.
		/// </summary>
		public override void Load(bool value) {
			base.Load(value);
			if (!base.isGhost) {
				base.Effects = new SkierRenderer(this, base.WeatherType);
			}
		}
		
		/// <summary>
		/// While the crash timer runs, base.Show is not called. A skier that is not line-only only
		/// has isInVisible cleared; a line-only skier gets no change.
		/// </summary>
		public override void Show() {
			if (this.IsCrashTimerRunning()) {
				if (!base.isOnlyLine) {
					base.isInVisible = false;
					return;
				}
			} else {
				base.Show();
			}
		}
		
		/// <summary>
		/// Runs ghostOffsetFrames full frames at once with a 0.0333 step and ghostOffset set. The
		/// first snapshot is then taken, so snapshot 0 holds the state after this offset.
		/// </summary>
		public override void Start() {
			base.Start();
			base.SetStatus(SkierStatus.STARTANIMATION);
			int offsetFrames = base.ghostOffsetFrames;
			for (int i = 0; i < offsetFrames; i++) {
				this.ReadSettings();
				base.currentFrame++;
				this.Tick();
				this.Simulate(0.0333, 0.0, true);
			}
			this.initSnapShot();
		}
		
		/// <summary>
		/// Clears the history and stores the present state as entry 0, so any earlier snapshots can
		/// no longer be reached.
		/// </summary>
		public void initSnapShot() {
			if (this.snapShotList != null) {
				this.snapShotList.Clear();
				snapShot item = default(snapShot);
				item.saveData(this);
				this.snapShotList.Add(item);
				if (AppGlobals.isTrace()) {
					AppGlobals.trace(LogCat.PHYSICS, "Add physic snapshot " + this.snapShotList.Count, null);
				}
			}
		}
		
		/// <summary>
		/// Snaps the trails to the new pose so interpolation does not blend from the old position.
		/// </summary>
		public void SetPose(Vector3D position, Frame3D orientation, bool keepVelocity = false) {
			this.physics.BeamTo(position, orientation, keepVelocity);
			base.bodyTrail.SnapPosition(this.physics.GetPosition());
			base.bodyTrail.SnapOrientation(orientation);
		}
		
		public void BeamToStart() {
			AppGlobals.TraceCategory(LogCat.PHYSICS, "SkierPhysics.BeamToStart", null);
			this.BeamToTrack(this.RaceContext.SplineStartPos, true);
		}
		
		/// <summary>
		/// Places the skier on the spline at the given length, facing along the flattened tangent.
		/// The speed the body had before the beam is kept, while the timeout and anchor trails are
		/// reset.
		/// </summary>
		public void BeamToTrack(double splineDistance, bool keepVelocity = false) {
			AppGlobals.TraceCategory(LogCat.PHYSICS, "SkierPhysic.BeamToTrack, splinedistance = " + splineDistance, null);
			this.SetTrackDistance(splineDistance);
			// Setting both distances to the same value means this frame shows no progress jump
			// across the beam.
			this.SetPreviousTrackDistance(splineDistance);
			Vector3D position = this.splineTrack.GetPositionAtLength(this.TrackDistance());
			// Height is set to 0 here; the body is given only the spline's horizontal position.
			position.Y = 0.0;
			AppGlobals.TraceCategory(LogCat.PHYSICS, "SkierPhysic.BeamToTrack, splinepos (y=0) = " + position, null);
			double splineTime = this.splineTrack.GetTimeAtLength(this.TrackDistance());
			Vector3D tangent;
			this.splineTrack.TryGetTangent(out tangent, splineTime);
			Vector3D forward = tangent;
			forward.Y = 0.0;
			forward.Normalize();
			// Builds an orthogonal frame: side = up x forward and up = forward x side. Because
			// forward has no vertical part, the frame stays upright whatever the slope of the
			// spline.
			Vector3D side = Vector3D.Cross(Vector3D.UnitY, forward);
			Vector3D up = Vector3D.Cross(forward, side);
			Vector3D depth = forward;
			side.Normalize();
			up.Normalize();
			depth.Normalize();
			AxisFrame axes = new AxisFrame(ref side, ref up, ref depth, false);
			// The longitudinal speed is read before BeamTo and applied afterwards along the raw
			// tangent, so the tangent's own length and vertical part shape the new velocity.
			double speed = this.physics.GetLongitudinalSpeed();
			this.physics.BeamTo(position, Frame3D.FromAxes(axes), keepVelocity);
			this.physics.TeleportTo(tangent * speed);
			this.timeoutTimer = 0.0;
			this.UpdateAnchors(true);
		}
		
		public void BeamToDistance(double splineDistance, bool keepVelocity = false) {
			this.BeamToTrack(splineDistance, keepVelocity);
		}
		
		/// <summary>
		/// Cuts history back to the current frame: race events and positions after it are removed,
		/// and snapshots are dropped from the end until one at or before currentFrame is found.
		/// </summary>
		public void removeData() {
			int currentFrame = this.currentFrame;
			Race.FirstLap.raceData.removeEventsAndPositions(currentFrame);
			for (int i = this.snapShotList.Count - 1; i >= 0; i--) {
				if (this.snapShotList[i].Frame <= currentFrame) {
					break;
				}
				this.snapShotList.RemoveAt(i);
			}
		}
		
		/// <summary>
		/// An index outside the list is ignored. Otherwise the snapshot's state is applied, the
		/// race-data cursors are moved in the direction of the jump, and the clock is synchronised
		/// to the restored frame.
		/// </summary>
		public void gotoSnapShot(int snapShot) {
			if (this.snapShotList != null && snapShot >= 0 && snapShot < this.snapShotList.Count) {
				if (AppGlobals.isTrace()) {
					AppGlobals.trace(LogCat.PHYSICS, "gotoSnapShot: " + snapShot + " of: " + this.snapShotList.Count + " at Frame: " + this.snapShotList[snapShot].Frame, null);
				}
				this.snapShotList[snapShot].readData(this);
				this.isRestoring = true;
				// The comparison uses the cursor from before the jump, and this.currentFrame
				// already holds the restored frame because readData set it above.
				if (snapShot <= this.currentSnapShot) {
					Race.FirstLap.raceData.moveEventBackward(this.currentFrame);
					Race.FirstLap.raceData.movePositionBackward(this.currentFrame);
				} else {
					Race.FirstLap.raceData.moveEventForward(this.currentFrame);
					Race.FirstLap.raceData.movePositionForward(this.currentFrame);
				}
				this.currentSnapShot = snapShot;
				// The clock is set to the restored frame so that later frame checks in Tick and
				// ReadSettings use the same count as the skier.
				this.Clock.Frame = this.currentFrame;
				foreach (SkierTracks skierTracks in base.Tracks) {
					skierTracks.Reset(true);
				}
				// The ragdoll is turned back on when the restored state was in the middle of a
				// crash.
				base.SetRagdoll(this.IsCrashTimerRunning(), Vector3D.Zero);
				this.RaceContext.SetGhostTargets();
			}
		}
		
		/// <summary>
		/// Starts or restarts racing at a spline distance, clamped to 0 or more. Outside
		/// MINIMODE_ROWDY, if a flag lies before that distance, the skier is placed 20 before that
		/// flag instead. Example: a distance of 480 with the next flag at 450 restarts at 430.
		/// </summary>
		public void BeginRace(double distance) {
			base.SetStatus(SkierStatus.RACING);
			base.SetRagdoll(false, Vector3D.Zero);
			this.RaceContext.SetGhostTargets();
			this.crashSpeed = 0.0;
			if (distance < 0.0) {
				distance = 0.0;
			}
			ModeGameRace modeGameRace = State.FetchOrCreate<ModeGameRace>();
			if (modeGameRace.CurrentGameMode != GameMode.MINIMODE_ROWDY && this.GetData().Flags.Count > 0) {
				double nextFlagTime = this.GetData().GetNextFlagTime();
				if (nextFlagTime > 0.0 && nextFlagTime < distance) {
					distance = nextFlagTime - 20.0;
				}
			}
			this.BeamToTrack(distance, false);
			this.physics.ScaleForwardVelocity(10.0);
		}
		
		/// <summary>
		/// Reseeds the physics random generator with the credit, so the same credit gives the same
		/// random stream.
		/// </summary>
		public void SetCredit(int credit) {
			((RaceData)base.Race).credit = credit;
			this.physics.ReseedRandom(credit);
		}
		
		public void ApplySettings(RaceKey settings) {
			base.Race.SetSettings(settings);
			// Changing settings also re-tunes the physics body with the player's speed factor.
			this.physics.SetSkiSettings(settings, this.GetData().SpeedFactor);
		}
		
		public SkierStatus GetSnapShotStatus(int index) {
			return this.snapShotList[index].Status;
		}
		
		/// <summary>
		/// Tests crash causes in a fixed order and stops at the first one found: obstacle ground
		/// surface, rolling backwards faster than 10, the crash map, then obstacle contact or a ray
		/// hit, and lastly CheckCrash. Each cause logs its trace only when no crash is already
		/// running.
		/// </summary>
		private bool DetectCrash() {
			if (this.physics.GetGroundHit().HitSurface.Type == 1) {
				if (!this.IsCrashTimerRunning()) {
					AppGlobals.TraceCategory(LogCat.PHYSICS, "Skicrash: ground obstacle.", null);
				}
				this.crashSpeed = this.physics.GetVelocity().Magnitude();
				this.Crash();
				return true;
			} else if (this.physics.GetFlatForwardSpeed() < -10.0) {
				if (!this.IsCrashTimerRunning()) {
					AppGlobals.TraceCategory(LogCat.PHYSICS, "Skicrash: backwards driving", null);
				}
				this.crashSpeed = this.physics.GetVelocity().Magnitude();
				// A backwards crash also zeroes the velocity, so the body does not keep sliding up
				// the slope.
				this.physics.TeleportTo(Vector3D.Zero);
				this.Crash();
				return true;
			} else {
				if (this.GetData().CheckCrashMap()) {
					if (!this.IsCrashTimerRunning()) {
						AppGlobals.TraceCategory(LogCat.PHYSICS, "Skicrash: crashmap", null);
					}
					this.crashSpeed = this.physics.GetVelocity().Magnitude();
					this.Crash();
					return true;
				}
				if (this.collisionProxy != null) {
					if (this.collisionProxy.HitObstacle) {
						if (!this.IsCrashTimerRunning()) {
							AppGlobals.TraceCategory(LogCat.PHYSICS, "Skicrash: obstacles", null);
						}
						this.crashSpeed = this.physics.GetVelocity().Magnitude();
						this.Crash();
						return true;
					}
				} else {
					// When there is no collision proxy, a ray runs from the previous position to a
					// point ahead of the current one, both lifted 0.5 up so the ray does not hit
					// the slope under the skis.
					Vector3D lift = new Vector3D(0.0, 0.5, 0.0);
					Vector3D rayStart = this.physics.GetPreviousPosition() + lift;
					Vector3D velocity = this.physics.GetVelocity();
					double speed = velocity.Magnitude();
					Vector3D direction = (speed >= 1.0) ? this.physics.GetVelocity() : this.physics.GetForwardAxis();
					direction.Normalize();
					// Look-ahead grows with speed from 1 to 5. Example: speed 10 gives a ratio of
					// 0.5 and a look-ahead of 3; any speed of 20 or more gives 5. Below speed 1
					// the ray follows the forward axis, because the velocity direction is not
					// reliable there.
					double speedRatio = speed / 20.0;
					speedRatio = MathUtil.Min(1.0, speedRatio);
					speedRatio = MathUtil.Max(0.0, speedRatio);
					double lookAhead = 1.0 + 4.0 * speedRatio;
					Vector3D rayEnd = this.physics.GetPosition() + direction * lookAhead;
					rayEnd += lift;
					// The track collision layer is enabled only for this one cast and then
					// disabled again.
					this.RaceContext.GetTrackPhysics().SetLayerEnabled("trackColl", true);
					HitInfo hit;
					bool hasHit = this.Clock.RayCast(out hit, rayStart, rayEnd, true);
					this.RaceContext.GetTrackPhysics().SetLayerEnabled("trackColl", false);
					if (hasHit && hit.HitSurface.Type == 1) {
						if (!this.IsCrashTimerRunning()) {
							AppGlobals.TraceCategory(LogCat.PHYSICS, "Skicrash: obstacle", null);
						}
						this.crashSpeed = this.physics.GetVelocity().Magnitude();
						this.Crash();
						return true;
					}
				}
				// CheckCrash is consulted only when no crash is running, and it does not update
				// crashSpeed.
				if (!this.IsCrashTimerRunning() && this.GetData().CheckCrash()) {
					this.Crash();
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Repeated calls during one crash do not restart it: the vibrate event, crash count and
		/// timer are only set when crashTimer is 0 or less and the skier is not stopped. The
		/// ragdoll is updated with the current velocity on every call.
		/// </summary>
		private void Crash() {
		    if (base.GetStatus() >= SkierStatus.STOPPED)
		    {
		        // After the finish, a crash without crashOnFinish only hides the skier. With
		        // crashOnFinish it starts finishCrashTimer instead.
		        if (!this.crashOnFinish)
		        {
		            base.Hide();
		            return;
		        }
		        base.SetStatus(SkierStatus.CRASHING);
		        this.finishCrashTimer = (GetData().GetPositionOffset() <= 0.0 ? defaultCrashTime : GetData().GetPositionOffset());
		    }
		    if (base.GetStatus() != SkierStatus.CRASHING && base.GetStatus() != SkierStatus.FINISHEDCRASH)
		    {
		        AppGlobals.LogCategory(LogCat.PHYSICS, "crashing");
		        base.SetStatus(SkierStatus.CRASHING);
		    }
		    if (this.crashTimer <= 0.0 && !base.IsStopped())
		    {
		        EventVibrate item = new EventVibrate();
		        GetData().PassEvents.Add(item);
		        this.Race.FirstLap.crashCounter++;
		        double savedTime = 0.0;
		        double savedDistance = 0.0;
		        // A saved position gives both the crash time and the restart distance. Otherwise
		        // the time comes from the position offset, or from defaultCrashTime when that is 0
		        // or less, and the restart distance stays at -1.
		        if (GetData().TakeSavedPosition(out savedTime, out savedDistance))
		        {
		            this.crashTimer = savedTime;
		            this.restartDistance = savedDistance;
		        }
		        else
		        {
		            this.crashTimer = ((GetData().GetPositionOffset() <= 0.0) ? this.defaultCrashTime : GetData().GetPositionOffset());
		        }
		    }
		    base.SetRagdoll(true, this.physics.GetVelocity());
		}
		
		/// <summary>
		/// Clears the first lap's checkpoints, crash count, distance, time, best jump and top
		/// speed.
		/// </summary>
		private void ResetRaceStats() {
			this.Race.FirstLap.checkPointList.Clear();
			this.Race.FirstLap.crashCounter = 0;
			this.Race.FirstLap.distance = 0;
			this.Race.FirstLap.finalTime = 0;
			this.Race.FirstLap.maxJumpDistance = 0;
			this.Race.FirstLap.maxSpeed = 0;
		}
		
		/// <summary>
		/// Raises the status to FINISHED without lowering a later status. Won is true only when
		/// FinishStatus is 1. When isTimeBomb is set, the finish also triggers a crash through
		/// Crash with crashOnFinish on.
		/// </summary>
		private void FinishRace(bool isTimeBomb) {
			this.HasCrashed = true;
			this.finishSequence.Won = (this.GetData().FinishStatus == 1);
			this.crashOnFinish = isTimeBomb;
			if (base.GetStatus() < SkierStatus.FINISHED) {
				base.SetStatus(SkierStatus.FINISHED);
			}
			if (isTimeBomb) {
				this.Crash();
			}
		}
		
		/// <summary>
		/// Example: with trackDistance 500 and no saved restart distance, the race restarts at 480.
		/// restartDistance is then set back to -1 so it is only used once.
		/// </summary>
		private void RestartAfterCrash() {
			double distance = (this.restartDistance < 0.0) ? (this.TrackDistance() - this.crashRewindDistance) : this.restartDistance;
			this.restartDistance = -1.0;
			this.BeginRace(distance);
		}

        /// <summary>
        /// Runs one fixed step. Past maxFrameForReplay (when that is above 0) the skier only stops.
        /// While crashTimer runs the body is frozen until the restart. Otherwise input and friction
        /// are applied, the body is stepped and checked for crashes, and progress, flags and the
        /// finish are processed.
        /// </summary>
        private void UpdatePhysics()
        {
            if ((this.Race.FirstLap.maxFrameForReplay > 0) && (this.currentFrame > this.Race.FirstLap.maxFrameForReplay))
            {
                if (base.GetStatus() < SkierStatus.STOPPED)
                {
                    AppGlobals.TraceCategory(LogCat.PHYSICS, "Set Stopped", null);
                    base.SetStatus(SkierStatus.STOPPED);
                }
            }
            else
            {
                // The start speed is applied for exactly one frame, in STARTANIMATION, before
                // moving to STARTING. RACING follows once CurrentTime passes 3 seconds.
                if (base.GetStatus() == SkierStatus.STARTANIMATION)
                {
                    this.physics.ScaleForwardVelocity(this.startSpeed);
                    base.SetStatus(SkierStatus.STARTING);
                }
                else
                {
                    if ((base.GetStatus() == SkierStatus.STARTING) && (this.CurrentTime() > 3.0))
                    {
                        base.SetStatus(SkierStatus.RACING);
                    }
                }
                double deltaTime = this.Clock.StepDuration();
                if (!this.crashOnFinish && (base.GetStatus() >= SkierStatus.FINISHED) && !this.IsCrashTimerRunning())
                {
                    this.finishSequence.Update(deltaTime);
                }
                if (this.crashTimer > 0.0)
                {
                    this.crashTimer -= deltaTime;
                    if (this.crashTimer <= 0.0)
                    {
                        this.RestartAfterCrash();
                    }
                }
                else
                {
                    if (this.finishCrashTimer > 0.0)
                    {
                        this.finishCrashTimer -= deltaTime;
                        // When the finish-crash timer expires, the skier is hidden and set to
                        // FINISHEDCRASH, which stops all further physics steps.
                        if (this.finishCrashTimer <= 0.0)
                        {
                            base.Hide();
                            base.SetStatus(SkierStatus.FINISHEDCRASH);
                        }
                    }
                    if (base.GetStatus() != SkierStatus.FINISHEDCRASH)
                    {
                        if (this.timeoutTimer > 0.0)
                        {
                            this.timeoutTimer -= deltaTime;
                        }
                        if (base.currentFrame < 2)
                        {
                            AppGlobals.TraceCategory(LogCat.PHYSICS, "step = " + base.currentFrame + "pos = " + this.physics.GetPosition(), null);
                        }
                        this.ApplyInput();
                        this.UpdateAirFriction();
                        this.physics.InitialGripOffset = this.GetData().GetScoreValue();
                        // The obstacle collision layer is enabled only for the duration of the
                        // physics step.
                        this.RaceContext.GetTrackPhysics().SetLayerEnabled("obstacleColl", true);
                        this.physics.Step();
                        this.RaceContext.GetTrackPhysics().SetLayerEnabled("obstacleColl", false);
                        if (base.currentFrame < 2)
                        {
                            AppGlobals.TraceCategory(LogCat.PHYSICS, "step = " + base.currentFrame + "pos = " + this.physics.GetPosition(), null);
                        }
                        if (this.collisionProxy != null)
                        {
                            this.collisionProxy.Pose.SetPose(this.physics.GetPosition(), this.physics.GetOrientation());
                            this.collisionProxy.ClearContact();
                            this.RaceContext.GetTrackPhysics().SetLayerEnabled("trackColl", true);
                            this.Clock.CollideBody(this.collisionProxy);
                            this.RaceContext.GetTrackPhysics().SetLayerEnabled("trackColl", false);
                        }
                        // Losing ground contact counts as a crash, and DetectCrash is skipped for
                        // that frame.
                        if (!this.physics.HasGround)
                        {
                            if (!this.IsCrashTimerRunning())
                            {
                                AppGlobals.TraceCategory(LogCat.PHYSICS, "Skicrash: missing ground", null);
                            }
                            this.Crash();
                        }
                        else
                        {
                            if (!this.DetectCrash() && !base.IsStopped())
                            {
                                this.GetData().Update();
                                if (this.GetData().IsCrashed())
                                {
                                    this.Crash();
                                }
                                else
                                {
                                    if (this.GetData().IsMissedFlag())
                                    {
                                        // A missed flag starts 1.5 seconds of braking, which
                                        // ApplyInput applies.
                                        this.timeoutTimer = 1.5;
                                    }
                                    if (this.GetData().IsAttemptReset())
                                    {
                                        this.physics.SetSkiSettings(this.GetData().Tuning, this.GetData().SpeedFactor);
                                    }
                                    if (this.GetData().IsStarted())
                                    {
                                        Vector3D direction;
                                        // The velocity is replaced by InitialDirection. If
                                        // InitialDirection is longer than the current velocity,
                                        // its length is used along the projected forward direction
                                        // instead of its own direction.
                                        if (this.GetData().InitialDirection.SqrMagnitude() > this.physics.GetVelocity().SqrMagnitude())
                                        {
                                            direction = this.physics.GetProjectedForward();
                                            direction.Normalize();
                                            direction = direction * this.GetData().InitialDirection.Magnitude();
                                        }
                                        else
                                        {
                                            direction = this.GetData().InitialDirection;
                                        }
                                        this.physics.TeleportTo(direction);
                                    }
                                    this.UpdateProgress();
                                }
                            }
                        }
                    }
                }
            }
        }
		
		/// <summary>
		/// Stats are stored as integers in thousandths: a 12.3456 jump is stored as 12345. A
		/// landing is detected when the body was jumping last step but is not jumping now.
		/// </summary>
		private void UpdateProgress() {
			this.UpdateTrackDistance();
			this.GetData().ProcessCheckpoints();
			if (this.GetData().IsFlagHeld()) {
				// Holding a flag finishes the race, and a blocked flag makes that finish a crash.
				this.FinishRace(this.GetData().IsFlagBlocked());
			}
			if (!this.physics.GetIsJumping() && this.physics.GetWasJumping()) {
				int jumpDistance = (int)(this.physics.GetJumpDistance() * 1000.0);
				if (jumpDistance > this.Race.FirstLap.maxJumpDistance)
					this.Race.FirstLap.maxJumpDistance = jumpDistance;
			}
			int speed = (int)(this.physics.GetLongitudinalSpeed() * 1000.0);
			if (speed > this.Race.FirstLap.maxSpeed) {
				this.Race.FirstLap.maxSpeed = speed;
			}
		}
		
		private void UpdateTrackDistance() {
			this.SetPreviousTrackDistance(this.TrackDistance());
			this.SetTrackDistance(this.GetData().ComputeSnapDistance());
			// The lap distance keeps only the whole part of the track distance.
			this.Race.FirstLap.distance = (int)this.TrackDistance();
		}

		/// <summary>
		/// Each block can advance by one zone, so the index moves by at most two zones per call.
		/// Example: index -1, zones at 0 and 100, distance 150: the first block takes zone 0 and
		/// the second takes zone 1. Friction is 1.0 before any zone and is floored to three
		/// decimals, so 0.98765 becomes 0.987.
		/// </summary>
		private void UpdateAirFriction()
		{
		    double friction = 1.0;
		    this.currentAirFriction = null;
		    if (this.airFrictions != null)
		    {
		        if (this.airFrictionIndex >= 0)
		        {
		            this.currentAirFriction = this.airFrictions[this.airFrictionIndex];
		        }
		        if (this.airFrictionIndex + 1 < this.airFrictions.Length)
		        {
		            XmlAppTrackAirfriction item = this.airFrictions[this.airFrictionIndex + 1];
		            if ((item != null) && (this.TrackDistance() >= item.Position))
		            {
		                this.currentAirFriction = item;
		                this.airFrictionIndex++;
		            }
		        }
		        if (this.currentAirFriction != null)
		        {
		            friction = this.currentAirFriction.Friction;
		        }
		    }
		    if ((this.airFrictions != null) && (this.currentAirFriction != null))
		    {
		        if (this.airFrictionIndex + 1 < this.airFrictions.Length)
		        {
		            XmlAppTrackAirfriction item = this.airFrictions[this.airFrictionIndex + 1];
		            if ((item != null) && (this.TrackDistance() >= item.Position))
		            {
		                this.currentAirFriction = item;
		                this.airFrictionIndex++;
		            }
		        }
		        friction = this.currentAirFriction.Friction;
		    }
		    this.physics.GlobalAirFriction = MathUtil.Floor(friction * 1000.0) / 1000.0;
		    if (base.currentFrame <= 2)
		    {
		        AppGlobals.TraceCategory(LogCat.PHYSICS, "sL = " + this.airFrictionIndex + " this.k() = " + this.TrackDistance() + " num = " + friction + " Os = " + this.physics.GlobalAirFriction, null);
		        if (this.airFrictions != null)
		        {
		            AppGlobals.TraceCategory(LogCat.PHYSICS, "length sl = " + this.airFrictions.Length, null);
		            if (this.currentAirFriction != null)
		            {
		                AppGlobals.TraceCategory(LogCat.PHYSICS, this.currentAirFriction.Friction + " / " + this.currentAirFriction.Position, null);
		            }
		        }
		    }
		}

        /// <summary>
        /// Copies the player's inputs into the physics body, then overrides them by race time and
        /// the missed-flag timeout. The timeout comes last, so its -0.5 throttle takes precedence.
        /// Example: at 2 seconds, without a crash, throttle is 1 and steering is 0.
        /// </summary>
        private void ApplyInput()
        {
            this.physics.ThrottleInput = base.ThrottleInput;
            this.physics.SteerInput = base.SteerInput;
            this.physics.SteerDigitalInput = base.SteerDigitalInput;
            this.physics.JumpPressure = base.JumpPressure;
            if (this.extraTrace)
            {
                AppGlobals.TraceMessage(string.Format("InputThrottle={0,16:X} InputSteerAnalog={1,16:X}", BitConverter.DoubleToInt64Bits(base.ThrottleInput), BitConverter.DoubleToInt64Bits(base.SteerInput)), null);
            }
            // For the first second the throttle is zero; from 1 to 3 seconds it is forced to full
            // unless the crash timer runs; steering is ignored for the first 3 seconds.
            bool noAccel = this.CurrentTime() <= 1.0;
            bool doAccel = (this.CurrentTime() > 1.0) && ((this.CurrentTime() <= 3.0) && !this.IsCrashTimerRunning());
            if (this.CurrentTime() <= 3.0)
            {
                this.physics.SteerInput = 0.0;
                this.physics.SteerDigitalInput = 0.0;
            }
            if (noAccel)
            {
                this.physics.ThrottleInput = 0.0;
            }
            else if (doAccel)
            {
                this.physics.ThrottleInput = 1.0;
            }
            if (this.timeoutTimer > 0.0)
            {
                this.physics.ThrottleInput = -0.5;
            }
            if (this.extraTrace)
            {
                AppGlobals.TraceMessage(string.Format("mPhysicsManager.Time={0,16:X}", BitConverter.DoubleToInt64Bits(this.CurrentTime())), null);
                AppGlobals.TraceMessage("noAccel=" + noAccel + " doAccel=" + doAccel, null);
                AppGlobals.TraceMessage(string.Format("mTimeoutMissedFlag={0,16:X}", BitConverter.DoubleToInt64Bits(this.timeoutTimer)), null);
                AppGlobals.TraceMessage(string.Format("InputThrottle={0,16:X} InputSteerAnalog={1,16:X}", BitConverter.DoubleToInt64Bits(this.physics.ThrottleInput), BitConverter.DoubleToInt64Bits(this.physics.SteerInput)), null);
            }
            // This input is read after the others are applied, and beams the skier back to before
            // its checkpoint.
            if (base.UnusedInput == 1.0)
            {
                this.BeamBackToCheckpoint();
            }
        }

		/// <summary>
		/// With reset it snaps every trail to the current pose; otherwise it adds one sample per
		/// trail. The head trail sits headHeight above the body and the tail trail 1.1 below the
		/// head.
		/// </summary>
		private void UpdateAnchors(bool reset = false) {
			Vector3D direction;
			// At a flat forward speed above 10 with noticeable velocity, the head trail faces the
			// direction of travel instead of the board's axis.
			if (MathUtil.Abs(this.physics.GetFlatForwardSpeed()) > 10.0 && this.physics.GetVelocity().SqrMagnitude() > 15.0) {
				direction = this.physics.GetVelocity();
			} else {
				direction = this.physics.GetForwardAxis();
			}
			Quaternion rotation = Quaternion.LookRotation(direction.ToVector3());
			float compression = (this.Motion != null) ? this.Motion.Compression : 0.5f;
			// Compression 0 gives 1.6, 1 gives 1.1, and the 0.5 fallback when there is no Motion
			// gives 1.35, which places the tail trail 0.25 above the body.
			this.headHeight = Mathf.Lerp(1.6f, 1.1f, compression);
			Vector3D headOffset = new Vector3D(0.0, this.headHeight, 0.0);
			Vector3D headPosition = this.physics.GetPosition() + headOffset;
			if (reset) {
				this.bodyTrail.SnapPosition(this.physics.GetPosition());
				this.bodyTrail.SnapOrientation(this.physics.GetOrientation());
				this.headTrail.SnapPosition(headPosition);
				this.headTrail.SnapOrientation(this.physics.GetOrientation());
				this.skiTrail.SnapPosition(this.physics.GetPosition());
				this.skiTrail.SnapOrientation(this.physics.GetOrientation());
				headPosition.Y -= 1.100000023841858;
				this.tailTrail.SnapPosition(headPosition);
				this.tailTrail.SnapOrientation(this.physics.GetOrientation());
			} else {
				this.bodyTrail.AddSample(this.physics.GetPosition(), this.physics.GetOrientation());
				// Outside a reset, the head trail is turned toward the chosen direction; on a
				// reset it takes the body orientation.
				this.headTrail.AddSample(headPosition, new Frame3D(rotation));
				this.skiTrail.AddSample(this.physics.GetPosition(), this.physics.GetOrientation());
				headPosition.Y -= 1.100000023841858;
				this.tailTrail.AddSample(headPosition, this.physics.GetOrientation());
			}
		}
		
		private void UpdateRacingLine(double interpolation) {
			if (base.RacingLine != null) {
				base.RacingLine.Advance((float)interpolation);
			}
		}
		
		/// <summary>
		/// Sets the left and right stripe strength from steering and slip, scaled so their sum
		/// never goes above 0.5.
		/// </summary>
		private void UpdateTracks(bool ghostOffset) {
			foreach (SkierTracks skierTracks in base.Tracks) {
				bool paused = skierTracks.Paused;
				// Tracks pause while in the air, below speed 10 or while the crash timer runs;
				// taking off gives the tracks a 4 value once.
				if (this.physics.GetIsJumping() || this.Speed() < 10.0 || this.IsCrashTimerRunning()) {
					if (this.physics.GetIsJumping() && !this.physics.GetWasJumping()) {
						skierTracks.EndStripe(4f);
					}
					skierTracks.Paused = true;
				} else {
					if (paused) {
						skierTracks.StartStripe(false, false);
					}
					skierTracks.Paused = false;
					float steer = (float)(this.physics.GetSteeringAngle() * 5.0);
					// The previous speeds are only updated on frames where the tracks are not
					// paused.
					float sidewaysSpeed = (float)((this.previousSidewaysSpeed + this.GetSidewaysSpeed()) * 0.5);
					float forwardSpeed = (float)((this.previousForwardSpeed + this.GetForwardSpeed()) * 0.5);
					this.previousSidewaysSpeed = this.GetSidewaysSpeed();
					this.previousForwardSpeed = this.GetForwardSpeed();
					float slip = 0f;
					if (Mathf.Abs(sidewaysSpeed) > Mathf.Abs(forwardSpeed)) {
						slip = Mathf.Abs(sidewaysSpeed - forwardSpeed) / 5f;
					}
					// Example: a steering angle of 0.1 gives steer 0.5; with no slip, right is 0.5
					// and left is 1. Their sum of 1.5 gives a scale of 1 / 1.5 * 0.5, so right
					// becomes 0.167 and left 0.333. Going straight gives 0.25 on each side.
					float alphaRight = Mathf.Max(0f, 1f - Mathf.Clamp01(steer) - slip);
					float alphaLeft = Mathf.Max(0f, 1f - Mathf.Clamp01(-steer) - slip);
					double maxAlpha = 0.5;
					float scale = 1f / Mathf.Max(1f, alphaRight + alphaLeft) * (float)maxAlpha;
					alphaRight *= scale;
					alphaLeft *= scale;
					skierTracks.AlphaRight = alphaRight;
					skierTracks.AlphaLeft = alphaLeft;
					if (ghostOffset) {
						skierTracks.doGhostOffset();
					}
				}
			}
		}
		
		public bool OwnsBody(BoardPhysics body) {
			return body != null && this.physics == body;
		}
		
		/// <summary>
		/// Value copy of everything gotoSnapShot must bring back: trails, distances, timers,
		/// physics and player state, race stats and animator pose. Trails and the checkpoint list
		/// are copied into new objects, so later changes to the skier leave the snapshot unchanged.
		/// </summary>
		public struct snapShot {
			public int Frame;
			
			public Anchor savedHeadTrail;
			
			public Anchor savedSkiTrail;
			
			public Anchor savedBodyTrail;
			
			public double savedTrackPosition;
			
			public bool savedIsRestoring;
			
			private int airFrictionIndex;
			
			private BoardPhysics.BoardPhysicsState physicsState;
			
			public SkierStatus Status;
			
			private bool hasCrashed;
			
			private SkiPlayer.SaveState playerState;
			
			private List<int> checkPoints;
			
			private int crashCounter;
			
			private int distance;
			
			private int finalTime;
			
			private int maxJumpDistance;
			
			private int maxSpeed;
			
			private double restartDistance;
			
			private SkierAnimator.AnimatorSnapshot animatorState;
			
			private double previousTrackDistance;
			
			private double crashTimer;
			
			private double timeoutTimer;
			
			/// <summary>
			/// Writes the stored state back into the skier. The checkpoint list is refilled from
			/// the stored copy rather than replaced, so the snapshot's list is never shared with
			/// the lap.
			/// </summary>
			public void readData(SkierPhysic skier) {
				skier.bodyTrail.SnapPosition(this.savedBodyTrail.GetPosition());
				skier.bodyTrail.SnapOrientation(this.savedBodyTrail.GetOrientation());
				skier.headTrail.CopyFrom(this.savedHeadTrail);
				skier.skiTrail.CopyFrom(this.savedSkiTrail);
				skier.SetTrackDistance(this.savedTrackPosition);
				skier.isRestoring = this.savedIsRestoring;
				skier.SetPreviousTrackDistance(this.previousTrackDistance);
				skier.airFrictionIndex = this.airFrictionIndex;
				this.physicsState.readData(skier.physics);
				skier.crashTimer = this.crashTimer;
				skier.restartDistance = this.restartDistance;
				skier.timeoutTimer = this.timeoutTimer;
				// currentFrame is restored here, and gotoSnapShot then copies it to the clock.
				skier.currentFrame = this.Frame;
				skier.SetStatus(this.Status);
				skier.HasCrashed = this.hasCrashed;
				this.playerState.readData(skier.GetData());
				skier.Race.FirstLap.checkPointList.Clear();
				skier.Race.FirstLap.checkPointList.AddRange(this.checkPoints);
				skier.Race.FirstLap.crashCounter = this.crashCounter;
				skier.Race.FirstLap.distance = this.distance;
				skier.Race.FirstLap.finalTime = this.finalTime;
				skier.Race.FirstLap.maxJumpDistance = this.maxJumpDistance;
				skier.Race.FirstLap.maxSpeed = this.maxSpeed;
				this.animatorState.Restore(skier.Motion);
			}
			
			/// <summary>
			/// Fills the struct from the skier. It must be called on a local variable before the
			/// struct is stored, because struct values read from the list are copies.
			/// </summary>
			public void saveData(SkierPhysic skier) {
				this.savedBodyTrail = new Anchor(true);
				this.savedBodyTrail.CopyFrom(skier.bodyTrail);
				this.savedHeadTrail = new Anchor(true);
				this.savedHeadTrail.CopyFrom(skier.headTrail);
				this.savedSkiTrail = new Anchor(true);
				this.savedSkiTrail.CopyFrom(skier.skiTrail);
				this.savedTrackPosition = skier.TrackDistance();
				this.savedIsRestoring = skier.isRestoring;
				this.previousTrackDistance = skier.PreviousTrackDistance();
				this.airFrictionIndex = skier.airFrictionIndex;
				this.physicsState = default(BoardPhysics.BoardPhysicsState);
				this.physicsState.saveData(skier.physics);
				this.crashTimer = skier.crashTimer;
				this.restartDistance = skier.restartDistance;
				this.timeoutTimer = skier.timeoutTimer;
				this.Frame = skier.currentFrame;
				this.Status = skier.GetStatus();
				this.hasCrashed = skier.HasCrashed;
				// The player state object comes from CreateSaveState, and saveData then fills it.
				this.playerState = skier.GetData().CreateSaveState();
				this.playerState.saveData(skier.GetData());
				this.checkPoints = new List<int>();
				this.checkPoints.AddRange(skier.Race.FirstLap.checkPointList);
				this.crashCounter = skier.Race.FirstLap.crashCounter;
				this.distance = skier.Race.FirstLap.distance;
				this.finalTime = skier.Race.FirstLap.finalTime;
				this.maxJumpDistance = skier.Race.FirstLap.maxJumpDistance;
				this.maxSpeed = skier.Race.FirstLap.maxSpeed;
				this.animatorState = default(SkierAnimator.AnimatorSnapshot);
				this.animatorState.Capture(skier.Motion);
			}
		}
	}
}
