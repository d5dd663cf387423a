namespace Game
{
    /// <summary>
    /// Overlay that shows the control hint graphics once and, after three seconds, hands some of
    /// them to the base class. With a single-button scheme only inputBrake is shown.
    /// </summary>
    public class IntroOverlay : ScreenElement
    {
        private bool singleButton;
        private bool hintsHidden;
        private float elapsedTime;
        private bool shown;

        public IntroOverlay(ControlScheme controlScheme)
            : base(controlScheme)
        {
            this.singleButton = controlScheme.SingleButton;
            if (this.singleButton)
            {
                // Both branches place inputBrake at the same spot; only the two-button layout also
                // places inputThrottle, mirrored at x 0.92.
                inputBrake.transform.position = new UnityEngine.Vector3(0.08f, 0.1f, 0f);
            }
            else
            {
                inputBrake.transform.position = new UnityEngine.Vector3(0.08f, 0.1f, 0f);
                inputThrottle.transform.position = new UnityEngine.Vector3(0.92f, 0.1f, 0f);
            }
        }

        public override bool Update()
        {
            if (!(base.Update()))
            {
                return false;
            }
            if (!(this.shown))
            {
                Utilities.AppGlobals.SetActiveRecursive(inputBrake, true);
                // inputThrottle stays hidden for single-button schemes, so its position set in the
                // constructor has no visible effect there.
                Utilities.AppGlobals.SetActiveRecursive(inputThrottle, !(this.singleButton));
                this.shown = true;
            }
            this.elapsedTime += frameTime;
            // hintsHidden makes this a one-shot step; without it the calls below would repeat on
            // every frame after three seconds.
            if (!(this.hintsHidden) && this.elapsedTime >= 3f)
            {
                if (!(GameState.BrakeButton().IsHeld()))
                {
                    base.Hide(imageBrake);
                }
                if (!(GameState.TuckButton().IsHeld()))
                {
                    base.Hide(imageThrottle);
                }
                this.hintsHidden = true;
            }
            return true;
        }
    }
}
