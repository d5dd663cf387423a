/*
 * Simulates one board on terrain in fixed steps and keeps a snapshot type for saving and restoring
 * its state. Step sets gravity, picks friction values from grip, moves grip toward the throttle
 * target, applies drive forces, and integrates the body. It then ray-probes the ground from the
 * new pose. If ground is found, it rewinds to the pose saved before integration, adds contact
 * impulses, and integrates again. It then updates jump state, the smoothed orientation and a
 * velocity taken from the change in position. Grip, grip state and the timers carry over between
 * steps, so call order matters.
 */
using System;
using System.Collections.Generic;
using Cameras;
using f;
using Geometry;
using J;
using UnityEngine;
using Utilities;
namespace Game
{
	public class BoardPhysics
	{
		/// <summary>
		/// Value snapshot of one board. Reference-type members are copied on save, so later steps
		/// can't change a stored snapshot.
		/// </summary>
		public struct BoardPhysicsState
		{
			public double SavedGripLevel;

			public bool SavedHasGround;

			public bool SavedIsJumping;

			public bool SavedWasJumping;

			public double SavedPreviousJumpDistance;

			public double SavedJumpDistance;

			public bool SavedIsSkidding;

			public double SavedSlideSpeed;

			public double SavedForwardSpeed;

			public double SavedSidewaysSpeed;

			public double SavedSteeringAngle;

			public bool SavedIsFrozen;

			private double savedLandingPushTimer;

			private bool savedHardLanding;

			private double savedSpeedFactor;

			private Vector3D savedGroundNormal;

			private Vector3D savedGroundPoint;

			private double savedJumpPressTimer;

			private Vector3D savedJumpStart;

			private int savedMissedGroundCount;

			private int savedGripState;

			private Vector3D savedPosition;

			private Vector3D savedPreviousPosition;

			private SeededRandom savedRandom;

			private Frame3D savedOrientation;

			private RigidBody savedBody;

			private RaceKey savedSkiSettings;

			private Vector3D savedStoredVector;

			private Vector3D savedVelocity;

			private double savedGrip;

			/// <summary>
			/// Restores every field that Step reads, so replaying from this snapshot gives the same
			/// steps. The random state is copied into the board's existing generator rather than
			/// shared. SetSkiSettings is called last because it also rebuilds the friction table entry.
			/// </summary>
			public void readData(BoardPhysics board)
			{
				board.GripLevel = SavedGripLevel;
				board.HasGround = SavedHasGround;
				board.SetIsJumping(SavedIsJumping);
				board.SetWasJumping(SavedWasJumping);
				board.SetPreviousJumpDistance(SavedPreviousJumpDistance);
				board.SetJumpDistance(SavedJumpDistance);
				board.IsSkidding = SavedIsSkidding;
				board.SlideSpeed = SavedSlideSpeed;
				board.SetForwardSpeed(SavedForwardSpeed);
				board.SetSidewaysSpeed(SavedSidewaysSpeed);
				board.SetSteeringAngle(SavedSteeringAngle);
				board.IsFrozen = SavedIsFrozen;
				board.landingPushTimer = savedLandingPushTimer;
				board.hardLanding = savedHardLanding;
				board.groundNormal = savedGroundNormal;
				board.groundPoint = savedGroundPoint;
				board.jumpPressTimer = savedJumpPressTimer;
				board.jumpStart = savedJumpStart;
				board.missedGroundCount = savedMissedGroundCount;
				board.position = savedPosition;
				board.previousPosition = savedPreviousPosition;
				board.gripState = savedGripState;
				board.random.CopyFrom(savedRandom);
				board.orientation = savedOrientation;
				board.body.CopyFrom(savedBody);
				board.storedVector = savedStoredVector;
				board.velocity = savedVelocity;
				board.grip = savedGrip;
				board.SetSkiSettings(savedSkiSettings, savedSpeedFactor);
			}

			/// <summary>
			/// Captures the board's state. Inputs are not saved, nor are the values that
			/// UpdateFrictionState recomputes each step (agility, slide friction, air friction and
			/// the rest).
			/// </summary>
			public void saveData(BoardPhysics board)
			{
				SavedGripLevel = board.GripLevel;
				SavedHasGround = board.HasGround;
				SavedIsJumping = board.GetIsJumping();
				SavedWasJumping = board.GetWasJumping();
				SavedPreviousJumpDistance = board.GetPreviousJumpDistance();
				SavedJumpDistance = board.GetJumpDistance();
				SavedIsSkidding = board.IsSkidding;
				SavedSlideSpeed = board.SlideSpeed;
				SavedForwardSpeed = board.GetForwardSpeed();
				SavedSidewaysSpeed = board.GetSidewaysSpeed();
				SavedSteeringAngle = board.GetSteeringAngle();
				SavedIsFrozen = board.IsFrozen;
				savedLandingPushTimer = board.landingPushTimer;
				savedHardLanding = board.hardLanding;
				savedGroundNormal = board.groundNormal;
				savedGroundPoint = board.groundPoint;
				savedJumpPressTimer = board.jumpPressTimer;
				savedJumpStart = board.jumpStart;
				savedMissedGroundCount = board.missedGroundCount;
				savedPosition = board.position;
				savedPreviousPosition = board.previousPosition;
				savedGripState = board.gripState;
				// Fresh copies here keep the snapshot apart from the live generator, body and
				// settings.
				savedRandom = new SeededRandom();
				savedRandom.CopyFrom(board.random);
				savedOrientation = board.orientation;
				savedBody = new RigidBody(board.body);
				savedStoredVector = board.storedVector;
				savedVelocity = board.velocity;
				savedGrip = board.grip;
				savedSkiSettings = new RaceKey(board.skiSettings);
				savedSpeedFactor = board.speedFactor;
			}
		}

		public double InitialGripOffset = -1.0;

		public bool traceBit = false;

		private List<Vector3D> contactPoints = new List<Vector3D>();

		private double defaultAirFriction = 0.00025;

		private double defaultJumpAirFriction = 0.0015;

		/// <summary>
		/// Scaled by body mass (Mass) in ApplyGravity, so this value is an acceleration.
		/// </summary>
		private Vector3D gravity = new Vector3D(0.0, -5.41, 0.0);

		private double speedFactor;

		public double LastForwardSpeed;

		public double LastSidewaysSpeed;

		public Vector3D NetForce;

		public double GlobalAirFriction;

		public double GripLevel;

		public bool HasGround;

		public double JumpPressure;

		public double SteerInput;

		public double SteerDigitalInput;

		public double ThrottleInput;

		public bool IsSkidding;

		public double SlideSpeed;

		public bool extraTraceBit;

		public bool IsFrozen;

		private double agility;

		private double airFriction;

		/// <summary>
		/// Seconds left of the downward landing push. It is set to 0.3 when a hard landing is
		/// handled.
		/// </summary>
		private double landingPushTimer;

		private HitInfo groundHit;

		private List<HitInfo> contactHits = new List<HitInfo>();

		private Vector3D groundNormal = new Vector3D(0.0, 1.0, 0.0);

		private Matrix3 groundFrame;

		private double jumpAirFriction;

		/// <summary>
		/// Seconds JumpPressure has stayed above zero, counted in ApplyDriveForces. UpdateGrip runs
		/// earlier in Step, so it reads the previous step's value.
		/// </summary>
		private double jumpPressTimer;

		/// <summary>
		/// Set by UpdateJumpState when a landing ends a jump longer than 30. It is cleared by the
		/// next ApplyDriveForces.
		/// </summary>
		private bool hardLanding;

		private double jumpHeightThreshold;

		/// <summary>
		/// Ground point Y minus body Y at probe time. A positive value means the body sits below
		/// the ground point.
		/// </summary>
		private double groundOffset;

		private Vector3D groundPoint = Vector3D.Zero;

		private Vector3D projectedForward;

		private bool hasContactPoints;

		private double longitudinalDrag;

		private double slideFriction;

		private Vector3D flatForward;

		private double maxNoSlip;

		/// <summary>
		/// Counts probes in a row that hit nothing. It is reset by a hit with surface type zero, or
		/// by BeamTo.
		/// </summary>
		private int missedGroundCount;

		private RaceClock clock;

		/// <summary>
		/// Friction curve index from 0 to 2. UpdateFrictionState sets it with a hysteresis band.
		/// </summary>
		private int gripState;

		private Vector3D jumpStart = Vector3D.Zero;

		private Vector3D position;

		private Vector3D previousPosition;

		private SeededRandom random;

		private Frame3D orientation;

		private FrictionTable frictionTable = new FrictionTable();

		/// <summary>
		/// These four hold the body pose from before the first integration. RestoreBodyState
		/// rewinds to them before the contact pass.
		/// </summary>
		private Matrix3 savedInverseInertia;

		private Vector3D savedBodyPosition;

		private Matrix3 savedInverseOrientation;

		private Matrix3 savedBodyRotation;

		private RaceKey skiSettings;

		private Vector3D storedVector;

		private RigidBody body;

		protected double BodyScale;

		/// <summary>
		/// Displacement of position over one step divided by the step duration, not the body's own
		/// velocity.
		/// </summary>
		private Vector3D velocity;

		private global::Magic.Game.Common.User.Weather weather;

		/// <summary>
		/// Carving grip from 0 to 1, where 0.5 is neutral. Throttle and jump press drive it in
		/// UpdateGrip.
		/// </summary>
		private double grip = 0.5;

		private double groundDistance;

		private bool wasJumping;

		private bool isJumping;

		private double previousJumpDistance;

		private double jumpDistance;

		private double forwardSpeed;

		private double sidewaysSpeed;

		private double steeringAngle;

		/// <summary>
		/// The seed is fixed at 0, so every new board draws the same random sequence until
		/// ReseedRandom is called.
		/// </summary>
		public BoardPhysics(RaceClock clock, global::Magic.Game.Common.User.Weather weather, bool reserved)
		{
			this.clock = clock;
			this.weather = weather;
			airFriction = defaultAirFriction;
			jumpAirFriction = defaultJumpAirFriction;
			jumpHeightThreshold = 0.5;
			random = new SeededRandom(0);
			Matrix3 inertia = Matrix3.Diagonal(80.0, 80.0, 80.0);
			body = new RigidBody(inertia, 40.0, Vector3D.Zero, Matrix3.Identity());
			// Four contact corners, ±0.4 sideways and ±1.2 along the forward axis, sit 0.1 below
			// the body origin. They are tested against the ground plane each probe.
			contactPoints.Add(new Vector3D(0.4, -0.1, 1.2));
			contactPoints.Add(new Vector3D(-0.4, -0.1, 1.2));
			contactPoints.Add(new Vector3D(-0.4, -0.1, -1.2));
			contactPoints.Add(new Vector3D(0.4, -0.1, -1.2));
		}

		public Vector3D GetForwardAxis()
		{
			return body.Orientation.Column(2);
		}

		public Vector3D GetRightAxis()
		{
			return body.Orientation.Column(0);
		}

		public double GetGroundDistance()
		{
			return groundDistance;
		}

		protected void SetGroundDistance(double value)
		{
			groundDistance = value;
		}

		public Vector3D GetProjectedForward()
		{
			return projectedForward;
		}

		public HitInfo GetGroundHit()
		{
			return groundHit;
		}

		public Vector3D GetGroundNormal()
		{
			return groundNormal;
		}

		public Vector3D GetGroundPoint()
		{
			return groundPoint;
		}

		public bool GetIsJumping()
		{
			return isJumping;
		}

		protected void SetIsJumping(bool value)
		{
			isJumping = value;
		}

		public bool GetWasJumping()
		{
			return wasJumping;
		}

		protected void SetWasJumping(bool value)
		{
			wasJumping = value;
		}

		public double GetPreviousJumpDistance()
		{
			return previousJumpDistance;
		}

		protected void SetPreviousJumpDistance(double value)
		{
			previousJumpDistance = value;
		}

		public double GetJumpDistance()
		{
			return jumpDistance;
		}

		protected void SetJumpDistance(double value)
		{
			jumpDistance = value;
		}

		public double GetForwardSpeed()
		{
			return forwardSpeed;
		}

		private void SetForwardSpeed(double value)
		{
			forwardSpeed = value;
		}

		public double GetSidewaysSpeed()
		{
			return sidewaysSpeed;
		}

		private void SetSidewaysSpeed(double value)
		{
			sidewaysSpeed = value;
		}

		public double GetSteeringAngle()
		{
			return steeringAngle;
		}

		protected void SetSteeringAngle(double value)
		{
			steeringAngle = value;
		}

		public Vector3D GetPosition()
		{
			return position;
		}

		public Vector3D GetPreviousPosition()
		{
			return previousPosition;
		}

		public Frame3D GetOrientation()
		{
			return orientation;
		}

		public RigidBody GetBody()
		{
			return body;
		}

		public double GetLongitudinalSpeed()
		{
			return body.GetVelocity().Dot(GetForwardAxis());
		}

		/// <summary>
		/// Replaces the body velocity with the forward axis times factor. Any sideways part is
		/// dropped, and a factor of 0 stops the body.
		/// </summary>
		public void ScaleForwardVelocity(double factor)
		{
			body.SetVelocity(GetForwardAxis() * factor);
		}

		public double GetFlatForwardSpeed()
		{
			return body.GetVelocity().Dot(flatForward);
		}

		public Vector3D GetVelocity()
		{
			return velocity;
		}

		/// <summary>
		/// Sets both the body velocity and the cached velocity, so the next read agrees before Step
		/// recomputes it.
		/// </summary>
		public void TeleportTo(Vector3D value)
		{
			body.SetVelocity(value);
			velocity = value;
		}

		/// <summary>
		/// Multiplies by mass first, so callers pass an acceleration. ApplyDriveForces relies on
		/// this for NetForce.
		/// </summary>
		public void ApplyImpulse(Vector3D force)
		{
			body.AddForce(body.Mass * force);
		}

		/// <summary>
		/// Casts a vertical ray from Y 5000 down to Y -5000 above the target's X and Z. On a hit it
		/// places the body 0.1 above the hit, sets orientation and resets the ground data. On a
		/// miss only the jump flag changes.
		/// </summary>
		public void BeamTo(Vector3D target, Frame3D frame, bool below = false)
		{
			AppGlobals.TraceCategory(LogCat.PHYSICS, "BoardPhysics.Beamto = " + target.ToString(), null);
			Vector3D rayStart = target;
			rayStart.Y = 5000.0;
			Vector3D rayEnd = target;
			rayEnd.Y = 0.0 - rayStart.Y;
			bool found = clock.RayCast(out var hit, rayStart, rayEnd, true);
			hit.Normal.Normalize();
			if (found)
			{
				body.Position = hit.Point;
				if (below)
				{
					ref Vector3D bodyPosition = ref body.Position;
					bodyPosition.Y += 0.1;
				}
				else
				{
					ref Vector3D bodyPosition = ref body.Position;
					bodyPosition.Y += 0.1;
				}
				AppGlobals.TraceCategory(LogCat.PHYSICS, "BoardPhysics.BeamTo position = " + body.Position.ToString(), null);
				body.Orientation = new Matrix3(frame);
				UpdateOrientation();
				// Set after UpdateOrientation has copied the new position, so previous and current
				// position match and the next velocity has no jump from the teleport.
				previousPosition = position;
				groundPoint = hit.Point;
				groundNormal = hit.Normal;
				SetGroundDistance(0.0);
				flatForward = body.Orientation.Column(2);
				flatForward.Y = 0.0;
				missedGroundCount = 0;
			}
			else
			{
				AppGlobals.TraceCategory(LogCat.PHYSICS, "BoardPhysics.BeamTo: no ground hit at coords " + target, null);
			}
			SetIsJumping(false);
		}

		public void ReseedRandom(int seed)
		{
			random = new SeededRandom(seed);
		}

		/// <summary>
		/// Settings are copied, so later changes to the caller's object don't reach the friction
		/// table until this is called again.
		/// </summary>
		public void SetSkiSettings(RaceKey settings, double factor)
		{
			skiSettings = new RaceKey(settings);
			speedFactor = factor;
			frictionTable.Rebuild(skiSettings, speedFactor);
		}

		public void Step()
		{
			previousPosition = position;
			// Must run before the first integration, because RestoreBodyState rewinds to this pose
			// for the contact pass.
			SaveBodyState();
			ApplyGravity();
			UpdateFrictionState();
			UpdateGrip();
			if (!IsFrozen)
			{
				ApplyDriveForces();
			}
			else
			{
				SetSidewaysSpeed(0.0);
				SetForwardSpeed(0.0);
			}
			body.IntegrateMomentum(clock.StepDuration());
			body.IntegratePose(clock.StepDuration());
			if (traceBit && clock.Frame < 2)
			{
				AppGlobals.trace(LogCat.PHYSICS, "StepPhysic, updateimpulse, step = " + clock.Frame + "pos = " + body.Position);
			}
			if (extraTraceBit)
			{
				AppGlobals.trace(LogCat.PHYSICS, $"mPrevPosition X={BitConverter.DoubleToInt64Bits(previousPosition.X),16:X} Y={BitConverter.DoubleToInt64Bits(previousPosition.Y),16:X} Z={BitConverter.DoubleToInt64Bits(previousPosition.Z),16:X}");
				AppGlobals.trace(LogCat.PHYSICS, $"mPosition X={BitConverter.DoubleToInt64Bits(body.Position.X),16:X} Y={BitConverter.DoubleToInt64Bits(body.Position.Y),16:X} Z={BitConverter.DoubleToInt64Bits(body.Position.Z),16:X}");
			}
			if (!IsFrozen)
			{
				// The probe uses the pose after the first integration, so contacts are found where
				// the body would move without support.
				HasGround = ProbeGround();
				if (!HasGround)
				{
					// With no ground, Step returns here. Position, the orientation frame, velocity
					// and the Last speeds keep their old values this step.
					TeleportTo(Vector3D.Zero);
					ScaleForwardVelocity(0.0);
					return;
				}
				// Only pose and world inverse inertia are rewound. Any momentum from the first
				// pass is kept, so the second integration covers drive forces plus contact
				// impulses.
				RestoreBodyState();
				ApplyContactForces();
				body.IntegrateMomentum(clock.StepDuration());
				body.IntegratePose(clock.StepDuration());
				// Clamps sinking. With an offset of 0.3, the body is raised by 0.2 and ends 0.1
				// below its old ground point height.
				if (groundOffset > 0.1)
				{
					ref Vector3D bodyPosition = ref body.Position;
					bodyPosition.Y += groundOffset - 0.1;
				}
			}
			if (traceBit && clock.Frame < 2)
			{
				AppGlobals.TraceCategory(LogCat.PHYSICS, "StepPhysic, aftercollision, step = " + clock.Frame + "pos = " + body.Position, null);
			}
			UpdateJumpState();
			UpdateOrientation();
			if (traceBit && clock.Frame < 2)
			{
				AppGlobals.TraceCategory(LogCat.PHYSICS, "StepPhysic, updatetransform, step = " + clock.Frame + "pos = " + body.Position, null);
			}
			flatForward = body.Orientation.Column(2);
			flatForward.Y = 0.0;
			// Example: 0.3 moved over a 0.02 step gives 15.
			velocity = (position - previousPosition) * (1.0 / clock.StepDuration());
			LastSidewaysSpeed = GetSidewaysSpeed();
			LastForwardSpeed = GetForwardSpeed();
		}

		/// <summary>
		/// Returns false only when the ray misses. A hit with nonzero surface type returns true but
		/// rebuilds no contacts, so the contact list from the last probe is applied again.
		/// </summary>
		private bool ProbeGround()
		{
			Vector3D probe = new Vector3D(0.0, 100.0, 0.0);
			// If the hit's surface type is nonzero, the probe counts as ground, but ground point, normal,
			// contacts, and groundOffset keep their old values.
			bool found = clock.RayCast(out groundHit, body.Position + probe, body.Position - probe, 0xFFFFFFF0u, true);
			if (!found)
			{
				missedGroundCount++;
				return false;
			}
			if (groundHit.HitSurface.Type != 0)
			{
				return true;
			}
			if (found)
			{
				missedGroundCount = 0;
				groundPoint = groundHit.Point;
				groundNormal = groundHit.Normal;
				// The hit's fraction along the 200 long probe gives the body's height above the
				// ground, -100 to 100. For example, 0.5 gives 0.
				SetGroundDistance(groundHit.Fraction * 200.0 - 100.0);
			}
			hasContactPoints = false;
			groundOffset = (groundPoint - body.Position).Y;
			contactHits.Clear();
			Vector3D right = body.Orientation.Column(0);
			Vector3D forward = body.Orientation.Column(2);
			Vector3D normal = groundNormal;
			// Projects the body's right and forward axes onto the ground plane to build a frame.
			// Contact corners are then mapped onto the plane in that frame.
			Vector3D groundRight = right - Vector3D.Dot(right, normal) * normal;
			groundRight.Normalize();
			Vector3D groundForward = forward - Vector3D.Dot(forward, normal) * normal;
			groundFrame = new Matrix3(groundRight, normal, groundForward, true);
			foreach (Vector3D point in contactPoints)
			{
				AddContactPoint(point);
			}
			return true;
		}

		/// <summary>
		/// Compares a corner placed by the body pose with the same corner placed on the ground
		/// plane. Only corners below the plane are recorded, and the Y gap is stored as depth in
		/// Fraction.
		/// </summary>
		private void AddContactPoint(Vector3D localPoint)
		{
			HitInfo contact = default(HitInfo);
			Vector3D groundPosition = groundFrame * localPoint;
			groundPosition += groundPoint;
			Vector3D worldPosition = body.Orientation * localPoint + body.Position;
			contact.Point = worldPosition;
			contact.Normal = groundNormal;
			if (worldPosition.Y < groundPosition.Y)
			{
				contact.Fraction = groundPosition.Y - worldPosition.Y;
				contactHits.Add(contact);
				hasContactPoints = true;
			}
		}

		private void ApplyContactForces()
		{
			foreach (HitInfo contact in contactHits)
			{
				ApplyContactForce(contact.Point, contact.Normal, contact.Fraction);
			}
		}

		/// <summary>
		/// Acts along the body's own up axis. Damping applies only while the point moves into the
		/// ground, and a spring term adds depth past a 0.02 slop times 50.
		/// </summary>
		private void ApplyContactForce(Vector3D point, Vector3D normal, double depth)
		{
			Vector3D up = body.Orientation.Column(1);
			double inverseMass = GetInverseEffectiveMass(point, up);
			Vector3D offset = point - body.Position;
			Vector3D pointVelocity = body.GetPointVelocity(offset);
			double normalSpeed = Vector3D.Dot(pointVelocity, up);
			double approachSpeed = normalSpeed * -1.0;
			depth = MathUtil.Max(0.0, depth - 0.02);
			// Example: a depth of 0.05 becomes 0.03 after the slop, which adds a spring impulse of
			// 1.5 along up.
			Vector3D impulse = ((!(approachSpeed > 0.0)) ? Vector3D.Zero : (inverseMass * approachSpeed * up * 0.075));
			impulse += up * depth * 50.0;
			body.ApplyImpulse(offset, impulse);
		}

		private void ApplyGravity()
		{
			// Torque and force are reset here each step, so drive forces must be added after this
			// call.
			body.Torque = Vector3D.Zero;
			if (!IsFrozen)
			{
				body.SetForce(gravity * body.Mass);
			}
			else
			{
				body.SetForce(Vector3D.Zero);
			}
		}

		/// <summary>
		/// Returns the reciprocal of the body's inverse mass along the direction at that point.
		/// This is the effective mass the damping impulse is scaled by.
		/// </summary>
		private double GetInverseEffectiveMass(Vector3D point, Vector3D direction)
		{
			Vector3D offset = point - body.Position;
			double effectiveMass = body.GetInverseMassAlong(offset, direction);
			return 1.0 / effectiveMass;
		}

		private void RestoreBodyState()
		{
			body.InverseOrientation = savedInverseOrientation;
			body.Position = savedBodyPosition;
			body.Orientation = savedBodyRotation;
			body.InverseInertiaWorld = savedInverseInertia;
		}

		private void SaveBodyState()
		{
			savedBodyPosition = body.Position;
			savedBodyRotation = body.Orientation;
			savedInverseOrientation = body.InverseOrientation;
			savedInverseInertia = body.InverseInertiaWorld;
		}

		/// <summary>
		/// Clamps grip to 0 to 1 and turns it into a grip state with hysteresis. That state picks
		/// values from the weather's friction curve and scales both air frictions.
		/// </summary>
		private void UpdateFrictionState()
		{
			if (grip > 1.0)
			{
				grip = 1.0;
			}
			if (grip < 0.0)
			{
				grip = 0.0;
			}
			double doubleState = grip * 2.0;
			double tolerance = 0.4;
			double baseState = MathUtil.Floor(doubleState);
			if (baseState == 2.0)
			{
				baseState = 1.0;
			}
			// Example: grip 0.1 doubles to 0.2, below 0.4, giving state 0. Grip 0.45 doubles to
			// 0.9, above 0.6, giving state 1. Grip 0.3 doubles to 0.6, inside the band, so the old
			// state is kept. Grip 1.0 gives base 1 and a gap of 1.0, so state 2.
			if (doubleState - baseState < tolerance)
			{
				gripState = (int)baseState;
			}
			else if (doubleState - baseState > 1.0 - tolerance)
			{
				gripState = (int)baseState + 1;
			}
			FrictionCurve curve = frictionTable.GetCurve(weather);
			slideFriction = curve.SlideFriction[gripState];
			agility = curve.Agility[gripState];
			maxNoSlip = curve.MaxNoSlip[gripState];
			longitudinalDrag = curve.LongitudinalDrag;
			if (traceBit && clock.Frame < 2)
			{
				AppGlobals.TraceCategory(LogCat.PHYSICS, "sidewardfrict " + slideFriction + ", agility = " + agility + ", maxnoslip = " + maxNoSlip + ", state = " + gripState + ", doublestate = " + doubleState, null);
			}
			// By state, this factor is 0, 1 or about 2.63. Air friction then becomes 1, 2.9 or
			// about 6.0 times its default.
			double additionalFriction = gripState * 0.85 - 0.33;
			if (additionalFriction < 0.0)
			{
				additionalFriction = 0.0;
			}
			additionalFriction /= 0.52;
			airFriction = defaultAirFriction;
			airFriction *= 1.0 + additionalFriction * 1.9;
			jumpAirFriction = defaultJumpAirFriction * (1.0 + additionalFriction * 1.9);
			// A GlobalAirFriction of 1.0 leaves both frictions unchanged, and 1.5 doubles them.
			double globalFactor = (GlobalAirFriction - 1.0) * 2.0 + 1.0;
			airFriction *= globalFactor;
			jumpAirFriction *= globalFactor;
			if (traceBit && clock.Frame < 2)
			{
				AppGlobals.TraceCategory(LogCat.PHYSICS, "airfrict = " + airFriction + ", jumpairfrict = " + jumpAirFriction, null);
				AppGlobals.TraceCategory(LogCat.PHYSICS, "globalairfrict1 = " + GlobalAirFriction + ", globalairfrict2 = " + globalFactor + ", additionalfrict = " + additionalFriction + ", defaultmobile = " + defaultAirFriction + ", defaultjump = " + defaultJumpAirFriction, null);
			}
		}

		private void UpdateGrip()
		{
			double dt = clock.StepDuration();
			// The target is (1 - throttle) / 2. A throttle of 1 aims for 0, and -1 aims for 1. A
			// throttle from -0.2 to 0.2 falls in the dead zone, where grip eases back to 0.5.
			double target = MathUtil.Clamp((ThrottleInput * -1.0 + 1.0) * 0.5, 0.0, 1.0);
			if (MathUtil.Abs(target - 0.5) > 0.1)
			{
				// Grip moves toward the target at 1.35 per second with no clamp at the target, so
				// it can pass it by up to one step's change.
				if (target < grip)
				{
					grip -= dt * 1.35;
				}
				else if (target > grip)
				{
					grip += dt * 1.35;
				}
			}
			else if (grip > 0.5)
			{
				grip -= dt * 1.35;
				if (grip < 0.5)
				{
					grip = 0.5;
				}
			}
			else
			{
				grip += dt * 1.35;
				if (grip > 0.5)
				{
					grip = 0.5;
				}
			}
			// Timed grip boosts or drops after the jump press starts. Gaps in the ranges, such as above
			// 3.5 s, leave grip untouched here.
			if (jumpPressTimer > 0.0)
			{
				if (ThrottleInput < 0.9)
				{
					if (jumpPressTimer <= 0.33)
					{
						grip += dt * 3.0;
					}
					else if (jumpPressTimer <= 3.0)
					{
						grip += dt * 1.75;
					}
					else if (jumpPressTimer < 3.5)
					{
						grip -= dt;
					}
				}
				else if (jumpPressTimer > 0.07)
				{
					if (jumpPressTimer <= 0.33)
					{
						grip += dt * 4.0;
					}
					else if (jumpPressTimer < 1.0)
					{
						grip -= dt;
					}
				}
			}
			grip = MathUtil.Min(1.0, grip);
			grip = MathUtil.Max(0.0, grip);
			GripLevel = grip;
		}

		/// <summary>
		/// Stores the previous jump flag and distance first, so callers can spot the step where a
		/// jump starts or ends.
		/// </summary>
		private void UpdateJumpState()
		{
			SetWasJumping(GetIsJumping());
			SetPreviousJumpDistance(GetJumpDistance());
			if (!GetIsJumping())
			{
				// A jump starts when the body is more than 0.5 above the last ground point. That
				// point may be stale after a probe miss or a nonzero surface type.
				if (body.Position.Y > groundPoint.Y + jumpHeightThreshold)
				{
					SetIsJumping(true);
					jumpStart = body.Position;
					SetJumpDistance(0.0);
				}
			}
			else if (!hasContactPoints)
			{
				SetJumpDistance((jumpStart - body.Position).Magnitude());
			}
			else
			{
				// Landing is detected by any corner below the ground plane. The straight-line
				// distance from the jump start decides a hard landing.
				SetIsJumping(false);
				SetJumpDistance((jumpStart - body.Position).Magnitude());
				if (GetJumpDistance() > 30.0)
				{
					hardLanding = true;
				}
			}
		}

		/// <summary>
		/// Builds an acceleration in NetForce from side grip, drag along the skis and quadratic air
		/// drag. It also adds steering torque and handles the landing push and the skid press.
		/// </summary>
		private void ApplyDriveForces()
		{
			double dt = clock.StepDuration();
			double invDt = 1.0 / dt;
			NetForce = Vector3D.Zero;
			SlideSpeed = 0.0;
			Vector3D right = body.Orientation.Column(0);
			Vector3D forward = body.Orientation.Column(2);
			Vector3D bodyVelocity = body.GetVelocity();
			Vector3D normal = GetGroundNormal();
			bool onGround = !GetIsJumping();
			Vector3D direction = bodyVelocity;
			double speed = direction.Normalize();
			Vector3D angularVelocity = body.InverseInertiaWorld * body.AngularMomentum;
			// Counts press time here, after UpdateGrip has already used the old value.
			if (JumpPressure > 0.0)
			{
				jumpPressTimer += dt;
			}
			else
			{
				jumpPressTimer = 0.0;
			}
			if (hardLanding)
			{
				hardLanding = false;
				landingPushTimer = 0.3;
			}
			if (landingPushTimer > 0.0)
			{
				landingPushTimer -= dt;
			}
			// The timer is decremented before this check, so the push stops on the step where it
			// reaches zero.
			if (landingPushTimer > 0.0)
			{
				body.AddForce(normal * -1.0 * body.Mass * 15.0);
			}
			projectedForward = forward - Vector3D.Dot(forward, normal) * normal;
			if (onGround)
			{
				// Holding the jump press for 0.7 to 1.0 s pushes the board into the ground at 7
				// times mass and marks a skid.
				if (jumpPressTimer > 0.7 && jumpPressTimer < 1.0)
				{
					body.AddForce(normal * -1.0 * body.Mass * 7.0);
					IsSkidding = true;
				}
				else
				{
					IsSkidding = false;
				}
				Vector3D groundRight = right - Vector3D.Dot(right, normal) * normal;
				groundRight.Normalize();
				SetSteeringAngle(-groundRight.Y);
				double lateralVelocity = Vector3D.Dot(body.LinearMomentum, groundRight) * body.InverseMass;
				// The turn rate adds a draw from the seeded generator to agility in degrees, then
				// converts to radians per step. This is why the generator is part of the snapshot.
				double turnRate = (agility + random.NextDouble()) * 3.1415926535 / 180.0 * dt;
				Vector3D turnTorque = body.Orientation * body.Inertia * body.InverseOrientation * normal * turnRate;
				// A nonzero digital steer overrides the analog value and turns off the correction
				// below.
				double steerInput = ((SteerDigitalInput == 0.0) ? SteerInput : SteerDigitalInput);
				double steer = MathUtil.Clamp(steerInput, -1.0, 1.0);
				Vector3D steerTorque = turnTorque * steer;
				body.Torque += steerTorque * invDt;
				Vector3D targetSpin = body.Inertia * Vector3D.UnitY * turnRate * steer * invDt;
				Vector3D currentSpin = body.InverseOrientation * angularVelocity;
				// Analog only: derives a corrected steer from the gap between half the target spin
				// and the current body-space spin. It clamps that to ±2 and adds turn torque for
				// the difference from the raw steer.
				if (steer != 0.0 && SteerDigitalInput == 0.0)
				{
					Vector3D halfSpin = body.InverseInertia * targetSpin / 2.0;
					double correctedSteer = (((halfSpin - currentSpin) * invDt + currentSpin * 2.0) / (invDt * turnRate)).Y;
					correctedSteer = MathUtil.Min(2.0, correctedSteer);
					correctedSteer = MathUtil.Max(-2.0, correctedSteer);
					double steerCorrection = correctedSteer - steer;
					if (steerCorrection != 0.0)
					{
						Vector3D correctionTorque = turnTorque * steerCorrection;
						body.Torque += correctionTorque * invDt;
					}
				}
				double friction = slideFriction;
				double maxGripForce = 9.81 * maxNoSlip;
				double frictionForce = -lateralVelocity * friction;
				double frictionMagnitude = MathUtil.Abs(frictionForce);
				// The stop force is the lateral speed divided by the step, capped at 9.81 ×
				// maxNoSlip. Example: lateral 2, step 0.02 and maxNoSlip 1 give -100, capped to
				// -9.81. Friction 0.5 gives only -1, so -9.81 is chosen.
				double stopForce = -lateralVelocity * invDt;
				double stopMagnitude = MathUtil.Abs(stopForce);
				if (stopMagnitude > maxGripForce)
				{
					stopForce = stopForce * maxGripForce / stopMagnitude;
					stopMagnitude = maxGripForce;
				}
				double sideForce = ((stopMagnitude > frictionMagnitude) ? stopForce : frictionForce);
				NetForce += sideForce * groundRight;
				double speedAlongSkis = Vector3D.Dot(projectedForward, bodyVelocity);
				NetForce += projectedForward * -1.0 * speedAlongSkis * longitudinalDrag;
				SlideSpeed = MathUtil.Abs(sideForce);
				// Both are smoothed with weight 0.1 on the new value. Forward speed tracks
				// stopForce, not motion along the skis.
				SetSidewaysSpeed(GetSidewaysSpeed() * 0.9 + sideForce * 0.1);
				SetForwardSpeed(GetForwardSpeed() * 0.9 + stopForce * 0.1);
				NetForce += -speed * speed * airFriction * direction;
			}
			else
			{
				// In the air only the stronger jump air drag applies. There is no grip, steering
				// or skid.
				NetForce += -speed * speed * jumpAirFriction * direction;
			}
			ApplyImpulse(NetForce);
			// Damps spin each step with torque equal to world inertia times twice the angular
			// velocity.
			body.Torque -= body.Orientation * body.Inertia * body.Orientation.Transpose() * (angularVelocity * 2.0);
		}

		/// <summary>
		/// Rebuilds only the orientation frame and position copy, not the body's own orientation.
		/// Forward is blended toward the ground-projected forward.
		/// </summary>
		private void UpdateOrientation()
		{
			position = body.Position;
			Vector3D forward = body.Orientation.Column(2);
			Vector3D up = body.Orientation.Column(1);
			if (projectedForward.SqrMagnitude() != 0.0)
			{
				// Uses velocity from the previous step. Example: speed 16 gives a blend of 0.5.
				// Speed 5 is raised to 0.2, and 18.5 or more is capped at 0.75.
				double blend = (velocity.Magnitude() - 11.0) / 10.0;
				blend = MathUtil.Max(0.2, blend);
				blend = MathUtil.Min(0.75, blend);
				forward = Vector3D.Lerp(forward, projectedForward, blend);
			}
			Vector3D zAxis = forward;
			// The cross products re-orthogonalize the axes after blending, with X taken from the
			// body's up axis and the blended forward.
			Vector3D xAxis = Vector3D.Cross(up, zAxis);
			xAxis.Normalize();
			Vector3D yAxis = Vector3D.Cross(zAxis, xAxis);
			AxisFrame frame = new AxisFrame(ref xAxis, ref yAxis, ref zAxis, false);
			Frame3D.FromAxes(ref frame, out orientation);
		}
	}
}
