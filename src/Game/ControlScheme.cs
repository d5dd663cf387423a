using UnityEngine;

namespace Game
{
	/// <summary>
	/// A steering scheme: what the player does this frame as throttle (Throttle, or the touch buttons
	/// BrakeButton and TuckButton: brake on the left, tuck on the right; with SingleButton one full-width
	/// brake button and tuck otherwise), analog steering and digital steering, each -1..1.
	/// </summary>
	public class ControlScheme : TouchControlBase
	{
		public bool SingleButton;
		public TouchButton BrakeButton = new TouchButton("Brake", default(Rect));
		public TouchButton TuckButton = new TouchButton("Tuck", default(Rect));
		public float AnalogSteering;
		public float DigitalSteering;
		public float Throttle;

		public ControlScheme(string controlKey, string descShort, bool singleButton) : base(controlKey, descShort)
		{
			this.SingleButton = singleButton;
		}

		/// <summary>
		/// The values are cleared, then this frame's touches set them.
		/// </summary>
		public override void Update()
		{
			this.AnalogSteering = 0f;
			this.DigitalSteering = 0f;
			this.Throttle = 0f;
			base.Update();
		}

		/// <summary>
		/// Loads the scheme's settings from the profile.
		/// </summary>
		public virtual void LoadSettings()
		{
		}

		/// <summary>
		/// Saves the scheme's settings to the profile; true when they changed.
		/// </summary>
		public virtual bool SaveSettings()
		{
			return false;
		}

		/// <summary>
		/// Throttle: -1 brake, 1 tuck.
		/// </summary>
		public float GetThrottle()
		{
			if (this.Throttle != 0f)
			{
				return this.Throttle;
			}
			if (this.SingleButton)
			{
				return this.BrakeButton.IsHeld() ? -1f : 1f;
			}
			return this.BrakeButton.IsHeld() ? -1f : (this.TuckButton.IsHeld() ? 1f : 0f);
		}

		/// <summary>
		/// Analog steering.
		/// </summary>
		public float GetAnalogSteering()
		{
			return this.AnalogSteering;
		}

		/// <summary>
		/// Digital steering.
		/// </summary>
		public float GetDigitalSteering()
		{
			return this.DigitalSteering;
		}

		/// <summary>
		/// Jump pressure: both buttons held.
		/// </summary>
		public float getJump()
		{
			return this.BrakeButton.IsHeld() && this.TuckButton.IsHeld() ? 1f : 0f;
		}
	}
}
