/*
 * Reads touch-screen input for skiing controls. TouchControlBase runs a per-frame tick, then
 * routes each current touch to OnTouchChanged, or to OnFingerReleased when the touch has ended or
 * been cancelled. TiltSteeringControl derives analog steering from the accelerometer's x axis,
 * scaled by a stored sensitivity, and forwards touches to its brake and tuck buttons.
 * DigitalSteeringControl maps touches on the two screen halves, and the arrow keys, to fixed
 * steering and throttle values. Each steering control persists one setting in the current
 * profile's Controls dictionary, and its SaveSettings reports whether the stored text changed.
 */
using System;
using UnityEngine;

namespace Game
{
    public class TouchControlBase : ICloneable
    {
        public string ControlKey;
        public string descShort;
        protected float touchRange;

        public TouchControlBase(string controlKey, string descShort)
        {
            // Height given to the touch areas built by the steering controls, taken from the
            // screen height at construction: a 1080-pixel-high screen gives 864.
            this.touchRange = Screen.height * 0.8f;
            this.ControlKey = controlKey;
            this.descShort = descShort;
        }

        public object Clone()
        {
            // A shallow copy, so reference fields are shared with the original.
            return base.MemberwiseClone();
        }

        protected virtual void OnFingerReleased(int fingerId)
        {
            // respond to TAP END events
        }

        public virtual void Update()
        {
            this.OnTick();
            this.DispatchTouches();
        }

        protected virtual void OnTick()
        {
        }

        protected virtual void DispatchTouches()
        {
            var touches = RootNode.TouchInputs;

            // A null touch array is skipped, so no touch hook runs that frame.
            if (touches != null)
            {
                for (var i = 0; i < touches.Length; i++)
                {
                    Touch touch = touches[i];
                    int fingerId = touch.fingerId;
                    if (touch.phase != UnityEngine.TouchPhase.Canceled && touch.phase != UnityEngine.TouchPhase.Ended)
                    {
                        this.OnTouchChanged(touch);
                    }
                    else
                    {
                        this.OnFingerReleased(fingerId);
                    }
                }
            }
        }

        protected virtual void OnTouchChanged(Touch touch)
        {
        }
    }

    public class TiltSteeringControl : ControlScheme
    {
        private const float MaxSensitivityScale = 4f;
        private const float MinSensitivityScale = 0.5f;
        /// <summary>
        /// These fields are static, so every instance shares one tilt offset and one sensitivity,
        /// and each construction rewrites adjustX.
        /// </summary>
        private static float adjustX;
        private static float sensitivityScale = 1;
        private static float sensitivity = 0.5f;

        public TiltSteeringControl(string controlKey, bool analog) : base(controlKey, (!analog) ? "TM" : "TA", analog)
        {
            float adjust = ((XmlGameUserConfig)State.FetchOrCreate<UserConfigManager>().Config).AdjustSensor;
            // The configured sensor offset is negated in LandscapeLeft and used as is in every
            // other orientation.
            if (UnityEngine.Screen.orientation == UnityEngine.ScreenOrientation.LandscapeLeft)
            {
                adjustX = adjust * -1f;
            }
            else
            {
                adjustX = adjust;
            }

            // With SingleButton set, BrakeButton covers the full width. Otherwise the screen is split
            // into left and right halves for BrakeButton and TuckButton.
            if (this.SingleButton)
            {
                BrakeButton.Area = new UnityEngine.Rect(0f, 0f, UnityEngine.Screen.width, this.touchRange);
            }
            else
            {
                BrakeButton.Area = new UnityEngine.Rect(0f, 0f, UnityEngine.Screen.width * 0.5f, this.touchRange);
                TuckButton.Area = new UnityEngine.Rect(UnityEngine.Screen.width * 0.5f, 0f, UnityEngine.Screen.width * 0.5f, this.touchRange);
            }
        }

        /// <summary>
        /// Maps 0..1 onto a scale in two pieces: 0 gives 0.5, 0.25 gives 0.75, 0.5 gives 1, 0.75
        /// gives 2.5 and 1 gives 4. Mathf.Lerp clamps its t, so values outside 0..1 stay at 0.5 or
        /// 4.
        /// </summary>
        public void SetSensitivity(float value)
        {
            TiltSteeringControl.sensitivity = value;
            if (value < 0.5f)
            {
                float t = value * 2f;
                TiltSteeringControl.sensitivityScale = UnityEngine.Mathf.Lerp(0.5f, 1f, t);
            }
            else
            {
                float t = (value - 0.5f) * 2f;
                TiltSteeringControl.sensitivityScale = UnityEngine.Mathf.Lerp(1f, 4f, t);
            }
        }

        public float GetSensitivity()
        {
            return TiltSteeringControl.sensitivity;
        }

        public override void Update()
        {
            // Cleared before base.Update runs this frame's touch pass.
            this.BrakeButton.isOnThisCycle = false;
            this.TuckButton.isOnThisCycle = false;

            // tap START, tap END
            base.Update();

            float tilt = UnityEngine.Input.acceleration.x + TiltSteeringControl.adjustX;

            // Readings within 0.0125 of zero count as level. Otherwise steering is tilt times 2
            // times the scale, clamped to -1..1: a tilt of 0.2 gives 0.4 at scale 1, and 1.6
            // clamped to 1 at scale 4.
            if (Math.Abs(tilt) < 0.0125f)
            {
                this.AnalogSteering = 0f;
            }
            else
            {
                this.AnalogSteering = tilt * 2f * TiltSteeringControl.sensitivityScale;                
                this.AnalogSteering = System.Math.Min(this.AnalogSteering, 1f);
                this.AnalogSteering = System.Math.Max(this.AnalogSteering, -1f);
            }
        }

        public override void LoadSettings()
        {
            base.LoadSettings();
            XmlDictionary<string> xmlDictionary = State.FetchOrCreate<ProfileManager>().CurrentProfile.Controls;
            string value;
            if (xmlDictionary.TryGetValue(this.ControlKey + "Sensitivity", out value))
            {
                // A missing key falls back to 0.5, which maps to a scale of 1.
                this.SetSensitivity(float.Parse(value));
            }
            else
            {
                this.SetSensitivity(0.5f);
            }
        }

        public override bool SaveSettings()
        {
            base.SaveSettings();
            XmlDictionary<string> xmlDictionary = State.FetchOrCreate<ProfileManager>().CurrentProfile.Controls;
            string value;
            bool result;
            if (xmlDictionary.TryGetValue(this.ControlKey + "Sensitivity", out value))
            {
                // Only the sensitivity key decides the result: true when the stored text differs
                // or is absent. The key is written either way.
                result = !value.Equals(this.GetSensitivity().ToString());
            }
            else
            {
                result = true;
            }
            xmlDictionary[this.ControlKey + "Sensitivity"] = this.GetSensitivity().ToString();
            return result;
        }

        protected override void OnFingerReleased(int fingerId)
        {
            // Every ended or cancelled finger is passed to both buttons, and every active touch
            // likewise in OnTouchChanged.
            this.BrakeButton.endForTilt(fingerId);
            this.TuckButton.endForTilt(fingerId);
        }

        protected override void OnTouchChanged(UnityEngine.Touch touch)
        {
            this.BrakeButton.startForTilt(touch);
            this.TuckButton.startForTilt(touch);
        }
    }

    public class DigitalSteeringControl : ControlScheme
    {
        private TouchButton leftButton;
        private TouchButton rightButton;
        /// <summary>
        /// Static, so all instances share one size; it is saved under a fixed key rather than one
        /// built from ControlKey.
        /// </summary>
        private static float buttonSize;

        /// <summary>
        /// Steering buttons on the left and the right half of the touch range.
        /// </summary>
        public DigitalSteeringControl(string controlKey) : base(controlKey, "D", false)
        {
            this.leftButton = new TouchButton("Left", new Rect(0f, 0f, Screen.width * 0.5f, this.touchRange));
            this.rightButton = new TouchButton("Right", new Rect(Screen.width * 0.5f, 0f, Screen.width * 0.5f, this.touchRange));
        }

        public TouchButton GetLeftButton()
        {
            return this.leftButton;
        }

        public TouchButton GetRightButton()
        {
            return this.rightButton;
        }

        protected override void OnFingerReleased(int fingerId)
        {
            base.OnFingerReleased(fingerId);
            this.rightButton.Release(fingerId);
            this.leftButton.Release(fingerId);
        }

        protected override void OnTouchChanged(UnityEngine.Touch touch)
        {
            base.OnTouchChanged(touch);
            // The left button wins when one touch hits both. A touch on neither leaves DigitalSteering
            // as it was.
            if (this.leftButton.Hold(touch))
            {
                this.DigitalSteering = -1f;
            }
            else
            {
                if (this.rightButton.Hold(touch))
                {
                    this.DigitalSteering = 1f;
                }
            }
        }

        public override bool SaveSettings()
        {
            base.SaveSettings();
            XmlDictionary<string> xmlDictionary = State.FetchOrCreate<ProfileManager>().CurrentProfile.Controls;
            string value;
            bool result;
            if (xmlDictionary.TryGetValue("DigitalButtonSize", out value))
            {
                result = !value.Equals(this.getButtonSize().ToString());
            }
            else
            {
                result = true;
            }
            xmlDictionary["DigitalButtonSize"] = this.getButtonSize().ToString();
            return result;
        }

        public float getButtonSize()
        {
            return DigitalSteeringControl.buttonSize;
        }

        public void setButtonSize(float size)
        {
            DigitalSteeringControl.buttonSize = size;
        }

        // keyboard controls
        public override void Update()
        {
            base.Update();
            // Keys are read after base.Update, so a held arrow overrides the touch result for that
            // frame. Down beats Up and Right beats Left; with no key held, Throttle and
            // DigitalSteering keep whatever value they already had.
            if (Input.GetKey(KeyCode.DownArrow))
            {
                this.Throttle = -1f;
            }
            else
            {
                if (Input.GetKey(KeyCode.UpArrow))
                {
                    this.Throttle = 1f;
                }
            }
            if (Input.GetKey(KeyCode.RightArrow))
            {
                this.DigitalSteering = 1f;
            }
            else
            {
                if (Input.GetKey(KeyCode.LeftArrow))
                {
                    this.DigitalSteering = -1f;
                }
            }
        }
    }
}
