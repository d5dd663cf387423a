/*
 * Drives a set of camera components on one rig object around a single skier. The constructor sorts
 * the rig's TargetCameraBase components into a fixed order: the follow camera, then the
 * first-person camera, then the crash camera, then the rest. It fills mOptions in step with that
 * order, so one index picks both a camera and its options. The active camera carries the rig's
 * pause state and the others are paused, except that during a crash a camera whose options lack
 * HandlesCrashes yields to mCrashCam. SetSkier binds a skier; each frame, UpdateTargets feeds it
 * direction and velocity, and UpdateCamera handles status changes and applies every camera's
 * transform.
 */
using System.Collections.Generic;
using System.Linq;
using Geometry;
using UnityEngine;

namespace Cameras
{
	public class CameraRig
	{
		/// <summary>
		/// Mirrors the active camera's IsFirstPerson option; UpdateFirstPersonFlag keeps it in
		/// step, and LateUpdate reads it to restore first-person hiding.
		/// </summary>
		public bool IsFirstPersonActive;
		/// <summary>
		/// Copied onto the first-person camera's IsJitterActive on every UpdateCamera call.
		/// </summary>
		public bool IsJitterEnabled;
		public bool IsPaused;

		/// <summary>
		/// Pause state the rig wants. It starts true, and whichever camera is live (the active
		/// camera or the crash camera) receives it, while the handoffs force the other to true.
		/// </summary>
		private bool mPaused;
		private Transform mRigTransform;
		/// <summary>
		/// Takes over during a crash when the active camera's options lack HandlesCrashes. It is a
		/// ReplayCameraControl that has both a track spline and a segment root, else the look-at
		/// camera, else null.
		/// </summary>
		private TargetCameraBase mCrashCam;
		/// <summary>
		/// Set when a crash starts and cleared when it ends, so UpdateCamera swaps the replay path
		/// only on those edges.
		/// </summary>
		private bool mInCrashMode;
		private TargetCameraBase mActiveCam;
		/// <summary>
		/// Index into both mCameras and mOptions, which hold one entry per camera at the same
		/// position.
		/// </summary>
		private int mActiveIndex;
		private FirstPersonCam mFirstPersonCam;
		private SkierPhysic mSkier;
		private bool mHasUpdated;
		/// <summary>
		/// Status from the previous UpdateCamera call; a difference from the current status
		/// triggers a replay camera type refresh.
		/// </summary>
		private SkierBase.SkierStatus mLastStatus;
		private TargetCameraBase mFollowCam;
		private RaceCamerasTrigger mTrigger;
		/// <summary>
		/// Set while the skier restores after a crash, so that LateUpdate re-applies first-person
		/// hiding afterwards.
		/// </summary>
		private bool mRestoreFirstPerson;
		private List<CameraOptions> mOptions = new List<CameraOptions>();
		private List<TargetCameraBase> mCameras = new List<TargetCameraBase>();

		public CameraRig(GameObject rig)
		{
			mHasUpdated = false;
			mPaused = true;
			mRigTransform = rig.transform;
			mTrigger = mRigTransform.gameObject.AddComponent<RaceCamerasTrigger>();
			mTrigger.Target = this;

			// A recognised camera is removed from otherCams without advancing i, so the next
			// element slides into slot i. Only unrecognised cameras advance i and stay for the
			// generic pass below. A later camera of the same kind replaces an earlier one.
			List<TargetCameraBase> otherCams = mRigTransform.GetComponents<TargetCameraBase>().ToList();
			TargetCameraBase lookAtCam = null;
			int i = 0;
			while (i < otherCams.Count)
			{
				TargetCameraBase cam = otherCams[i];
				if (cam is FirstPersonCam)
				{
					mFirstPersonCam = cam as FirstPersonCam;
					otherCams.RemoveAt(i);
				}
				else if (cam is SmoothFollowGame || cam is SmoothFollowGameDesktop)
				{
					mFollowCam = cam;
					if (cam is SmoothFollowGameDesktop)
					{
						(cam as SmoothFollowGameDesktop).ResetToStart();
					}
					otherCams.RemoveAt(i);
				}
				else if (cam is SmoothLookAtGame)
				{
					lookAtCam = cam;
					otherCams.RemoveAt(i);
				}
				else if (cam is ReplayCameraControl)
				{
					ReplayCameraControl replayCam = cam as ReplayCameraControl;
					if (replayCam.TrackSpline != null && replayCam.ReplaySegmentRoot != null)
					{
						replayCam.CurrentCamType = ReplaySegment.CamType.REPLAY;
						mCrashCam = replayCam;
					}
					// A replay control that lacks its spline or segment root is removed here but
					// never added to mCameras, so it is left out entirely.
					otherCams.RemoveAt(i);
				}
				else
				{
					i++;
				}
			}

			// The look-at camera becomes the crash camera only when no usable replay control was
			// found; otherwise it is dropped.
			if (mCrashCam == null && lookAtCam != null)
			{
				mCrashCam = lookAtCam;
			}
			// This order fixes the indices: with every kind present, the follow camera is 0,
			// first-person is 1, the crash camera is 2 and the remaining cameras are 3 onwards.
			if (mFollowCam != null)
			{
				mCameras.Add(mFollowCam);
				mOptions.Add(new CameraOptions { Type = CameraType.CAM_THIRD_PERSON });
			}
			if (mFirstPersonCam != null)
			{
				mCameras.Add(mFirstPersonCam);
				mOptions.Add(new CameraOptions { IsFirstPerson = true, Type = CameraType.CAM_FIRST_PERSON });
			}
			if (mCrashCam != null)
			{
				mCameras.Add(mCrashCam);
				// A look-at crash camera is marked internal, so CycleCamera never lands on it. It
				// keeps the default CAM_GENERIC type and HandlesCrashes false.
				if (mCrashCam is SmoothLookAtGame)
				{
					mOptions.Add(new CameraOptions { IsInternalCam = true });
				}
				else
				{
					mOptions.Add(new CameraOptions { IsReplayCam = true, HandlesCrashes = true, Type = CameraType.CAM_REPLAY });
				}
			}

			foreach (TargetCameraBase otherCam in otherCams)
			{
				mCameras.Add(otherCam);
				// Remaining cameras keep running through crashes and count as replay cameras;
				// those that are neither debug nor helicopter cameras keep CAM_GENERIC.
				CameraOptions options = new CameraOptions { HandlesCrashes = true, IsReplayCam = true };
				if (otherCam is DebugReplayCam)
				{
					options.Type = CameraType.CAM_DEBUG;
				}
				else if (otherCam is HelicopterCam)
				{
					options.Type = CameraType.CAM_HELICOPTER;
				}
				mOptions.Add(options);
			}

			foreach (TargetCameraBase camera in mCameras)
			{
				camera.Pause = true;
			}

			// Index 0 is read unconditionally, so at least one camera must have been added above.
			mActiveIndex = 0;
			mCameras[mActiveIndex].Pause = mPaused;
			mActiveCam = mCameras[mActiveIndex];
			IsFirstPersonActive = mOptions[mActiveIndex].IsFirstPerson;
		}

		public void SetFixedStartCamTransform(Transform startTransform)
		{
			if (mFollowCam is SmoothFollowGameDesktop)
			{
				SmoothFollowGameDesktop desktopCam = mFollowCam as SmoothFollowGameDesktop;
				desktopCam.FixedStartCamTransform = startTransform;
			}
		}

		public bool GetPaused()
		{
			return mPaused;
		}

		public void SetPaused(bool paused)
		{
			mPaused = paused;
			// During a crash the pause goes to the crash camera, unless the active camera handles
			// crashes itself.
			bool crashCamActive = IsCrashing() && !mOptions[mActiveIndex].HandlesCrashes;
			if (crashCamActive)
			{
				mCrashCam.Pause = mPaused;
			}
			else
			{
				mActiveCam.Pause = mPaused;
			}
		}

		public CameraOptions GetActiveOptions()
		{
			return mOptions[mActiveIndex];
		}

		public void DestroyTrigger()
		{
			UnityEngine.Object.Destroy(mTrigger);
		}

		public void LateUpdate()
		{
			// Runs only after UpdateCamera flagged a restore, and re-applies the hiding only if
			// first person is still selected.
			if (mRestoreFirstPerson)
			{
				mRestoreFirstPerson = false;
				if (IsFirstPersonActive)
				{
					SetFirstPersonMode(mSkier, true);
				}
			}
		}

		public void FreezeDesktopCam()
		{
			if (mFollowCam is SmoothFollowGameDesktop)
			{
				(mFollowCam as SmoothFollowGameDesktop).ResetToStart();
			}
		}

		public void SetSkier(SkierPhysic skier)
		{
			// To move first person between skiers, the previous skier is unhidden before the new
			// one is hidden.
			if (mSkier != null && mSkier != skier && IsFirstPersonActive)
			{
				SetFirstPersonMode(mSkier, false);
				SetFirstPersonMode(skier, true);
			}
			// Measured while mSkier still holds the old skier, because IsCrashing reads mSkier.
			bool wasCrashing = mSkier != null && IsCrashing();
			mSkier = skier;

			// Without a skier every camera is detached and the method returns early, so the Reset
			// pass is skipped.
			if (skier == null)
			{
				foreach (TargetCameraBase cam in mCameras)
				{
					cam.Target = null;
					cam.TargetDirection = Vector3.forward;
					cam.TargetVelocity = Vector3.zero;
				}
				return;
			}

			mLastStatus = mSkier.GetStatus();
			foreach (TargetCameraBase cam in mCameras)
			{
				cam.Target = skier.CamTarget;
				cam.TargetDirection = skier.GetForwardAxis().ToVector3();
				cam.TargetVelocity = Vector3.zero;
			}

			// Replay cameras follow the head trail, or get no path while the new skier is
			// crashing.
			SetReplayCameraPath(!IsCrashing() ? skier.headTrail : null);
			if (mFollowCam != null)
			{
				if (mFollowCam is SmoothFollowGameDesktop)
				{
					mFollowCam.SetCameraPath(skier.skiTrail);
				}
				else
				{
					mFollowCam.SetCameraPath(skier.headTrail);
				}
			}
			if (mFirstPersonCam != null)
			{
				mFirstPersonCam.SetCameraPath(skier.headTrail);
			}

			// If the old skier was crashing and the new one is not, the view goes back from the
			// crash camera to the active camera.
			if (wasCrashing && !IsCrashing() && !mOptions[mActiveIndex].HandlesCrashes)
			{
				mCrashCam.Pause = true;
				UpdateReplayCamType();
				mActiveCam.Pause = mPaused;
			}

			foreach (TargetCameraBase cam in mCameras)
			{
				cam.Reset();
			}
		}

		public void UpdateTargets(float deltaTime)
		{
			// Needs a skier. Every camera, paused or not, interpolates and receives the same
			// direction and velocity.
			Vector3 direction = mSkier.GetForwardAxis().ToVector3();
			Vector3 velocity = mSkier.Velocity().ToVector3();
			foreach (TargetCameraBase cam in mCameras)
			{
				cam.OnInterpolate(deltaTime);
				cam.TargetDirection = direction;
				cam.TargetVelocity = velocity;
			}
		}

		public void CycleCamera(bool skipReplayCams)
		{
			// Walks forward and wraps past the end. Example with options third person, first
			// person, internal crash camera and replay helicopter: from 1 with skipReplayCams,
			// index 2 is skipped as internal, 3 as replay, 4 wraps to 0, which is found.
			int start = mActiveIndex;
			bool found = false;
			int index = start + 1;
			while (!found)
			{
				if (index >= mOptions.Count)
				{
					index = 0;
				}
				// Reaching start again ends the search after a full lap; the start index is then
				// chosen, and SelectCamera does nothing.
				if (index == start)
				{
					found = true;
				}
				if (!mOptions[index].IsInternalCam)
				{
					if (skipReplayCams)
					{
						if (!mOptions[index].IsReplayCam)
						{
							found = true;
						}
					}
					else
					{
						found = true;
					}
				}
				if (!found)
				{
					index++;
				}
			}

			// The debug camera is handed the skier's body position when entering it.
			if (!skipReplayCams && mOptions[index].Type == CameraType.CAM_DEBUG)
			{
				DebugReplayCam debugCam = mCameras[index] as DebugReplayCam;
				if (debugCam != null)
				{
					debugCam.MoveTo(mSkier.bodyTrail.GetPosition().ToVector3());
				}
			}
			SelectCamera(index);
		}

		public bool TrySelectCamera(CameraType type)
		{
			if (mOptions[mActiveIndex].Type == type)
			{
				return true;
			}
			// The first match wins, so among cameras sharing a type (several may be CAM_GENERIC)
			// only the lowest index can be selected.
			for (int i = 0; i < mOptions.Count; i++)
			{
				if (mOptions[i].Type == type)
				{
					SelectCamera(i);
					return true;
				}
			}
			return false;
		}

		public void AttachToRig()
		{
			// Needs both the first-person and follow cameras and a skier; both cameras move onto
			// the body trail.
			mFirstPersonCam.SetCameraPath(mSkier.bodyTrail);
			mFollowCam.SetCameraPath(mSkier.bodyTrail);
		}

		public void UpdateCamera(float blend, float deltaTime, float raceTime)
		{
			if (!mHasUpdated)
			{
				mHasUpdated = true;
			}
			SetOverrideDeltaTimes(deltaTime);

			// These defaults stand when the skier is absent or finished; the else branch below
			// overwrites flying and position for a skier still racing.
			if (mFirstPersonCam != null)
			{
				mFirstPersonCam.IsFirstPersonFlying = false;
				mFirstPersonCam.playerPosition = 0.5;
				mFirstPersonCam.IsJitterActive = IsJitterEnabled;
			}

			// With no skier, no camera transform is applied this frame.
			if (mSkier == null)
			{
				return;
			}

			bool statusChanged = mSkier.GetStatus() != mLastStatus;
			mLastStatus = mSkier.GetStatus();

			// Statuses from FINISHED upward freeze the follow camera's position.
			if (mSkier.GetStatus() >= SkierBase.SkierStatus.FINISHED)
			{
				if (mFollowCam is SmoothFollowGame)
				{
					(mFollowCam as SmoothFollowGame).FreezePosition = true;
				}
				else if (mFollowCam is SmoothFollowGameDesktop)
				{
					(mFollowCam as SmoothFollowGameDesktop).FreezePosition = true;
				}
			}
			else
			{
				if (mFirstPersonCam != null)
				{
					mFirstPersonCam.IsFirstPersonFlying = mSkier.IsJumping();
					mFirstPersonCam.playerPosition = mSkier.GetGripLevel();
				}

				bool handlesCrashes = mOptions[mActiveIndex].HandlesCrashes;
				// On restoring, the view goes back from the crash camera, the active camera is
				// reset, and first-person hiding is scheduled for LateUpdate.
				if (mSkier.isRestoring)
				{
					if (!mCrashCam.Pause && !handlesCrashes)
					{
						mCrashCam.Pause = true;
						UpdateReplayCamType();
						mActiveCam.Pause = mPaused;
					}
					mActiveCam.Reset();
					mSkier.bodyTrail.ClearSnapped();
					mRestoreFirstPerson = true;
				}

				// Crash start: the crash camera takes over once, while it is still paused and the
				// active camera runs. First-person hiding is lifted so the skier is visible.
				if (IsCrashing() && !handlesCrashes && mCrashCam.Pause && !mActiveCam.Pause)
				{
					UpdateReplayCamType();
					mCrashCam.Pause = mPaused;
					mActiveCam.Pause = true;
					if (IsFirstPersonActive)
					{
						SetFirstPersonMode(mSkier, false);
					}
				}

				bool crashing = IsCrashing();
				// Edge detection on crashing: replay cameras lose their path when a crash begins
				// and get the head trail back when it ends.
				if (crashing && !mInCrashMode)
				{
					mInCrashMode = true;
					SetReplayCameraPath(null);
				}
				else if (!crashing && mInCrashMode)
				{
					mInCrashMode = false;
					SetReplayCameraPath(mSkier.headTrail);
				}

				if (statusChanged)
				{
					UpdateReplayCamType();
				}
			}

			ApplyCameraTransforms(blend, raceTime);
		}

		private void UpdateReplayCamType()
		{
			ReplayCameraControl replayCam = null;
			ReplaySegment.CamType camType = ReplaySegment.CamType.REPLAY;
			// While crashing, a replay-control crash camera gets CRASH; otherwise a replay-control
			// active camera gets REPLAY. If neither applies, nothing changes.
			if (IsCrashing() && mCrashCam is ReplayCameraControl)
			{
				replayCam = mCrashCam as ReplayCameraControl;
				camType = ReplaySegment.CamType.CRASH;
			}
			else if (mActiveCam is ReplayCameraControl)
			{
				replayCam = mActiveCam as ReplayCameraControl;
			}

			if (replayCam != null && replayCam.CurrentCamType != camType)
			{
				replayCam.CurrentCamType = camType;
			}
		}

		/// <summary>
		/// raceTime is accepted but not used here.
		/// </summary>
		private void ApplyCameraTransforms(float blend, float raceTime)
		{
			// Every camera, paused or not, is given the blend.
			foreach (TargetCameraBase cam in mCameras)
			{
				cam.ApplyTransformAt(blend);
			}
		}

		/// <summary>
		/// Only ReplayCameraControl cameras are touched; a null path detaches them for the length
		/// of a crash.
		/// </summary>
		private void SetReplayCameraPath(Anchor path)
		{
			for (int i = 0; i < mCameras.Count; i++)
			{
				TargetCameraBase cam = mCameras[i];
				if (cam is ReplayCameraControl)
				{
					cam.SetCameraPath(path);
				}
			}
		}

		private bool IsCrashing()
		{
			if (mSkier == null)
			{
				return false;
			}
			return mSkier.GetStatus() == SkierBase.SkierStatus.CRASHING
				|| mSkier.GetStatus() == SkierBase.SkierStatus.FINISHEDCRASH;
		}

		private void SelectCamera(int index)
		{
			if (mActiveIndex == index)
			{
				return;
			}

			// The pause handoff depends on whether the old and new options differ in
			// HandlesCrashes during a crash. Otherwise the new camera inherits the old camera's
			// pause and the old one is paused. Example while crashing: going from a helicopter
			// camera (handles crashes) to the follow camera (does not) pauses the helicopter, runs
			// the crash camera and keeps the follow camera paused.
			bool prevHandlesCrashes = mOptions[mActiveIndex].HandlesCrashes;
			mActiveIndex = index;
			TargetCameraBase cam = mCameras[index];
			CameraOptions options = mOptions[index];
			bool crashing = IsCrashing();
			bool switched = false;

			if (crashing && prevHandlesCrashes != options.HandlesCrashes)
			{
				if (!options.HandlesCrashes)
				{
					if (mActiveCam != mCrashCam)
					{
						mActiveCam.Pause = true;
						mCrashCam.Pause = mPaused;
						switched = true;
					}
					cam.Pause = true;
				}
				else if (cam != mCrashCam)
				{
					mCrashCam.Pause = true;
					cam.Pause = mPaused;
					switched = true;
				}
			}
			else
			{
				cam.Pause = mActiveCam.Pause;
				mActiveCam.Pause = true;
			}

			mActiveCam = cam;
			UpdateFirstPersonFlag();
			// The new camera snaps to its transform unless a crash is in progress with no handoff.
			if (!crashing || switched)
			{
				mActiveCam.ApplyTransform();
			}
		}

		public void UpdateFirstPersonFlag()
		{
			CameraOptions options = mOptions[mActiveIndex];
			// Renderers change only when the flag flips, and not during a crash; LateUpdate's
			// restore path re-applies the hiding after the crash.
			if (IsFirstPersonActive != options.IsFirstPerson)
			{
				IsFirstPersonActive = options.IsFirstPerson;
				if (!IsCrashing())
				{
					SetFirstPersonMode(mSkier, IsFirstPersonActive);
				}
			}
		}

		private void SetOverrideDeltaTimes(float deltaTime)
		{
			foreach (TargetCameraBase cam in mCameras)
			{
				cam.SetOverrideDeltaTime(deltaTime);
			}
		}

		public void SetSkierAndRefresh(SkierPhysic skier)
		{
			// Applies the active option's first-person state to skier without storing it in
			// mSkier, and moves an active debug camera to that skier's body.
			SetFirstPersonMode(skier, mOptions[mActiveIndex].IsFirstPerson);
			DebugReplayCam debugCam = mCameras[mActiveIndex] as DebugReplayCam;
			if (debugCam != null)
			{
				debugCam.MoveTo(skier.bodyTrail.GetPosition().ToVector3());
			}
		}

		private void SetFirstPersonMode(SkierPhysic skier, bool firstPerson)
		{
			// Null or invisible skiers are skipped. Entering first person disables LOD switching,
			// the listed renderers and the material switchers; leaving it re-enables them, and
			// ApplyLevel then reselects the LOD level.
			if (skier == null)
			{
				return;
			}
			if (skier.isInVisible)
			{
				return;
			}

			GameObject meshesRoot = skier.Setup.MeshesRoot.gameObject;
			LevelOfDetail lod = meshesRoot.GetComponent<LevelOfDetail>();
			lod.enabled = !firstPerson;
			lod.ApplyLevel();

			foreach (Renderer hiddenRenderer in skier.Setup.RenderersToDisableForFirstPersonMode)
			{
				hiddenRenderer.enabled = !firstPerson;
			}

			if (firstPerson)
			{
				// LOD renderers are forced off after lod.ApplyLevel(), so the LOD pass cannot turn them
				// back on.
				foreach (Transform lodRoot in lod.LodRoot)
				{
					foreach (Renderer lodRenderer in LevelOfDetail.GetLevelRenderers(lodRoot))
					{
						lodRenderer.enabled = false;
					}
				}
			}

			MaterialSwitcher[] switchers = skier.Setup.SkierAnimationRoot.GetComponents<MaterialSwitcher>();
			foreach (MaterialSwitcher switcher in switchers)
			{
				switcher.enabled = !firstPerson;
			}
		}

		[ObfuscatorSkipType]
		public struct CameraOptions
		{
			/// <summary>
			/// When true, this camera keeps running during a crash instead of yielding to
			/// mCrashCam.
			/// </summary>
			public bool HandlesCrashes;
			public bool IsFirstPerson;
			/// <summary>
			/// Internal cameras are never chosen by CycleCamera.
			/// </summary>
			public bool IsInternalCam;
			/// <summary>
			/// Replay cameras are passed over by CycleCamera when skipReplayCams is true.
			/// </summary>
			public bool IsReplayCam;
			public CameraType Type;
		}

		[ObfuscatorSkipType]
		public enum CameraType
		{
			CAM_GENERIC = 0,
			CAM_THIRD_PERSON = 1,
			CAM_FIRST_PERSON = 2,
			CAM_REPLAY = 3,
			CAM_DEBUG = 4,
			CAM_HELICOPTER = 5
		}
	}
}
