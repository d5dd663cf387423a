/*
 * Slides a menu canvas between an off-screen Y and its laid-out Y, and a button toggles it open
 * and shut. progress runs from 0 (hidden) to 1 (shown), and targetOpen holds the pending
 * direction, or null when idle. The button, outside presses and the state helpers only set
 * targetOpen; Update, which must run every frame, moves progress toward that target and positions
 * the canvas. The state helpers block a State's input for one slide and then run a state change.
 */
namespace Racing
{
    using Magic.Gui.Unity.Controls;
    using System;
    using UnityEngine;

    public class MenuAnimator
    {
        private const float TransitionDuration = 0.25f;
        private bool? targetOpen;
        /// <summary>
        /// Both Y values are set only by a forced Update, from the screen height and the canvas
        /// bounds, so they stay 0 until one runs.
        /// </summary>
        private float hiddenY;
        private float shownY;
        private Action<float> onLayout;
        private float progress;
        private Button toggleButton;
        private Action onToggle;
        private Magic.Gui.Unity.Controls.Canvas canvas;
        private Control indicator;
        private float lastTime;

        public MenuAnimator(Button button, Magic.Gui.Unity.Controls.Canvas canvas, Control indicator = null, Action onToggle = null, Action<float> onLayout = null)
        {
            this.canvas = canvas;
            this.toggleButton = button;
            this.indicator = indicator;
            this.toggleButton.OnClick = new Action<Button>(this.OnButtonClick);
            this.onToggle = onToggle;
            this.canvas.IsVisible = false;
            this.onLayout = onLayout;
            // A negative lastTime makes the first Update take the current time, so the elapsed
            // time on that first frame is 0.
            this.lastTime = -1f;
        }

        public bool IsHidden() => 
            (this.progress == 0f);

        /// <summary>
        /// The delay is TransitionDuration, so the state change runs only after the slide ends.
        /// </summary>
        public void SwitchToState<T>(State state) where T: State
        {
            state.SetInputBlocked(true);
            this.ToggleTarget();
            state.Timer.RunAfter(new Action(() =>
            {
                state.SetInputBlocked(false);
                state.PushState<T>();
            }), TransitionDuration);
        }

        public void TransitionThen(State state, Action onDone)
        {
            state.SetInputBlocked(true);
            // The menu closes only from fully shown. At any other progress, onDone runs at once
            // and input is unblocked straight away.
            if (this.TryBeginClose())
            {
                state.Timer.RunAfter(new Action(() =>
                {
                    state.SetInputBlocked(false);
                    onDone();
                }), TransitionDuration);
            }
            else
            {
                state.SetInputBlocked(false);
                onDone.Invoke();
            }
        }

        public bool IsTransitioning() => 
            ((this.progress > 0f) && (this.progress < 1f));

        public void ReturnToState<T>(State state) where T: State
        {
            state.SetInputBlocked(true);
            this.ToggleTarget();
            state.Timer.RunAfter(new Action(() =>
            {
                state.SetInputBlocked(false);
                // SwitchToState calls PushState; this helper instead replaces the current state
                // with the fetched or created T instance.
                state.SwitchState(State.FetchOrCreate<T>());
            }), TransitionDuration);
        }

        public bool IsShown() => 
            (this.progress == 1f);

        public bool TryBeginClose()
        {
            if (this.progress == 1f)
            {
                this.targetOpen = false;
                this.canvas.IsVisible = true;
                return true;
            }
            return false;
        }

        public void ToggleTarget()
        {
            // With no pending target, the menu opens when fully hidden and closes otherwise. With
            // a target pending, the target is reversed, so a click mid-slide sends the menu back
            // the way it came.
            this.targetOpen = new bool?(!this.targetOpen.HasValue ? (this.progress == 0f) : !this.targetOpen.Value);
            this.canvas.IsVisible = true;
            if (this.onToggle != null)
            {
                this.onToggle();
            }
        }

        private void OnButtonClick(Button button)
        {
            this.ToggleTarget();
        }

        public void Update(bool force)
        {
            if (this.lastTime < 0f)
            {
                this.lastTime = Utilities.AppGlobals.AppTimeSeconds();
            }
            float elapsed = Utilities.AppGlobals.AppTimeSeconds() - this.lastTime;
            this.lastTime = Utilities.AppGlobals.AppTimeSeconds();
            if ((this.canvas == null) || (this.toggleButton == null))
            {
                return;
            }
            if ((this.targetOpen == true) || (this.progress == 1f))
            {
                // While targetOpen is true or the menu is fully shown, a press that lands on
                // neither the canvas nor the toggle button reverses the target.
                if (Splines.GameStateFlags.PointerPressed() && !this.canvas.IsClicked && !this.toggleButton.IsClicked)
                {
                    this.ToggleTarget();
                }
            }
            if (!this.targetOpen.HasValue && !force)
            {
                return;
            }
            if (!force)
            {
                // At 60 fps elapsed is about 0.0167, so progress moves about 0.067 per frame and a
                // full slide takes 0.25 s.
                this.progress = Mathf.Clamp01(this.progress + ((elapsed / TransitionDuration) * (!this.targetOpen.Value ? -1 : 1)));
            }
            else
            {
                // A forced update recomputes the end points instead of advancing progress, and
                // reports the shown Y to onLayout.
                this.hiddenY = Screen.height;
                this.shownY = this.canvas.Bounds.y;
                if (this.onLayout != null)
                {
                    this.onLayout(this.shownY);
                }
            }
            // Needing elapsed > 0 keeps a target that was just set from being cleared on a frame where
            // no time passed and progress is still at its end value.
            if ((elapsed > 0f) && this.targetOpen.HasValue && ((this.progress == 0f) || (this.progress == 1f)))
            {
                this.targetOpen = null;
            }
            // Linear blend of the two Y values: with hiddenY 1080, shownY 600 and progress 0.5,
            // the canvas sits at 840.
            this.canvas.SetY((this.hiddenY * (1f - this.progress)) + (this.shownY * this.progress));
            this.canvas.IsVisible = this.progress != 0f;
            if (this.indicator != null)
            {
                // The indicator turns from 0 degrees when hidden to 180 degrees when shown.
                this.indicator.SetRotation(this.progress * 180f, true);
            }
        }
    }
}
