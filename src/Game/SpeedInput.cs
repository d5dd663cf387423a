/*
 * Collects speed-change input from two touch areas and from the keyboard and mouse. Touch holds go
 * to SlowerButton and FasterButton and are released per finger. FasterPressed and SlowerPressed
 * are one-frame flags: they are cleared, then set by a plus or minus key press in OnTick, or by a
 * mouse click inside a button area in OnTouchChanged.
 */
namespace Game
{
    public class SpeedInput : TouchControlBase
    {
        public TouchButton FasterButton;
        public TouchButton SlowerButton;

        public bool FasterPressed;
        public bool SlowerPressed;

        public SpeedInput(string name)
            : base(name, "")
        {
            // Each area is 15% of the screen width and height, one at x 0 and one at 85% of the
            // width; the sizes use the screen size at construction time.
            this.SlowerButton = new TouchButton("Slower", new UnityEngine.Rect(0f, 0f, (UnityEngine.Screen.width * 0.15f), (UnityEngine.Screen.height * 0.15f)));
            this.FasterButton = new TouchButton("Faster", new UnityEngine.Rect((UnityEngine.Screen.width * 0.85f), 0f, (UnityEngine.Screen.width * 0.15f), (UnityEngine.Screen.height * 0.15f)));
        }

        protected override void OnFingerReleased(int fingerId)
        {
            base.OnFingerReleased(fingerId);
            this.SlowerButton.Release(fingerId);
            this.FasterButton.Release(fingerId);
        }

        protected override void OnTick()
        {
            base.OnTick();
            this.FasterPressed = false;
            this.SlowerPressed = false;
            // Because of the else, plus wins when both keys go down in the same frame.
            if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Plus) || UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.KeypadPlus))
            {
                this.FasterPressed = true;
            }
            else if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Minus) || UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.KeypadMinus))
            {
                this.SlowerPressed = true;
            }
        }

        protected override void OnTouchChanged(UnityEngine.Touch touch)
        {
            base.OnTouchChanged(touch);
            this.SlowerButton.Hold(touch);
            this.FasterButton.Hold(touch);
            this.SlowerPressed = (this.FasterPressed = false);

            if (UnityEngine.Input.GetMouseButtonDown(0))
            {
                if (this.SlowerButton.Area.Contains(RootNode.MousePosition))
                {
                    this.SlowerPressed = true;
                }
                else if (this.FasterButton.Area.Contains(RootNode.MousePosition))
                {
                    this.FasterPressed = true;
                }
            }
        }
    }
}
