/*
 * Tracks one drag gesture along a chosen axis, from the mouse on desktop or from touches on iOS
 * and Android, and turns it into phase callbacks for subclasses. Activate copies the canvas bounds
 * and enables the controller. Update then waits for the pointer to be released once, measures
 * elapsed time and reads input into currentState. It hands off to HandlePhase, which calls the
 * hook for the current phase and copies currentState into previousState. A drag can begin only
 * inside those bounds and while canStartDrag is true, and movement is reported as an offset from
 * the start point.
 */
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Text;
using System;
using UnityEngine;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace DragInput
{
    public class DragController
    {
        protected DragState currentState;
        protected DragState previousState;
        protected Canvas activeCanvas;
        protected Vector2 startPoint;
        protected Rect bounds;
        protected bool isInitialized;
        public bool isActive = false;
        protected bool needsReset;
        protected bool useTouchInput;
        protected DragAxis axis;
        protected Canvas ownerCanvas;
        /// <summary>
        /// Seconds from AppTimeSeconds at the previous Update; -1 marks that no frame has been
        /// timed yet.
        /// </summary>
        protected float lastTime;
        protected bool isStarted;
        public bool canStartDrag = true;

        public DragController(Canvas canvas, DragAxis dragAxis = DragAxis.Horizontal)
        {
            this.axis = dragAxis;
            this.ownerCanvas = canvas;
            this.activeCanvas = this.ownerCanvas;
            this.isStarted = false;
            this.lastTime = -1f;
            this.needsReset = false;
            this.currentState = new DragState();
            this.previousState = new DragState();
            // Chosen once from the platform: touch input on iPhone and Android players, mouse
            // input everywhere else.
            this.useTouchInput = (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android);
        }

        public DragPhase CurrentPhase()
        {
            if (this.currentState == null)
            {
                return DragPhase.None;
            }
            return this.currentState.phase;
        }

        /// <summary>
        /// These helpers return x, width or x for Horizontal and y, height or y otherwise, so
        /// callers can work along one axis without branching.
        /// </summary>
        protected float GetControlStart(Control control)
        {
            if (this.axis == DragAxis.Horizontal)
            {
                return control.Bounds.x;
            }
            return control.Bounds.y;
        }

        protected float GetControlSize(Control control)
        {
            if (this.axis == DragAxis.Horizontal)
            {
                return control.Bounds.width;
            }
            return control.Bounds.height;
        }

        protected float GetAxisComponent(Vector2 vector)
        {
            if (this.axis == DragAxis.Horizontal)
            {
                return vector.x;
            }
            return vector.y;
        }

        /// <summary>
        /// Bounds are captured only here, so a canvas that later moves or resizes is not seen until
        /// Activate runs again; Update does nothing before the first call.
        /// </summary>
        public virtual void Activate()
        {
            this.isInitialized = true;
            this.bounds = this.activeCanvas.Bounds;
        }

        protected virtual void OnHorizontalMove(float deltaTime)
        {
        }

        protected virtual void OnVerticalMove(float deltaTime)
        {
        }

        /// <summary>
        /// accumulated sums deltaTime over every Moved frame; only the needsReset path sets it back
        /// to zero.
        /// </summary>
        protected virtual void OnMoved(float deltaTime)
        {
            this.currentState.accumulated += deltaTime;
            if (this.axis == DragAxis.Horizontal)
            {
                this.OnHorizontalMove(deltaTime);
                return;
            }
            this.OnVerticalMove(deltaTime);
        }

        protected virtual void OnIdle(float deltaTime)
        {
        }

        protected virtual void OnEnded(float deltaTime)
        {
        }

        protected virtual void OnCancelled(float deltaTime)
        {
        }

        protected virtual void OnBegan(float deltaTime)
        {
        }

        public virtual void Update()
        {
            if (!this.isInitialized)
            {
                return;
            }
            // Updates stay off until GameStateFlags.PointerHeld() first reads false. After that the flag is
            // not checked again.
            if (!this.isStarted && !Splines.GameStateFlags.PointerHeld())
            {
                this.isStarted = true;
            }
            if (!this.isStarted)
            {
                return;
            }
            // On the first timed frame lastTime is set to now, so deltaTime is 0 and HandlePhase
            // returns without calling any hook.
            if (this.lastTime < 0f)
            {
                this.lastTime = Utilities.AppGlobals.AppTimeSeconds();
            }
            float deltaTime = Utilities.AppGlobals.AppTimeSeconds() - this.lastTime;
            this.lastTime = Utilities.AppGlobals.AppTimeSeconds();
            // The reset clears position data and the tracked finger, then returns so that no input
            // is read and no hook runs this frame.
            if (this.needsReset)
            {
                this.needsReset = false;
                this.currentState.isPressed = false;
                this.currentState.startPosition = Vector2.zero;
                this.currentState.delta = Vector2.zero;
                this.currentState.accumulated = 0f;
                this.currentState.direction = default(DragDirection);
                this.currentState.touchId = -1;
                return;
            }
            if (this.useTouchInput)
            {
                this.UpdateTouches();
            }
            else
            {
                this.UpdateMouse();
            }
            this.HandlePhase(deltaTime);
        }

        public virtual void HandlePhase(float deltaTime)
        {
            // A zero step also skips the previousState copy, so a phase change made in such a
            // frame can still be logged on the next call.
            if (deltaTime == 0f)
            {
                return;
            }
            if (this.currentState.phase != this.previousState.phase)
            {
                Utilities.AppGlobals.LogCategory(LogCat.GUI, "" + this.currentState.phase);
            }
            if (this.currentState.phase == DragPhase.None)
            {
                this.OnIdle(deltaTime);
            }
            else if (this.currentState.phase == DragPhase.Began)
            {
                this.OnBegan(deltaTime);
            }
            else if (this.currentState.phase == DragPhase.Moved)
            {
                this.OnMoved(deltaTime);
            }
            else if (this.currentState.phase == DragPhase.Ended)
            {
                this.OnEnded(deltaTime);
            }
            else if (this.currentState.phase == DragPhase.Cancelled)
            {
                this.OnCancelled(deltaTime);
            }
            // previousState exists for the change test above and is written only here.
            this.previousState.CopyFrom(this.currentState);
        }

        private void UpdateMouse()
        {
            // Release is tested before press. After Ended, isPressed is false and no branch below
            // matches, so phase stays Ended and OnEnded keeps running each frame until a new press
            // inside the bounds.
            if (this.currentState.isPressed && Input.GetMouseButtonUp(0))
            {
                this.currentState.phase = DragPhase.Ended;
                this.currentState.position = RootNode.MousePosition;
                this.currentState.isPressed = false;
                return;
            }
            if (Input.GetMouseButtonDown(0) && this.bounds.Contains(RootNode.MousePosition) && this.canStartDrag)
            {
                this.currentState.phase = DragPhase.Began;
                this.currentState.position = RootNode.MousePosition;
                this.currentState.startPosition = this.currentState.position;
                this.currentState.lastPosition = this.currentState.position;
                this.currentState.isPressed = true;
                return;
            }
            if (this.currentState.isPressed)
            {
                this.currentState.phase = DragPhase.Moved;
                this.currentState.position = RootNode.MousePosition;
                // delta is the total offset from the press point, not a per-frame step: start
                // (100, 50) and current (130, 40) give (30, -10).
                this.currentState.delta = this.currentState.position - this.currentState.startPosition;
            }
        }

        private void UpdateTouches()
        {
            // Touches are handled in array order, so when several qualify in one frame the last
            // one processed decides the state.
            foreach (var touch in RootNode.TouchInputs)
            {
                Vector2 position = touch.position;
                int fingerId = touch.fingerId;
                if (touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled)
                {
                    // A touch is taken up when it begins inside the bounds, or when it is the
                    // finger already being tracked. The bounds test uses RootNode.MousePosition, not this
                    // touch's position.
                    if ((touch.phase == TouchPhase.Began && this.bounds.Contains(RootNode.MousePosition)) || fingerId == this.currentState.touchId)
                    {
                        // The finger is claimed even when canStartDrag is false; in that case a
                        // Began touch only continues a drag that is already in Began or Moved.
                        this.currentState.touchId = fingerId;
                        if (touch.phase == TouchPhase.Began && this.canStartDrag)
                        {
                            this.currentState.phase = DragPhase.Began;
                            this.currentState.position = position;
                            this.currentState.startPosition = position;
                            this.currentState.lastPosition = position;
                        }
                        else if (this.currentState.phase == DragPhase.Began || this.currentState.phase == DragPhase.Moved)
                        {
                            this.currentState.phase = DragPhase.Moved;
                            this.currentState.delta = position - this.currentState.startPosition;
                            this.currentState.position = position;
                        }
                    }
                }
                else if (fingerId == this.currentState.touchId && (this.currentState.phase == DragPhase.Moved || this.currentState.phase == DragPhase.Began))
                {
                    this.currentState.phase = DragPhase.Ended;
                    this.currentState.position = position;
                    this.currentState.touchId = -1;
                }
            }
        }

        protected class DragState
        {
            public Vector2 position;
            /// <summary>
            /// -1 means no finger is tracked.
            /// </summary>
            public int touchId = -1;
            public bool isPressed = false;
            public float speed;
            public bool wasHandled = false;
            public DragDirection lastDirection;
            public Vector2 delta;
            public Vector2 startPosition;
            public Vector2 lastPosition;
            public DragDirection direction;
            public DragPhase phase;
            public float accumulated;

            /// <summary>
            /// Copies every field, so previousState is a separate object holding a full snapshot.
            /// </summary>
            public void CopyFrom(DragState other)
            {
                this.position = other.position;
                this.direction = other.direction;
                this.touchId = other.touchId;
                this.isPressed = other.isPressed;
                this.speed = other.speed;
                this.delta = other.delta;
                this.startPosition = other.startPosition;
                this.phase = other.phase;
                this.lastPosition = other.lastPosition;
                this.accumulated = other.accumulated;
                this.wasHandled = other.wasHandled;
                this.lastDirection = other.lastDirection;
            }
        }

        public enum DragAxis
        {
            Horizontal,
            Vertical
        }

        protected enum DragDirection
        {
            Negative = -1,
            Positive = 1,
            NegativeAlt = -1,
            PositiveAlt = 1
        }

        /// <summary>
        /// Each phase selects one hook in HandlePhase; None runs OnIdle.
        /// </summary>
        public enum DragPhase
        {
            None,
            Began,
            Moved,
            Ended,
            Cancelled
        }
    }
}
