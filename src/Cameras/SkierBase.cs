/*
 * Manages one race skier's state and scene objects. Load clones a base object found in the scene
 * by name, then CreateModel clones the skier model under that base's mount point, picks the avatar
 * mesh, reparents the camera and sound nodes and builds the animator. Tick updates effects and
 * advances the animator by one clock step, while Simulate animates the model and freezes an active
 * ragdoll when no track collider lies below it. SetRagdoll, EnableRagdoll and FreezeRagdoll move
 * the skier between the animated model and physics bodies, and turning the ragdoll off rebuilds
 * the model. Hide, Show and setGhostOff switch LOD, renderers, ghost blending and the shadow
 * together, and the status enum's declaration order is used for range checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Appearance;
using Game;
using Geometry;
using J;
using Magic.Game.Common.User;
using UnityEngine;
using Utilities;

namespace Cameras
{
  public abstract partial class SkierBase
  {
    public bool isGhost;
    public bool isOnlyLine;
    public bool isInVisible;
    public int ghostOffsetFrames;

    public bool IsTrackAttached;
    public float MaxLodDistance = 200f;
    /// <summary>
    /// The declaration order matters because statuses are compared by value: IsStopped treats
    /// STOPPED and everything after it as stopped, and Simulate treats UNINITIALIZED and
    /// BEFORE_START as not yet started, so inserting or reordering members changes both checks.
    /// </summary>
    public enum SkierStatus { UNINITIALIZED, BEFORE_START, STARTANIMATION, STARTING, RACING, CRASHING, STOPPED, FINISHED, FINISHANIMATION, FINISHEDCRASH }
    public SkierBase.SkierStatus GetStatus() { return this.Status; }
    /// <summary>
    /// Besides storing the status, this resets the mount point's local height. For FINISHANIMATION
    /// a stored mount height above GroundClearance is lowered to 0.1, so a stored y of 0.5 becomes
    /// 0.1. A stored y of 0.1 or less leaves the mount point as it currently is. Every other status
    /// restores the position captured in Load.
    /// </summary>
    public void SetStatus(SkierBase.SkierStatus status)
    {
      if (status == SkierStatus.FINISHANIMATION)
      {
        Vector3 position = this.MountLocalPosition;
        if (this.MountLocalPosition.y > GroundClearance)
        {
          position.y = 0.1f;
          this.MountPoint.localPosition = position;
        }
      }
      else
        this.MountPoint.localPosition = this.MountLocalPosition;
      // Leaving FINISHANIMATION gets its own trace line, in addition to the general one below.
      if (this.Status == SkierStatus.FINISHANIMATION && status != SkierStatus.FINISHANIMATION)
        AppGlobals.TraceCategory(LogCat.PHYSICS, "Set FinishAnimation to " + status, null);
      this.Status = status;
      AppGlobals.TraceCategory(LogCat.PHYSICS, "New SkierStatus: " + status, null);
    }

    public RaceGhostData Race;
    public bool NeedsRagdollSetup;
    public enum SkierQuality { LOW, MEDIUM, HIGH }
    public bool IsLoaded;
    public SkierAnimator Motion;
    public Transform CamTarget;
    public GameObject ModelInstance;
    public Transform SkierRig;
    public GameObject BaseInstance;
    public SkierBaseSetup BaseSetup;
    public SkierBase.SkierQuality Quality = SkierBase.SkierQuality.HIGH;
    public SkierSetup Setup;
    public SkierState Effects;
    public bool IsEnabled = true;
    /// <summary>
    /// Red at 35% opacity until SetLineColor is called; CreateModel applies this value to each
    /// freshly built model.
    /// </summary>
    public Color LineColor = new Color(1f, 0.0f, 0.0f, 0.35f);
    public Anchor bodyTrail = new Anchor(true);

    /// <summary>
    /// For LOW, the first LOD distance is set to 0 and the next two are halved (for example 40
    /// becomes 20), which assumes at least three entries. LOW and MEDIUM skin with one bone per
    /// vertex, HIGH with four.
    /// </summary>
    public void ApplyQuality()
    {
      if (this.Quality == SkierQuality.LOW)
      {
        LevelOfDetail component = this.Setup.MeshesRoot.GetComponent<LevelOfDetail>();
        component.Distances[0] = 0.0f;
        component.Distances[1] = component.Distances[1] / 2f;
        component.Distances[2] = component.Distances[2] / 2f;
      }
      SkinQuality quality = this.Quality <= SkierQuality.MEDIUM ? SkinQuality.Bone1 : SkinQuality.Bone4;
      foreach (SkinnedMeshRenderer component in this.Setup.MeshesRoot.GetComponentsInChildren<SkinnedMeshRenderer>())
        component.quality = quality;
    }

    /// <summary>
    /// Compared against the float y of the mount position in SetStatus; the double and float
    /// literals both stand for 0.1.
    /// </summary>
    protected const double GroundClearance = 0.1;
    /// <summary>
    /// Only stores references and player data; no scene objects exist until Load is called.
    /// </summary>
    protected SkierBase(string skierPrefabName, string modelName, RaceClock clock, RaceGhostData race, Weather weather, SkiPlayer data, RaceWorld raceContext, bool isGhost, bool isOnlyLine)
    {
      this.SkierPrefabName = skierPrefabName;
      this.ModelName = modelName;
      this.Clock = clock;
      this.Race = race;
      this.WeatherType = weather;
      this.SetData(data);
      this.RaceContext = raceContext;
      this.isGhost = isGhost;
      this.isOnlyLine = isOnlyLine;
    }

    protected double JumpPressure;
    protected double UnusedInput;
    protected double SteerInput;
    protected double SteerDigitalInput;
    protected double ThrottleInput;
    protected string ModelName;
    protected string SkierPrefabName;
    /// <summary>
    /// Set at the end of CreateModel and consumed by the next Simulate, which re-applies Hide to a
    /// newly built model if the skier is meant to be invisible.
    /// </summary>
    private bool ModelJustCreated;

    public SkiPlayer GetData() { return this.PlayerData; }

    protected void SetData(SkiPlayer data) => this.PlayerData = data;

    public virtual void BeamBackToCheckpoint()
    {
    }

    public virtual void Reset()
    {
      this.Race.FirstLap.raceData.moveEventBackward(0);
    }

    public virtual void Cleanup()
    {
      if (this.GetData() != null)
        this.GetData().OnFinish();
      UnityEngine.Object.Destroy(this.BaseInstance);
    }

    public virtual void Tick()
    {
      // Assumes GetData() is non-null whenever Effects is set.
      if (this.Effects != null)
        this.Effects.Update(this.GetData().IsCrossedFlag());
      if (this.Motion != null)
      {
        // A finished skier has its turn input and target steer zeroed before each animator update,
        // so its steering settles instead of holding its last value.
        if (this.GetStatus() == SkierStatus.FINISHED)
        {
          this.Motion.TurnInput = 0f;
          this.Motion.TargetSteer = 0f;
        }
        this.Motion.Update((float)this.Clock.StepDuration());
      }
    }

    /// <summary>
    /// The run's stored input values are scaled by 1/1000 (for example 500 becomes 0.5);
    /// UnusedInput is copied without scaling.
    /// </summary>
    public virtual void ReadSettings()
    {
      this.GetData().InitializeRun();
      this.ThrottleInput = this.GetData().hockeBremse / 1000d;
      this.SteerInput = this.GetData().linksRechts / 1000d;
      this.SteerDigitalInput = this.GetData().linksRechtsDigital / 1000d;
      this.JumpPressure = this.GetData().sprungDruecken / 1000d;
      this.UnusedInput = this.GetData().notUsed;
    }

    protected bool HasCrashed = false;

    /// <summary>
    /// True for a crash flag or any status from STOPPED onward: STOPPED, FINISHED, FINISHANIMATION
    /// and FINISHEDCRASH.
    /// </summary>
    public bool IsStopped() => this.HasCrashed || this.GetStatus() >= SkierStatus.STOPPED;

    private bool IsRagdollActive;

    public bool GetIsRagdollActive() => this.IsRagdollActive;

    public int currentFrame;

    public int GetCurrentFrame()
    {
      return this.currentFrame;
    }

    public double GetClockValue()
    {
      return this.Clock.SimulatedTime();
    }

    protected void SetRagdollActive(bool active) => this.IsRagdollActive = active;

    /// <summary>
    /// Cleared only when SetRagdoll turns the ragdoll off; while set, Simulate skips its
    /// below-track check.
    /// </summary>
    private bool IsRagdollFrozen = false;
    /// <summary>
    /// Velocity stored by SetRagdoll and given to every rigidbody when EnableRagdoll runs.
    /// </summary>
    protected Vector3 PushVelocity;

    /// <summary>
    /// Performs the setup that SetRagdoll queued, clearing NeedsRagdollSetup. Every rigidbody under
    /// the model becomes dynamic with gravity, a mass of 0.5 and the stored push velocity. When
    /// keepColliders is false, the colliders on each body's object are switched on, and each is
    /// asserted to have been off before.
    /// </summary>
    public void EnableRagdoll(bool keepColliders)
    {
      this.NeedsRagdollSetup = false;
      foreach (Rigidbody current in this.ModelInstance.GetComponentsInChildren(typeof (Rigidbody)))
      {
        current.isKinematic = false;
        current.detectCollisions = true;
        current.useGravity = true;
        current.mass = 0.5f;
        current.velocity = this.PushVelocity;
        if (!keepColliders)
        {
          Collider[] components = current.GetComponents<Collider>();
          if (components != null)
          {
            foreach (Collider collider in components)
            {
              AppGlobals.AssertCondition(!collider.enabled);
              collider.enabled = true;
            }
          }
        }
      }
    }

    /// <summary>
    /// Unlike setGhostOff, this always runs and sets isInVisible, which stops Simulate from
    /// animating and makes SetRagdoll ignore requests to turn the ragdoll on.
    /// </summary>
    public virtual void Hide()
    {
      AppGlobals.TraceWarningCategory(LogCat.DEFAULT, "c.cJ::g() aufgerufen", null);
      this.isInVisible = true;

      // Deaktiviere alles was für die Animation freigeschaltet ist
      // Lod, Ghost-AlphaBlend, Schlagschattenprojektion
      LevelOfDetail lod = this.Setup.MeshesRoot.GetComponent<LevelOfDetail>();
      lod.enabled = false;

      GhostAlphaBlender[] blenders = this.BaseInstance.GetComponentsInChildren<GhostAlphaBlender>();
      if (blenders != null)
      {
        foreach (GhostAlphaBlender ghostAlphaBlender in blenders)
          ghostAlphaBlender.enabled = false;
      }
      SkinnedMeshRenderer[] skinnedRenderers = this.Setup.MeshesRoot.GetComponentsInChildren<SkinnedMeshRenderer>();
      foreach (Renderer renderer in skinnedRenderers)
        renderer.enabled = false;
      // Mesh renderers are collected from the rig's parent, which covers more than the skinned
      // meshes under MeshesRoot.
      MeshRenderer[] meshRenderers = this.SkierRig.parent.GetComponentsInChildren<MeshRenderer>();
      foreach (Renderer renderer in meshRenderers)
        renderer.enabled = false;

      this.Motion.DisableAllAnimations();

      if (this.ShadowCaster != null)
        this.ShadowCaster.enabled = false;
    }

    /// <summary>
    /// Disables the same parts as Hide, but leaves isInVisible unchanged and returns early when LOD
    /// is already off, so repeated calls do nothing.
    /// </summary>
    public void setGhostOff()
    {
      // Deaktiviere alles was für die Animation freigeschaltet ist
      // Lod, Ghost-AlphaBlend, Schlagschattenprojektion
      LevelOfDetail lod = this.Setup.MeshesRoot.GetComponent<LevelOfDetail>();
      if (!lod.enabled)
        return;
      AppGlobals.TraceWarningCategory(LogCat.DEFAULT, "c.cJ::setGhostOff() aufgerufen", null);
      lod.enabled = false;
      GhostAlphaBlender[] blenders = this.BaseInstance.GetComponentsInChildren<GhostAlphaBlender>();
      if (blenders != null)
      {
        foreach (GhostAlphaBlender ghostAlphaBlender in blenders)
          ghostAlphaBlender.enabled = false;
      }
      SkinnedMeshRenderer[] skinnedRenderers = this.Setup.MeshesRoot.GetComponentsInChildren<SkinnedMeshRenderer>();
      foreach (Renderer renderer in skinnedRenderers)
        renderer.enabled = false;
      MeshRenderer[] meshRenderers = this.SkierRig.parent.GetComponentsInChildren<MeshRenderer>();
      foreach (Renderer renderer in meshRenderers)
        renderer.enabled = false;

      this.Motion.DisableAllAnimations();

      if (this.ShadowCaster != null)
        this.ShadowCaster.enabled = false;
    }

    public void FreezeRagdoll()
    {
      // Only an active ragdoll can be frozen, and only once until SetRagdoll(false, ...) clears the
      // flag.
      if (!this.GetIsRagdollActive() || this.IsRagdollFrozen)
        return;
      this.IsRagdollFrozen = true;

      // Reverses EnableRagdoll: bodies stop, ignore collisions and gravity, and become kinematic,
      // so the ragdoll stays where it is.
      foreach (Rigidbody rigidbody in this.ModelInstance.GetComponentsInChildren(typeof (Rigidbody)))
      {
        rigidbody.velocity = Vector3.zero;
        rigidbody.detectCollisions = false;
        rigidbody.useGravity = false;
        rigidbody.isKinematic = true;
      }
    }

    public virtual void Simulate(double deltaTime, double interpolation, bool ghostOffset)
    {
      // OnStart is called on every Simulate call while the status is still UNINITIALIZED or
      // BEFORE_START, not only once.
      if (this.GetData() != null && this.Status < SkierStatus.STARTANIMATION)
        this.GetData().OnStart();
      bool wasHidden = ModelJustCreated;
      ModelJustCreated = false;
      // An invisible skier is not animated; a model rebuilt in the meantime comes with its
      // renderers on, so Hide is applied again to it.
      if (this.isInVisible)
      {
        if (wasHidden) this.Hide();
        return;
      }

      this.Motion.Animate((float) deltaTime, (float) interpolation);

      // The down ray starts at the rig, reaches 10000 units and stops at the first track collider
      // it hits. If no collider lies below the rig, the ragdoll is frozen so it stays in place.
      if (!this.IsRagdollFrozen && this.GetIsRagdollActive() && this.TrackColliders != null && this.TrackColliders.Count > 0)
      {
        Ray ray = new Ray(this.SkierRig.position, new Vector3(0.0f, -1f, 0.0f));
        RaycastHit hitInfo;
        bool hitTrack = false;
        for (int index = 0; index < this.TrackColliders.Count && !hitTrack; ++index)
          hitTrack |= this.TrackColliders[index].Raycast(ray, out hitInfo, 10000f);
        if (!hitTrack)
        {
          AppGlobals.TraceWarningCategory(LogCat.PHYSICS, "Ragdoll will fall through at: " + this.SkierRig.position, null);
          this.FreezeRagdoll();
        }
      }
    }

    public void ResetPhysics() => this.ResetPhysicsState();

    protected Transform LeftFoot;
    protected Transform RightFoot;
    protected ShadowBlobCaster ShadowCaster;
    protected Transform AnimationRoot;
    protected Transform MountPoint;
    /// <summary>
    /// Mount point offset captured in Load before the model exists; SetStatus uses it to restore or
    /// lower the mount.
    /// </summary>
    protected Vector3 MountLocalPosition;
    protected Transform BaseTransform;
    private Transform SoundBaseNode;
    protected SkierTracks[] Tracks;
    /// <summary>
    /// Stays null when Load finds no track collision object; Simulate checks for null and empty
    /// before raycasting.
    /// </summary>
    protected List<MeshCollider> TrackColliders;
    protected Weather WeatherType;

    /// <summary>
    /// With a null target each blender's target is cleared and the blender reset; otherwise every
    /// blender follows the target's rig, which needs the target's model to be built.
    /// </summary>
    public void SetGhostTarget(SkierBase target)
    {
      GhostAlphaBlender[] components = this.BaseInstance.GetComponentsInChildren<GhostAlphaBlender>();
      if (components == null)
        return;
      foreach (GhostAlphaBlender ghostAlphaBlender in components)
      {
        if (target == null)
        {
          ghostAlphaBlender.Target = null;
          ghostAlphaBlender.Reset();
        }
        else
          ghostAlphaBlender.Target = target.SkierRig.transform;
      }
    }

    protected RaceClock Clock;
    protected RaceWorld RaceContext;
    protected RacingLine RacingLine;

    /// <summary>
    /// Starts at BEFORE_START, not UNINITIALIZED, so a freshly constructed skier already passes the
    /// start check in Simulate.
    /// </summary>
    private SkierBase.SkierStatus Status = SkierBase.SkierStatus.BEFORE_START;
    private SkiPlayer PlayerData;

    /// <summary>
    /// Turning the ragdoll off always unfreezes it. A change in ragdoll state either rebuilds the
    /// animated model (off) or queues ragdoll setup with the given velocity (on).
    /// </summary>
    protected void SetRagdoll(bool active, Vector3D velocity)
    {
      if (!active)
        this.IsRagdollFrozen = false;
      if (this.GetIsRagdollActive() == active)
      {
        // No state change while the ragdoll is already off: the skier is only made visible again,
        // unless it was hidden on purpose.
        if (!active && !this.isInVisible)
          this.Show();
      }
      else
      {
        // A request to turn the ragdoll on while hidden is dropped entirely, leaving the ragdoll
        // flag unchanged.
        if (active && this.isInVisible)
          return;
        this.SetRagdollActive(active);
        if (!active)
        {
          // Going back to animation builds a new model from the prefab, so any posed ragdoll
          // bodies are replaced rather than reset.
          this.CreateModel();
        }
        else
        {
          // The physics change is deferred: the velocity and NeedsRagdollSetup wait for
          // EnableRagdoll, which uses both.
          this.PushVelocity = velocity.ToVector3();
          this.NeedsRagdollSetup = true;
          if (this.ShadowCaster != null)
            this.ShadowCaster.ManualMode = true;
        }
      }
    }

    /// <summary>
    /// Needs MountPoint, CamTarget and SoundBaseNode from Load. The prefab is found by name in the
    /// scene and cloned; an existing model is destroyed first, and each failure logs and stops
    /// partway.
    /// </summary>
    protected virtual void CreateModel()
    {
      GameObject prefab = GameObject.Find(this.SkierPrefabName);
      if (prefab == null)
      {
        AppGlobals.LogError("Could not find skier model", null);
      }
      else
      {
        if (this.ModelInstance != null)
        {
          UnityEngine.Object.Destroy(this.ModelInstance);
          AppGlobals.LogError("existing skier model destroyed", null);
        }
        this.ModelInstance = UnityEngine.Object.Instantiate(prefab) as GameObject;
        if (this.ModelInstance == null)
        {
          AppGlobals.LogError("Could not instantiate skier '" + this.SkierPrefabName + "'", null);
        }
        else
        {
          AppGlobals.TraceCategory(LogCat.PHYSICS, "SetupSkier: model setup named '" + this.ModelName + "'", null);
          this.ModelInstance.name = this.ModelName + "Model";
          this.ModelInstance.transform.parent = this.MountPoint;
          this.ModelInstance.transform.localPosition = Vector3.zero;
          this.ModelInstance.transform.localRotation = Quaternion.identity;
          this.Setup = this.ModelInstance.GetComponent<SkierSetup>();
          if (this.Setup == null)
          {
            AppGlobals.LogError("Could not find SkierSetupScript", null);
          }
          else
          {
            // Runs before any use of MeshesRoot, because SelectModel may replace it with the
            // chosen avatar mesh.
            this.SelectModel();
            foreach (MaterialSwitcher materialSwitcher in this.Setup.ShadowBlobMaterialSwitcher.GetComponents<MaterialSwitcher>())
            {
              if (materialSwitcher.OriginalMaterial.name == this.Setup.ShadowBlobMaterial.name)
              {
                foreach (Material material in materialSwitcher.Materials)
                {
                  Color color = material.GetColor("_Color");
                  // Shadow blob materials get full opacity, or half opacity in snow weather.
                  color.a = this.WeatherType != Weather.SNOW ? 1f : 0.5f;
                  material.SetColor("_Color", color);
                }
              }
            }
            this.Setup.MeshesRoot.transform.parent = this.Setup.SkierRig.transform;
            // Assigning a Transform's parent keeps its world pose, so the local position, rotation
            // and scale are saved and restored to keep the camera target at the same offset under
            // its new parent.
            Transform camTargetRoot = this.Setup.CamTargetRoot;
            Vector3 camTargetPosition = this.CamTarget.localPosition;
            Quaternion camTargetRotation = this.CamTarget.localRotation;
            Vector3 camTargetScale = this.CamTarget.localScale;
            this.CamTarget.parent = camTargetRoot;
            this.CamTarget.localPosition = camTargetPosition;
            this.CamTarget.localRotation = camTargetRotation;
            this.CamTarget.localScale = camTargetScale;
            if (this.SoundBaseNode != null)
            {
              Vector3 soundNodePosition = this.SoundBaseNode.localPosition;
              Quaternion soundNodeRotation = this.SoundBaseNode.localRotation;
              Vector3 soundNodeScale = this.SoundBaseNode.localScale;
              // The sound node is moved the same way, under the same camera target root.
              this.SoundBaseNode.parent = camTargetRoot;
              this.SoundBaseNode.localPosition = soundNodePosition;
              this.SoundBaseNode.localRotation = soundNodeRotation;
              this.SoundBaseNode.localScale = soundNodeScale;
            }
            this.LeftFoot = this.Setup.LeftFoot.transform;
            this.RightFoot = this.Setup.RightFoot.transform;
            this.AnimationRoot = this.Setup.SkierAnimationRoot;
            this.SkierRig = this.Setup.SkierRig.transform;
            this.Motion = new SkierAnimator(this);
            this.ShadowCaster = this.ModelInstance.GetComponentInChildren<ShadowBlobCaster>();
            if (this.ShadowCaster == null)
            {
              AppGlobals.LogError("Could not find ShadowBlobCaster", null);
            }
            else
            {
              this.ShadowCaster.ManualMode = true;
              this.ShadowCaster.CollectColliders(this.RaceContext.GetTrackPhysics().Track.TrackCollisionUnity);
            }
            this.Tracks = this.ModelInstance.GetComponentsInChildren<SkierTracks>();
            this.ResetPhysicsState();
            // Also finds and stores the new model's RacingLine, so it must run after ModelInstance
            // is set.
            this.SetLineColor(this.LineColor);
            this.ApplyQuality();
            // Calls Start on the LOD component again for LOW and MEDIUM, after ApplyQuality has
            // set the skin quality and, for LOW, shortened the distances.
            if (this.Quality <= SkierQuality.MEDIUM)
            {
              LevelOfDetail component = this.Setup.MeshesRoot.GetComponent<LevelOfDetail>();
              component.Start();
            }
            this.ModelJustCreated = true;
          }
        }
      }
    }

    /// <summary>
    /// The color is stored even when the model has no RacingLine, so the next CreateModel still
    /// applies it.
    /// </summary>
    public void SetLineColor(Color color)
    {
      this.LineColor = color;
      this.RacingLine = this.ModelInstance.GetComponentInChildren<RacingLine>();
      if (this.RacingLine == null)
        return;
      this.RacingLine.LineColor = this.LineColor;
    }

    public virtual void Load(bool force)
    {
      this.Reset();
      // The base object is found by the prefab name plus "_Base"; if it is missing the method logs
      // and nothing else is set up.
      GameObject basePrefab = GameObject.Find(this.SkierPrefabName + "_Base");
      if (basePrefab == null)
      {
        AppGlobals.LogError("Could not find skier model base (" + this.SkierPrefabName + "_Base)", null);
      }
      else
      {
        // instanziiere ein GO für dieses Model anhand der Vorlage
        this.BaseInstance = UnityEngine.Object.Instantiate(basePrefab) as GameObject;
        if (this.BaseInstance == null)
        {
          AppGlobals.LogError("Could not instantiate skier model base", null);
        }
        else
        {
          // benenne das Basismodell gleich dem Namen des Models, erstelle ein neues Transform aus dem Basismodell
          this.BaseInstance.name = this.ModelName;
          this.BaseTransform = this.BaseInstance.transform;
          this.BaseSetup = this.BaseInstance.GetComponent<SkierBaseSetup>();
          if (this.BaseSetup == null)
          {
            AppGlobals.LogError("missing SkierBaseSetup.", null);
          }
          else
          {
            // hole camtarget, soundroot, skiermountpoint vom Basismodell
            // das Camtarget ist der punkt in einer Animation auf den die Kamera gerichtet ist
            this.CamTarget = this.BaseSetup.CamTarget;
            this.SoundBaseNode = this.BaseSetup.SoundBaseNode;
            this.MountPoint = this.BaseSetup.SkierMountPoint;
            // hole die lokale Position des Skiermountpoints
            this.MountLocalPosition = this.MountPoint.localPosition;
            // baue das Model des Skiers zusammen
            this.CreateModel();
            // Replaced by the largest LOD distance over all non-null models, starting at 0; models
            // with distances {0, 50, 120} and {0, 80, 200} give 200.
            this.MaxLodDistance = 0.0f;
            foreach (Transform model in this.Setup.Models
              .Where(candidate => candidate != null))
            {
               // hole aus jedem model den eigenen LOD-Script-Component
              LevelOfDetail component = model.GetComponent<LevelOfDetail>();
              if (component != null)
              {
                foreach (float distance in component.Distances)
                  this.MaxLodDistance = Mathf.Max(this.MaxLodDistance, distance);
              }
            }
            // Every MeshCollider under each non-null track collision object is added; the list is
            // created on the first such object.
            foreach (GameObject collisionObject in this.RaceContext.GetTrackPhysics().Track.TrackCollisionUnity)
            {
              if (collisionObject != null)
              {
                if (this.TrackColliders == null)
                  this.TrackColliders = new List<MeshCollider>();
                this.TrackColliders.AddRange(collisionObject.GetComponentsInChildren<MeshCollider>());
              }
            }
          }
        }
      }
    }

    public virtual void Show()
    {
      AppGlobals.TraceWarningCategory(LogCat.DEFAULT, "c.cJ::c() Aufruf", null);
      this.isInVisible = false;

      // An active ragdoll is not changed here. isInVisible is still cleared, so only the flag takes
      // effect.
      if (this.GetIsRagdollActive())
      {
        AppGlobals.TraceWarningCategory(LogCat.DEFAULT, "c.cJ::c() ohne Wirkung", null);
        return;
      }
      // An only-line skier is still fully shown; the flag is only traced.
      if (this.isOnlyLine) AppGlobals.TraceWarningCategory(LogCat.DEFAULT, "c.cJ::c() isOnlyLine aktiv", null);
      // Animierten Skier auftauen - Aktiviere alles was für die Animation freigeschaltet ist
      // Lod, Ghost-AlphaBlend, Schlagschattenprojektion, etc.
      LevelOfDetail lod = this.Setup.MeshesRoot.GetComponent<LevelOfDetail>();
      lod.enabled = true;
      // LOD is refreshed right after enabling it, before the renderers are switched on.
      lod.Refresh();
      SkinnedMeshRenderer[] skinnedRenderers = this.Setup.MeshesRoot.GetComponentsInChildren<SkinnedMeshRenderer>();
      foreach (Renderer renderer in skinnedRenderers)
        renderer.enabled = true;

      MeshRenderer[] meshRenderers = this.SkierRig.parent.GetComponentsInChildren<MeshRenderer>();
      foreach (Renderer renderer in meshRenderers)
        renderer.enabled = true;

      GhostAlphaBlender[] blenders = this.BaseInstance.GetComponentsInChildren<GhostAlphaBlender>();
      if (blenders != null)
      {
        foreach (GhostAlphaBlender ghostAlphaBlender in blenders)
          ghostAlphaBlender.enabled = true;
      }
      if (this.ShadowCaster != null)
        this.ShadowCaster.enabled = true;
    }

    public virtual void Start()
    {
    }

    public virtual void StopShadow()
    {
      if (this.ShadowCaster == null)
        return;
      this.ShadowCaster.Stop = true;
    }

    public void SelectModel()
    {
      // Only runs when the racer setup is an avatar appearance; otherwise the prefab's model
      // activation stays as it is.
      if (!(this.Race.RacerSetup is AvatarAppearance appearance))
        return;
      for (int index = 0; index < this.Setup.Models.Length; ++index)
      {
        Transform model = this.Setup.Models[index];
        // Exactly the model at the avatar's index is activated and becomes MeshesRoot. An index
        // outside the array deactivates all models and leaves MeshesRoot as it was.
        if (index == appearance.PlayerModel)
          this.Setup.MeshesRoot = model;
        model.gameObject.SetActive(index == appearance.PlayerModel);
      }
    }

    /// <summary>
    /// Time derived from the frame counter rather than the clock: frame 120 with a step duration of
    /// 0.01 gives 1.2, in the clock's units.
    /// </summary>
    public double CurrentTime()
    {
      return this.currentFrame * this.Clock.StepDuration();
    }
  }
}
