/*
 * Fades a control and all of its descendants toward a target alpha, then calls a completion
 * callback. The sequence runs in three phases in order: an optional start delay, a linear fade,
 * and an optional hold. The first two phases are driven by CountdownTimer instances. Start must be
 * called first, and then Update once per frame with Unity's Time.deltaTime. The fade rate is fixed
 * when the tween is constructed.
 */
using System;
using UnityEngine;

namespace Racing {
  public class ControlTween {
    public float TargetValue;
    public System.Action OnComplete;
    public Magic.Gui.Unity.Controls.Control Control;
    public float Duration;
    public float HoldTime;
    public float StartDelay;
    private float speed;
    private bool isFading;
    private bool isRunning;
    private DragInput.CountdownTimer holdTimer;
    private DragInput.CountdownTimer delayTimer;

    public ControlTween(Magic.Gui.Unity.Controls.Control control, float duration, float targetValue, System.Action onComplete, float startDelay = 0, float holdTime = 0) {
      this.StartDelay = startDelay;
      this.HoldTime = holdTime;
      this.Control = control;
      this.Duration = duration;
      this.TargetValue = targetValue;
      this.OnComplete = onComplete;
      // Only the delay timer exists up front. The hold timer is created once the fade reaches its
      // target.
      this.delayTimer = new DragInput.CountdownTimer(this.StartDelay, new System.Action(this.OnDelayFinished));
      float current = this.Control.Color.a;
      float difference = this.TargetValue - current;
      // The rate comes from the control's alpha at construction, not at Start. For example, alpha
      // 1, target 0 and duration 0.5 give a speed of -2 per second.
      this.speed = difference / this.Duration;
    }

    public bool IsRunning {
      get {
        return this.isRunning;
      }
    }

    public void Start() {
      this.isRunning = true;
      this.delayTimer.Start();
    }

    public void Update() {
      if (!this.isRunning) {
        return;
      }
      // The delay timer becomes null when it fires, so after the delay this branch is skipped.
      if (this.delayTimer != null) {
        this.delayTimer.Update(Time.deltaTime);
      }
      if (this.isFading) {
        float step = this.speed * Time.deltaTime;
        this.SetAlpha(this.Control, this.Control.Color.a + step);
        // Only the root control's alpha is checked. Overshoot is snapped to the exact target, and
        // a zero speed finishes at once.
        bool reachedFromAbove = (this.speed < 0f) && this.Control.Color.a <= this.TargetValue;
        bool reachedFromBelow = (this.speed > 0f) && this.Control.Color.a >= this.TargetValue;
        bool notMoving = !(this.speed < 0f) && !(this.speed > 0f);
        if (reachedFromAbove || reachedFromBelow || notMoving) {
          // The snap writes to the root alone, so descendants keep the last stepped value.
          this.Control.Color.a = this.TargetValue;
          this.isFading = false;
          this.holdTimer = new DragInput.CountdownTimer(this.HoldTime, new System.Action(this.OnHoldFinished));
          this.holdTimer.Start();
          // Returning here means the new hold timer is first advanced on the next frame.
          return;
        }
      }
      if (this.holdTimer != null) {
        this.holdTimer.Update(Time.deltaTime);
      }
    }

    private void OnHoldFinished() {
      this.holdTimer = null;
      this.isRunning = false;
      if (this.OnComplete != null) {
        this.OnComplete();
      }
    }

    private void OnDelayFinished() {
      this.isFading = true;
      this.delayTimer = null;
    }

    private void SetAlpha(Magic.Gui.Unity.Controls.Control control, float alpha) {
      control.Color.a = alpha;
      // The alpha is applied to every descendant recursively. All of them get the same value, not
      // a value relative to their own.
      for (int index = 0; index < control.GetSubviews().Count; index++) {
        this.SetAlpha(control.GetSubviews()[index], alpha);
      }
    }
  }
}
