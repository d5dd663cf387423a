/*
 * Drives a skier's legacy Animation component by blending a grid of posed clips, three jump clips
 * and special start and finish clips. Update eases lean, steer, turn intensity, roll and jump
 * weight toward the public targets and keeps the previous values. Animate first zeroes every blend
 * clip and reacts to changes in the controller's status. Then, if MotionWeight is above zero,
 * ApplyBlend sets this frame's weights from values interpolated by alpha. MotionWeight is the
 * share left to the grid while the start or finish clip takes over, and AnimatorSnapshot copies
 * this smoothing state so it can be put back later.
 */
using System.Collections.Generic;
using UnityEngine;
using Utilities;

namespace Cameras
{
    public class SkierAnimator
    {
        /// <summary>
        /// Value copy of the animator's smoothing state, finish outcome and finish clip position,
        /// filled by Capture and written back by Restore. The public targets, the jump flag and the
        /// special clip phase are not part of it.
        /// </summary>
        public struct AnimatorSnapshot
        {
            public bool SavedFinishWon;

            private string savedFinishName;

            private float savedTurnIntensity;

            private float savedPrevTurnIntensity;

            private float savedFinishFadeTime;

            private float savedLean;

            private float savedPrevLean;

            private float savedJumpWeight;

            private float savedPrevJumpWeight;

            private float savedRoll;

            private float savedPrevRoll;

            private float savedMotionWeight;

            private SkierBase.SkierStatus savedLastStatus;

            private float savedStance;

            private float savedPrevStance;

            private bool savedStartDone;

            private float savedSteer;

            /// <summary>
            /// Written only when a finish clip name was captured, and Restore reads it only in that
            /// case too.
            /// </summary>
            private float savedFinishTime;

            public void Restore(SkierAnimator animator)
            {
                animator.FinishWon = this.SavedFinishWon;
                // Runs only when a finish clip is active now and the snapshot has none. The clip
                // is stopped before animFinishName is overwritten below, because after that its
                // name is gone.
                if (!string.IsNullOrEmpty(animator.animFinishName) && string.IsNullOrEmpty(this.savedFinishName))
                {
                    animator.AnimRoot.GetComponent<Animation>()[animator.animFinishName].enabled = false;
                    animator.AnimRoot.GetComponent<Animation>()[animator.animFinishName].weight = 0f;
                    animator.AnimRoot.GetComponent<Animation>().Stop(animator.animFinishName);
                }
                animator.animFinishName = this.savedFinishName;
                // The saved finish clip resumes at its captured time with full weight, so a
                // restored finish does not replay from the start.
                if (!string.IsNullOrEmpty(this.savedFinishName))
                {
                    animator.AnimRoot.GetComponent<Animation>()[this.savedFinishName].time = this.savedFinishTime;
                    animator.AnimRoot.GetComponent<Animation>()[this.savedFinishName].enabled = true;
                    animator.AnimRoot.GetComponent<Animation>()[this.savedFinishName].weight = 1f;
                    animator.AnimRoot.GetComponent<Animation>().Play(this.savedFinishName);
                }
                animator.TurnIntensity = this.savedTurnIntensity;
                animator.PrevTurnIntensity = this.savedPrevTurnIntensity;
                animator.finishFadeTime = this.savedFinishFadeTime;
                animator.Lean = this.savedLean;
                animator.PrevLean = this.savedPrevLean;
                animator.JumpWeight = this.savedJumpWeight;
                animator.PrevJumpWeight = this.savedPrevJumpWeight;
                animator.Roll = this.savedRoll;
                animator.PrevRoll = this.savedPrevRoll;
                animator.MotionWeight = this.savedMotionWeight;
                animator.LastStatus = this.savedLastStatus;
                animator.stance = this.savedStance;
                animator.PrevStance = this.savedPrevStance;
                animator.StartDone = this.savedStartDone;
                animator.steer = this.savedSteer;
            }

            public void Capture(SkierAnimator animator)
            {
                this.SavedFinishWon = animator.FinishWon;
                this.savedFinishName = animator.animFinishName;
                // Reading the playback time needs a clip name; with no finish clip savedFinishTime
                // keeps its old value, which Restore then ignores.
                if (!string.IsNullOrEmpty(this.savedFinishName))
                {
                    this.savedFinishTime = animator.AnimRoot.GetComponent<Animation>()[this.savedFinishName].time;
                }
                this.savedTurnIntensity = animator.TurnIntensity;
                this.savedPrevTurnIntensity = animator.PrevTurnIntensity;
                this.savedFinishFadeTime = animator.finishFadeTime;
                this.savedLean = animator.Lean;
                this.savedPrevLean = animator.PrevLean;
                this.savedJumpWeight = animator.JumpWeight;
                this.savedPrevJumpWeight = animator.PrevJumpWeight;
                this.savedRoll = animator.Roll;
                this.savedPrevRoll = animator.PrevRoll;
                this.savedMotionWeight = animator.MotionWeight;
                this.savedLastStatus = animator.LastStatus;
                this.savedStance = animator.stance;
                this.savedPrevStance = animator.PrevStance;
                this.savedStartDone = animator.StartDone;
                this.savedSteer = animator.steer;
            }
        }

        private enum AnimPhase
        {
            none,
            Starting,
            FadingIn,
            Holding,
            FadingOut
        }

        /// <summary>
        /// Read by UpdateTargets. Lean eases toward it and is clamped to 0..1, so values outside
        /// that range only push Lean to an end.
        /// </summary>
        public float TargetLean;

        public bool IsJumping;

        /// <summary>
        /// Subtracted from the chosen turn value to give the roll target in UpdateTargets.
        /// </summary>
        public float DesiredHeading;

        public float TurnInput;

        /// <summary>
        /// steer moves toward this at 4 units per second and is clamped to -1..1.
        /// </summary>
        public float TargetSteer;

        private string animFinishName;

        private string animName;

        private float phaseTimer;

        private SkierAnimator.AnimPhase animState;

        protected float TurnIntensity;

        protected float PrevTurnIntensity;

        private float finishFadeTime;

        protected float Lean;

        protected float PrevLean;

        protected float JumpWeight;

        protected UnityEngine.AnimationState animJump0;

        protected UnityEngine.AnimationState animJump1;

        protected UnityEngine.AnimationState animJump2;

        protected float PrevJumpWeight;

        protected float Roll;

        protected float PrevRoll;

        private float phaseEndTime;

        /// <summary>
        /// Share (0..1) of the pose given to the blend grid and the jump clips, with the start or
        /// finish clip taking the rest. Every weight ApplyBlend sets is multiplied by it.
        /// </summary>
        protected float MotionWeight;

        protected SkierBase.SkierStatus LastStatus;

        protected float PrevStance;

        protected SkierBase Controller;

        /// <summary>
        /// Clips named "10" to "156" that exist, in ascending numeric order; ApplyBlend indexes it
        /// by position, not by name.
        /// </summary>
        protected UnityEngine.AnimationState[] animArray;

        protected UnityEngine.GameObject AnimRoot;

        protected bool StartDone;

        private float steer;

        /// <summary>
        /// Picks which finish clip the FINISHANIMATION status starts; true by default.
        /// </summary>
        public bool FinishWon = true;

        private readonly float fadeOutDuration = 1f;

        private readonly float leanSpeed = 5f;

        private readonly float jumpWeightRate = 0.75f;

        private readonly float steerSpeed = 4f;

        protected float RollSpeed = 1.5f;

        private float stance = 0.5f;

        public SkierAnimator(SkierBase controller)
        {
            this.Controller = controller;
            this.AnimRoot = this.Controller.Setup.SkierAnimationRoot.gameObject;
            List<AnimationState> list = new List<AnimationState>();
            // Missing names are skipped, so positions close up: if "11" is absent, "12" sits at
            // index 1.
            for (int i = 10; i <= 156; i++)
            {
                if (this.AnimRoot.GetComponent<Animation>()[i.ToString()] != null)
                {
                    list.Add(this.AnimRoot.GetComponent<Animation>()[i.ToString()]);
                }
            }
            this.animArray = list.ToArray();
            // DisableAllAnimations and ApplyBlend set fields on these three clips without a null
            // check, so the Animation component needs clips named jump0, jump1 and jump2.
            this.animJump0 = this.AnimRoot.GetComponent<Animation>()["jump0"];
            this.animJump1 = this.AnimRoot.GetComponent<Animation>()["jump1"];
            this.animJump2 = this.AnimRoot.GetComponent<Animation>()["jump2"];
            // Starts the smoothed values from a neutral pose and stops any special clips before
            // the first Animate.
            this.Reset();
        }

        public float Compression
        {
            get
            {
                // Lean stays in 0..1, so this does too; after Reset it is 0.5.
                return 1f - this.Lean;
            }
        }

        /// <summary>
        /// Animate calls this first on every frame, so only weights that ApplyBlend writes in the
        /// same frame survive. The jump clips also get speed 0, so they hold the time ApplyBlend
        /// assigns instead of playing on.
        /// </summary>
        public void DisableAllAnimations()
        {
            foreach (AnimationState animationState in this.animArray)
            {
                animationState.enabled = false;
                animationState.weight = 0f;
            }
            this.animJump0.weight = 0f;
            this.animJump0.enabled = false;
            this.animJump0.speed = 0f;
            this.animJump1.weight = 0f;
            this.animJump1.enabled = false;
            this.animJump1.speed = 0f;
            this.animJump2.weight = 0f;
            this.animJump2.enabled = false;
            this.animJump2.speed = 0f;
        }

        /// <summary>
        /// alpha (0..1) blends between the values before and after the latest Update: 0 shows the
        /// previous step and 1 the current one.
        /// </summary>
        public void Animate(float deltaTime, float alpha)
        {
            this.DisableAllAnimations();
            SkierBase.SkierStatus skierStatus = this.Controller.GetStatus();
            // Crash statuses leave every blend and jump clip disabled and stop the start and
            // special clips. They also skip the status bookkeeping, so LastStatus keeps the status
            // from before the crash.
            if (skierStatus == SkierBase.SkierStatus.CRASHING || skierStatus == SkierBase.SkierStatus.FINISHEDCRASH)
            {
                this.StopSpecialAnimations();
                return;
            }
            // Clips are started only on the frame the status differs from the one seen last time.
            if (skierStatus != this.LastStatus)
            {
                if (skierStatus == SkierBase.SkierStatus.BEFORE_START)
                {
                    this.MotionWeight = 0f;
                    this.AnimRoot.GetComponent<Animation>()["start_prepare"].enabled = true;
                    this.AnimRoot.GetComponent<Animation>()["start_prepare"].weight = 1f;
                    this.AnimRoot.GetComponent<Animation>().Play("start_prepare");
                }
                else if (skierStatus == SkierBase.SkierStatus.STARTANIMATION)
                {
                    this.MotionWeight = 0f;
                    this.AnimRoot.GetComponent<Animation>().Stop("start_prepare");
                    this.AnimRoot.GetComponent<Animation>()["start_prepare"].enabled = false;
                    this.AnimRoot.GetComponent<Animation>()["start_prepare"].weight = 0f;
                    this.AnimRoot.GetComponent<Animation>()["start"].enabled = true;
                    this.AnimRoot.GetComponent<Animation>()["start"].weight = 1f;
                    this.AnimRoot.GetComponent<Animation>().Play("start");
                }
                else if (skierStatus == SkierBase.SkierStatus.RACING)
                {
                    // Going straight from BEFORE_START to RACING skips the start clip, and the
                    // blend grid takes the full pose at once.
                    if (this.LastStatus == SkierBase.SkierStatus.BEFORE_START)
                    {
                        this.MotionWeight = 1f;
                        this.StartDone = true;
                    }
                }
                else if (skierStatus == SkierBase.SkierStatus.FINISHANIMATION)
                {
                    this.finishFadeTime = 0f;
                    this.MotionWeight = 0f;
                    // FinishWon chooses between the two finish clips. The clip starts at weight 1,
                    // but the fade below scales it back in this same frame.
                    this.animFinishName = (!this.FinishWon ? "finish_loose" : "finish_win");
                    this.AnimRoot.GetComponent<Animation>()[this.animFinishName].enabled = true;
                    this.AnimRoot.GetComponent<Animation>()[this.animFinishName].weight = 1f;
                    this.AnimRoot.GetComponent<Animation>().Play(this.animFinishName);
                }
            }
            this.LastStatus = skierStatus;
            // Relies on the declaration order of SkierStatus. Any status from STARTANIMATION on
            // counts until StartDone is set, either here or by the RACING branch above.
            if (this.LastStatus >= SkierBase.SkierStatus.STARTANIMATION && !this.StartDone)
            {
                if (this.AnimRoot.GetComponent<Animation>().IsPlaying("start"))
                {
                    float time = this.AnimRoot.GetComponent<Animation>()["start"].time;
                    // For the first 3.3 s of the start clip the grid gets nothing, and then
                    // MotionWeight rises linearly over one second. At clip time 3.8, MotionWeight
                    // is 0.5 and the start clip weight is 0.5; from 4.3 on they are 1 and 0.
                    if (time > 3.3f)
                    {
                        this.MotionWeight = (time - 3.3f) / 1f;
                        this.MotionWeight = Mathf.Min(this.MotionWeight, 1f);
                        this.AnimRoot.GetComponent<Animation>()["start"].weight = 1f - this.MotionWeight;
                    }
                }
                else
                {
                    // Once the start clip has stopped playing, the grid takes over fully, and this
                    // block no longer runs because StartDone is set.
                    this.AnimRoot.GetComponent<Animation>()["start"].enabled = false;
                    this.AnimRoot.GetComponent<Animation>()["start"].weight = 0f;
                    this.MotionWeight = 1f;
                    this.StartDone = true;
                }
            }
            // Fades the finish clip in over 0.25 s while the grid fades out. At finishFadeTime 0.1
            // the finish weight is 0.4 and MotionWeight is 0.6; after 0.25 s the block stops and
            // the clip stays at weight 1.
            if (skierStatus == SkierBase.SkierStatus.FINISHANIMATION && this.finishFadeTime < 0.25f)
            {
                this.finishFadeTime += deltaTime;
                this.finishFadeTime = Mathf.Min(0.25f, this.finishFadeTime);
                float weight = 4f * this.finishFadeTime;
                this.AnimRoot.GetComponent<Animation>()[this.animFinishName].weight = weight;
                this.MotionWeight = 1f - weight;
            }
            // With MotionWeight 0 every grid and jump weight would be 0, so the blend is skipped.
            if (this.MotionWeight > 0f)
            {
                this.ApplyBlend(deltaTime, alpha);
            }
        }

        /// <summary>
        /// Sets each Prev value equal to its current value, so interpolation in ApplyBlend does not
        /// start from stale values. MotionWeight, JumpWeight and LastStatus are left as they are.
        /// </summary>
        public void Reset()
        {
            this.TurnIntensity = 0f;
            this.PrevTurnIntensity = this.TurnIntensity;
            this.Roll = 0f;
            this.PrevRoll = this.Roll;
            this.Lean = 0.5f;
            this.PrevLean = this.Lean;
            this.steer = 0f;
            this.StartDone = false;
            this.StopSpecialAnimations();
        }

        /// <summary>
        /// Advances the smoothed values by one step, and Animate then interpolates between this
        /// step and the previous one.
        /// </summary>
        public void Update(float deltaTime)
        {
            this.UpdateTargets(deltaTime);
        }

        private float EvaluateCurve(float value)
        {
            float result;
            if (value < 0.5f)
            {
                float rising = 1f - value * 2f;
                rising = 1f - rising * rising;
                result = rising * 0.7f;
            }
            else
            {
                float falling = (value - 0.5f) * 2f;
                result = 0.85f * falling + 0.7f * (1f - falling);
            }
            return result;
        }

        /// <summary>
        /// Stops the two start clips, bind_pose and the clip named by animName, and clears the
        /// phase. The finish clip is left playing.
        /// </summary>
        private void StopSpecialAnimations()
        {
            this.AnimRoot.GetComponent<Animation>().Stop("start_prepare");
            this.AnimRoot.GetComponent<Animation>().Stop("start");
            this.AnimRoot.GetComponent<Animation>().Stop("bind_pose");
            if (!string.IsNullOrEmpty(this.animName))
            {
                this.AnimRoot.GetComponent<Animation>().Stop(this.animName);
                this.AnimRoot.GetComponent<Animation>()[this.animName].weight = 0f;
                this.AnimRoot.GetComponent<Animation>()[this.animName].enabled = false;
            }
            this.animState = SkierAnimator.AnimPhase.none;
        }

        private void UpdatePhase(float deltaTime)
        {
            if (this.animState == SkierAnimator.AnimPhase.none)
            {
                return;
            }
            switch (this.animState)
            {
                case SkierAnimator.AnimPhase.Starting:
                    this.animState = SkierAnimator.AnimPhase.FadingIn;
                    this.phaseTimer = 0.25f;
                    this.AnimRoot.GetComponent<Animation>()[this.animName].weight = 0f;
                    this.AnimRoot.GetComponent<Animation>()[this.animName].time = 1f / this.AnimRoot.GetComponent<Animation>()[this.animName].clip.frameRate * 2f;
                    this.AnimRoot.GetComponent<Animation>()[this.animName].enabled = true;
                    this.phaseEndTime = this.AnimRoot.GetComponent<Animation>()[this.animName].length - 1f;
                    this.AnimRoot.GetComponent<Animation>().Play(this.animName);
                    break;
                case SkierAnimator.AnimPhase.FadingIn:
                    this.phaseTimer -= deltaTime;
                    if (this.phaseTimer <= 0f)
                    {
                        this.phaseTimer = 0f;
                        this.animState = SkierAnimator.AnimPhase.Holding;
                    }
                    {
                        float weight = 1f - this.phaseTimer / 0.25f;
                        this.AnimRoot.GetComponent<Animation>()[this.animName].weight = weight;
                    }
                    break;
                case SkierAnimator.AnimPhase.Holding:
                    {
                        bool isPlaying = this.AnimRoot.GetComponent<Animation>().IsPlaying(this.animName);
                        if (!isPlaying || this.AnimRoot.GetComponent<Animation>()[this.animName].time >= this.phaseEndTime)
                        {
                            this.animState = SkierAnimator.AnimPhase.FadingOut;
                            this.phaseTimer = ((!isPlaying) ? 0f : this.fadeOutDuration);
                        }
                        break;
                    }
                case SkierAnimator.AnimPhase.FadingOut:
                    this.phaseTimer -= deltaTime;
                    if (this.phaseTimer <= 0f)
                    {
                        this.phaseTimer = 0f;
                        this.animState = SkierAnimator.AnimPhase.none;
                        this.AnimRoot.GetComponent<Animation>()[this.animName].weight = 0f;
                        this.AnimRoot.GetComponent<Animation>()[this.animName].enabled = false;
                    }
                    else
                    {
                        float fadeWeight = this.phaseTimer / this.fadeOutDuration;
                        this.AnimRoot.GetComponent<Animation>()[this.animName].weight = fadeWeight;
                    }
                    break;
            }
        }

        private void UpdateTargets(float deltaTime)
        {
            // Previous values are stored before anything changes, so ApplyBlend can interpolate
            // from them with alpha.
            this.PrevLean = this.Lean;
            this.PrevRoll = this.Roll;
            this.PrevTurnIntensity = this.TurnIntensity;
            this.PrevJumpWeight = this.JumpWeight;
            this.PrevStance = this.stance;
            float targetLean = this.TargetLean;
            if (targetLean != this.Lean)
            {
                // Eases Lean by the fraction min(5·dt, 1) of the gap on each step: with dt 0.02,
                // Lean 0.5 and target 1, Lean becomes 0.55. A step of 0.2 s or more caps the
                // fraction at 1 and lands on the target.
                float leanStep = Mathf.Min(this.leanSpeed * deltaTime, 1f);
                this.Lean = Mathf.Lerp(this.Lean, targetLean, leanStep);
                this.Lean = Mathf.Min(this.Lean, 1f);
                this.Lean = Mathf.Max(this.Lean, 0f);
            }
            if (this.steer != this.TargetSteer)
            {
                // steer moves at a constant 4 units per second and snaps to TargetSteer once it is
                // within one step. With dt 0.02 the step is 0.08, so going from 0 toward 0.05 it
                // lands exactly on 0.05.
                float steerStep = this.steerSpeed * deltaTime;
                steerStep *= ((this.steer >= this.TargetSteer) ? -1f : 1f);
                float steerDelta = this.TargetSteer - this.steer;
                if (Mathf.Abs(steerDelta) < Mathf.Abs(steerStep))
                {
                    steerStep = steerDelta;
                }
                this.steer += steerStep;
                this.steer = Mathf.Clamp(this.steer, -1f, 1f);
            }
            float turn = this.TurnInput;
            float turnMagnitude = Mathf.Abs(this.TurnInput);
            float steerMagnitude = Mathf.Abs(this.steer);
            // The stronger of TurnInput and steer drives both turn intensity and roll.
            if (turnMagnitude < steerMagnitude)
            {
                turnMagnitude = steerMagnitude;
                turn = this.steer;
            }
            if (turnMagnitude != this.TurnIntensity)
            {
                // Intensity eases up by a fraction 1·dt per step and down by 2·dt, then is clamped
                // to 0.3..1. Once it has changed from the 0 set by Reset, it stays at 0.3 or
                // above.
                float intensitySpeed = (turnMagnitude >= this.TurnIntensity) ? this.fadeOutDuration : (this.fadeOutDuration * 2f);
                float intensityStep = Mathf.Min(intensitySpeed * deltaTime, 1f);
                this.TurnIntensity = Mathf.Lerp(this.TurnIntensity, turnMagnitude, intensityStep);
                this.TurnIntensity = Mathf.Min(this.TurnIntensity, 1f);
                this.TurnIntensity = Mathf.Max(this.TurnIntensity, 0.3f);
            }
            // The roll target is turn minus DesiredHeading, so turn 0.5 with heading 0.2 gives
            // 0.3. Roll eases toward it by a fraction 1.5·dt per step and stays in -1..1.
            float targetRoll = (this.DesiredHeading - turn) * -1f;
            if (targetRoll != this.Roll)
            {
                float rollStep = Mathf.Min(this.RollSpeed * deltaTime, 1f);
                this.Roll = Mathf.Lerp(this.Roll, targetRoll, rollStep);
                this.Roll = Mathf.Min(this.Roll, 1f);
                this.Roll = Mathf.Max(this.Roll, -1f);
            }
            // Jumping raises JumpWeight at 1.5 per second, and not jumping drops it at 3 per second.
            // Either way it is clamped to 0..1.
            this.JumpWeight += ((!this.IsJumping) ? (-this.jumpWeightRate * deltaTime * 4f) : (this.jumpWeightRate * deltaTime * 2f));
            this.JumpWeight = Mathf.Min(this.JumpWeight, 1f);
            this.JumpWeight = Mathf.Max(this.JumpWeight, 0f);
        }

        /// <summary>
        /// Spreads the pose over a 3 × 3 × 2 grid of clips (lean, roll, intensity) at animArray
        /// positions 18 to 35, plus the jump clips. Each axis mixes two neighbouring cells with
        /// weights that sum to 1. The eight grid weights therefore add up to (1 - jumpWeight) ·
        /// MotionWeight, and the jump clips supply jumpWeight · MotionWeight.
        /// </summary>
        private void ApplyBlend(float deltaTime, float alpha)
        {
            float lean = Mathf.Lerp(this.PrevLean, this.Lean, alpha);
            float roll = Mathf.Lerp(this.PrevRoll, this.Roll, alpha);
            float intensity = Mathf.Lerp(this.PrevTurnIntensity, this.TurnIntensity, alpha);
            float jumpWeight = Mathf.Lerp(this.PrevJumpWeight, this.JumpWeight, alpha);
            // Roll picks two of three roll columns: -1..0 blends columns 0 and 1, and 0..1 blends
            // columns 1 and 2. With roll 0.4, column 1 gets 0.6 and column 2 gets 0.4; with roll
            // -0.25, column 0 gets 0.25 and column 1 gets 0.75.
            float rollWeight = (roll >= 0f) ? (1f - roll) : (-roll);
            int rollStride = 3;
            int rollIndex = (roll >= 0f) ? 1 : 0;
            float leanWeight = lean;
            int leanBase;
            int leanStride = 1;
            int leanSteps = 3;
            // Lean is scaled to 0..3 but split unevenly: up to 1 it blends rows 0 and 1, and above
            // 1 it blends rows 1 and 2 over a range of 2. Lean 0.2 gives row 0 0.4 and row 1 0.6;
            // lean 0.5 gives row 1 0.75 and row 2 0.25. Both formulas give row 1 full weight at
            // scaledLean 1.
            float scaledLean = leanSteps * leanWeight;
            if (scaledLean <= 1f)
            {
                leanBase = 0;
            }
            else
            {
                leanBase = 1;
            }
            int leanIndex = leanBase;
            float leanRange = (scaledLean > 1f) ? 2f : 1f;
            leanWeight = 1f - (scaledLean - leanIndex) / leanRange;
            // While a special clip fades out, intensity is raised by up to 2 and capped at 1,
            // which moves the weight onto intensity layer 1.
            if (this.animState == SkierAnimator.AnimPhase.FadingOut)
            {
                intensity += 2f * (this.phaseTimer / this.fadeOutDuration);
                intensity = Mathf.Min(1f, intensity);
            }
            // Layer 0 gets 1 - intensity and layer 1 gets intensity, because intensityWeight is
            // flipped after the first pass.
            float intensityWeight = 1f - intensity;
            int intensityStride = 9;
            for (int i = 0; i <= 1; i++)
            {
                for (int j = leanIndex; j <= leanIndex + 1; j++)
                {
                    for (int k = rollIndex; k <= rollIndex + 1; k++)
                    {
                        for (int l = 0; l <= 0; l++)
                        {
                            // Position is lean row + 3 · roll column + 9 · intensity layer, plus
                            // 18. For example, row 1, column 2, layer 1 gives 1 + 6 + 9 + 18 = 34.
                            int animIndex = j * leanStride + k * rollStride + i * intensityStride;
                            // Each weight is scaled down by jumpWeight and MotionWeight, so the jump
                            // clips and the special clips take what is left.
                            float weight = rollWeight * leanWeight * intensityWeight * (1f - jumpWeight) * this.MotionWeight;
                            animIndex += 18;
                            // An animArray with fewer than 36 entries logs the missing position
                            // instead of throwing.
                            if (animIndex < this.animArray.Length)
                            {
                                AnimationState animationState = this.animArray[animIndex];
                                if (weight > 0f)
                                {
                                    animationState.enabled = true;
                                    // Every grid clip is sampled at time 1 on each frame, so each
                                    // cell acts as a fixed pose rather than a playing animation.
                                    animationState.time = 1f;
                                    animationState.weight = weight;
                                }
                            }
                            else
                            {
                                AppGlobals.LogError("Animation not found: " + animIndex, null);
                            }
                        }
                        // Each weight flips once per pass of its loop, so after the two passes of
                        // an inner loop it is back to its starting value for the next outer pass.
                        rollWeight = 1f - rollWeight;
                    }
                    leanWeight = 1f - leanWeight;
                }
                intensityWeight = 1f - intensityWeight;
            }
            if (jumpWeight > 0f)
            {
                // The jump clips are frozen at a time set by lean (0 to 0.1 s), and half the roll
                // splits jump weight between centre and one side. Roll 0.6 gives centre 0.7 and
                // jump2 0.3, while roll -0.6 gives centre 0.7 and jump0 0.3; the three always sum
                // to 1.
                float jumpTime = lean * 0.1f;
                float halfRoll = roll / 2f;
                float centerWeight = 1f - Mathf.Abs(halfRoll);
                float leftWeight = Mathf.Max(-halfRoll, 0f);
                float rightWeight = Mathf.Max(halfRoll, 0f);
                if (centerWeight > 0f)
                {
                    this.animJump1.time = jumpTime;
                    this.animJump1.weight = centerWeight * jumpWeight * this.MotionWeight;
                    this.animJump1.enabled = true;
                }
                if (leftWeight > 0f)
                {
                    this.animJump0.time = jumpTime;
                    this.animJump0.weight = leftWeight * jumpWeight * this.MotionWeight;
                    this.animJump0.enabled = true;
                }
                if (rightWeight > 0f)
                {
                    this.animJump2.time = jumpTime;
                    this.animJump2.weight = rightWeight * jumpWeight * this.MotionWeight;
                    this.animJump2.enabled = true;
                }
            }
        }
    }
}
