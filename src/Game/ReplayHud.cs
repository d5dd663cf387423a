/*
 * Runs an overlay with speed buttons, a speed readout, and brake and throttle indicators that
 * follow a skier's inputs. The constructor looks up scene objects by name, records their starting
 * alpha in FadeRegistry and positions them, then leaves only the root objects active. Each Update
 * that the base class allows shows the speed controls and fades out the ones not held after 0.5.
 * After that it reacts only to changes, comparing the skier's hockeBremse and sprungDruecken
 * values and the SpeedInput buttons' held state with the stored last states.
 */
namespace Game
{
    public class ReplayHud : FadingOverlay
    {
        protected SpeedInput speedInput;

        /// <summary>
        /// Held states from the previous Update, so fades start only when a button's state changes.
        /// </summary>
        private bool lastStateSlower;
        private bool lastStateFaster;

        /// <summary>
        /// Indicator states last applied; setCamSkierControl clears them.
        /// </summary>
        private bool lastStateBrake;
        private bool lastStateThrottle;

        protected UnityEngine.GameObject imageReplay;
        protected UnityEngine.GameObject buttonFaster;
        protected UnityEngine.GameObject buttonSlower;

        protected UnityEngine.GameObject replaySpeed;

        protected UnityEngine.GUITexture imageFaster;
        protected UnityEngine.GUITexture imageSlower;
        protected UnityEngine.GUITexture imageSpeed;

        public UnityEngine.GUIText textSpeed;

        protected UnityEngine.GameObject inputBrake;
        protected UnityEngine.GameObject inputThrottle;

        protected UnityEngine.GUITexture imageBrake;
        protected UnityEngine.GUITexture imageThrottle;

        /// <summary>
        /// One-shot flags: onAtBeginning marks the first activation of the speed controls, and
        /// offAfterBeginning marks the single fade-out once beginningShowTime reaches 0.5.
        /// </summary>
        private bool onAtBeginning;
        private bool offAfterBeginning;

        private float beginningShowTime;

        private SkiPlayer camSkierControl;

        public ReplayHud(SpeedInput speedInput)
        {
            this.fadeOutStep = 0.025f;
            this.speedInput = speedInput;

            // Input and all its children are activated first, because GameObject.Find only returns
            // active objects and the lookups below depend on that.
            UnityEngine.GameObject input = UnityEngine.GameObject.Find("Input");
            Utilities.AppGlobals.SetActiveRecursive(input, true);

            this.imageReplay = UnityEngine.GameObject.Find("Replay");
            this.buttonSlower = UnityEngine.GameObject.Find("ButtonSlower");
            this.buttonFaster = UnityEngine.GameObject.Find("ButtonFaster");

            this.replaySpeed = UnityEngine.GameObject.Find("ReplaySpeed");

            this.imageSlower = UnityEngine.GameObject.Find("Slower").GetComponent<UnityEngine.GUITexture>();
            this.imageFaster = UnityEngine.GameObject.Find("Faster").GetComponent<UnityEngine.GUITexture>();
            this.imageSpeed = UnityEngine.GameObject.Find("Speed").GetComponent<UnityEngine.GUITexture>();

            this.textSpeed = UnityEngine.GameObject.Find("SpeedText").GetComponent<UnityEngine.GUIText>();

            this.inputBrake = UnityEngine.GameObject.Find("InputBrake");
            this.inputThrottle = UnityEngine.GameObject.Find("InputThrottle");

            this.imageBrake = UnityEngine.GameObject.Find("Brake").GetComponent<UnityEngine.GUITexture>();
            this.imageThrottle = UnityEngine.GameObject.Find("Throttle").GetComponent<UnityEngine.GUITexture>();



            // Registers each graphic with the alpha it has now; the text's alpha is read from its
            // material color.
            FadeRegistry.Add(this.imageSlower, this.imageSlower.color.a);
            FadeRegistry.Add(this.imageFaster, this.imageFaster.color.a);
            FadeRegistry.Add(this.imageSpeed, this.imageSpeed.color.a);

            FadeRegistry.Add(this.textSpeed, this.textSpeed.material.color.a);

            FadeRegistry.Add(this.imageBrake, this.imageBrake.color.a);
            FadeRegistry.Add(this.imageThrottle, this.imageThrottle.color.a);

            // Positions are in viewport units near the bottom corners: Slower and the brake
            // indicator share the left spot, and Faster and the throttle indicator share the right
            // one.
            this.buttonSlower.transform.position = new UnityEngine.Vector3(0.08f, 0.1f, 0f);
            this.buttonFaster.transform.position = new UnityEngine.Vector3(0.92f, 0.1f, 0f);

            this.inputBrake.transform.position = new UnityEngine.Vector3(0.08f, 0.1f, 0f);
            this.inputThrottle.transform.position = new UnityEngine.Vector3(0.92f, 0.1f, 0f);

            // After the lookups everything under Input is switched off, then only the Input root
            // and the Replay root are switched back on, so the children stay hidden until Update
            // activates them.
            Utilities.AppGlobals.SetActiveRecursive(input, false);

            input.SetActive(true);
            this.imageReplay.SetActive(true);
        }

        public override void Reset()
        {
            // Same pattern as the constructor: the replay subtree goes inactive and only its root
            // comes back.
            Utilities.AppGlobals.SetActiveRecursive(this.imageReplay, false);
            this.imageReplay.SetActive(true);
        }

        public override void FadeAll(float from, float to)
        {
            base.FadeAll(from, to);
            // Extends the base fade to the speed images and the brake and throttle images held by
            // this class.
            this.Fade(this.imageFaster, from, to);
            this.Fade(this.imageSlower, from, to);
            this.Fade(this.imageSpeed, from, to);

            this.Fade(this.imageBrake, from, to);
            this.Fade(this.imageThrottle, from, to);
        }

        public override bool Update()
        {
            if (!(base.Update()))
            {
                return false;
            }
            // Runs on the first Update the base allows and activates the speed buttons and the
            // readout.
            if (!(this.onAtBeginning))
            {
                Utilities.AppGlobals.SetActiveRecursive(this.buttonSlower, true);
                Utilities.AppGlobals.SetActiveRecursive(this.buttonFaster, true);
                Utilities.AppGlobals.SetActiveRecursive(this.replaySpeed, true);
                this.onAtBeginning = true;
            }
            this.beginningShowTime += frameTime;
            // Once 0.5 of frameTime has built up, the controls not held fade out a single time;
            // the readout stays while either speed button is held.
            if (!(this.offAfterBeginning) && this.beginningShowTime >= 0.5f)
            {
                if (!(this.speedInput.SlowerButton.IsHeld()) && !(this.speedInput.FasterButton.IsHeld()))
                {
                    this.FadeOut(this.imageSpeed);
                    this.FadeOut(this.textSpeed);
                }
                if (!(this.speedInput.SlowerButton.IsHeld()))
                {
                    this.FadeOut(this.imageSlower);
                }
                if (!(this.speedInput.FasterButton.IsHeld()))
                {
                    this.FadeOut(this.imageFaster);
                }
                this.offAfterBeginning = true;
            }

            bool left, right;
            if (this.camSkierControl != null)
            {
                // Maps the sign of hockeBremse to the indicators: negative sets left, positive
                // sets right, zero sets neither, so -3 lights the brake only.
                switch (this.camSkierControl.hockeBremse)
                {
                    case 0:
                        left = false;
                        right = false;
                        break;
                    default:
                        if (this.camSkierControl.hockeBremse < 0)
                        {
                            left = true;
                            right = false;
                        }
                        else
                        {
                            left = false;
                            right = true;
                        }
                        break;
                }

                // A nonzero sprungDruecken also turns on the brake indicator, so hockeBremse 2
                // with sprungDruecken 1 lights both.
                if (this.camSkierControl.sprungDruecken != 0)
                {
                    left = true;
                }

                // Indicators change only when a state flips. Turning on fades the image in and
                // activates its subtree; turning off only deactivates the subtree.
                if (left != this.lastStateBrake)
                {
                    this.lastStateBrake = left;
                    if (this.lastStateBrake)
                    {
                        this.FadeIn(this.imageBrake);
                        Utilities.AppGlobals.SetActiveRecursive(this.inputBrake, true);
                    }
                    else
                    {
                        Utilities.AppGlobals.SetActiveRecursive(this.inputBrake, false);
                    }
                }

                if (right != this.lastStateThrottle)
                {
                    this.lastStateThrottle = right;
                    if (this.lastStateThrottle)
                    {
                        this.FadeIn(this.imageThrottle);
                        Utilities.AppGlobals.SetActiveRecursive(this.inputThrottle, true);
                    }
                    else
                    {
                        Utilities.AppGlobals.SetActiveRecursive(this.inputThrottle, false);
                    }
                }
            }
            // From here on, left and right are reused to mark which speed button changed state
            // this frame.
            left = false;
            right = false;
            // Pressing fades Slower in and reactivates buttonSlower; releasing only fades it out
            // and leaves the button active.
            if (this.speedInput.SlowerButton.IsHeld() != this.lastStateSlower)
            {
                left = true;
                this.lastStateSlower = this.speedInput.SlowerButton.IsHeld();
                if (this.lastStateSlower)
                {
                    this.FadeIn(this.imageSlower);
                    Utilities.AppGlobals.SetActiveRecursive(this.buttonSlower, true);
                }
                else
                {
                    this.FadeOut(this.imageSlower);
                }
            }
            if (this.speedInput.FasterButton.IsHeld() != this.lastStateFaster)
            {
                right = true;
                this.lastStateFaster = this.speedInput.FasterButton.IsHeld();
                if (this.lastStateFaster)
                {
                    this.FadeIn(this.imageFaster);
                    Utilities.AppGlobals.SetActiveRecursive(this.buttonFaster, true);
                }
                else
                {
                    this.FadeOut(this.imageFaster);
                }
            }
            // The readout reacts only when a button changes: it shows while either button is held
            // and fades once both are released, so releasing Slower while Faster is held keeps it
            // visible.
            if ((left || right))
            {
                if ((this.lastStateSlower || this.lastStateFaster))
                {
                    this.FadeIn(this.textSpeed);
                    this.FadeIn(this.imageSpeed);
                    Utilities.AppGlobals.SetActiveRecursive(this.replaySpeed, true);
                }
                else
                {
                    this.FadeOut(this.textSpeed);
                    this.FadeOut(this.imageSpeed);
                }
            }
            return true;
        }

        public virtual void setCamSkierControl(SkiPlayer skiPlayer)
        {
            this.camSkierControl = skiPlayer;
            if (skiPlayer == null)
            {
                // Update leaves the indicators alone without a skier, so one that is on is turned
                // off here.
                if (this.lastStateBrake)
                    Utilities.AppGlobals.SetActiveRecursive(this.inputBrake, false);
                if (this.lastStateThrottle)
                    Utilities.AppGlobals.SetActiveRecursive(this.inputThrottle, false);
                // Clearing both states makes a new skier's first brake or throttle input count as
                // a change, so it lights the indicator.
                this.lastStateBrake = this.lastStateThrottle = false;
            }
        }
    }
}
