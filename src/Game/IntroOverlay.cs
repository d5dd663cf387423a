namespace Game
{
    /// <summary>
    /// Overlay that shows the control hint graphics once and, after three seconds, hands some of
    /// them to the base class. With a single-button scheme only MP is shown.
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
            this.singleButton = controlScheme.MF;
            if (this.singleButton)
            {
                // Both branches place MP at the same spot; only the two-button layout also places
                // Mr, mirrored at x 0.92.
                MP.transform.position = new UnityEngine.Vector3(0.08f, 0.1f, 0f);
            }
            else
            {
                MP.transform.position = new UnityEngine.Vector3(0.08f, 0.1f, 0f);
                Mr.transform.position = new UnityEngine.Vector3(0.92f, 0.1f, 0f);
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
                Utilities.AppGlobals.SetActiveRecursive(MP, true);
                // Mr stays hidden for single-button schemes, so its position set in the
                // constructor has no visible effect there.
                Utilities.AppGlobals.SetActiveRecursive(Mr, !(this.singleButton));
                this.shown = true;
            }
            this.elapsedTime += MD;
            // hintsHidden makes this a one-shot step; without it the calls below would repeat on
            // every frame after three seconds.
            if (!(this.hintsHidden) && this.elapsedTime >= 3f)
            {
                if (!(GameState.c().A()))
                {
                    base.A(Ms);
                }
                if (!(GameState.D().A()))
                {
                    base.A(MV);
                }
                this.hintsHidden = true;
            }
            return true;
        }
    }
}
