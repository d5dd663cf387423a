using Game;
using UnityEngine;

namespace h
{
	/// <summary>
	/// The on-screen pad scheme: a touch on the left half steers by its distance from that half's
	/// centre (full lock at a quarter screen width); the right half is the throttle, one button
	/// (brake) with auto or brake/tuck halves without.
	/// </summary>
	public class PadSteeringControl : ControlScheme
	{
		private readonly Rect pad;

		public PadSteeringControl(string controlKey, bool auto) : base(controlKey, auto ? "PA" : "PM", auto)
		{
			float half = Screen.width * 0.5f;
			this.pad = new Rect(0f, 0f, half, this.touchRange);
			if (auto)
			{
				this.BrakeButton.Area = new Rect(half, 0f, half, this.touchRange);
			}
			else
			{
				this.BrakeButton.Area = new Rect(half, 0f, half * 0.5f, this.touchRange);
				this.TuckButton.Area = new Rect(half * 1.5f, 0f, half * 0.5f, this.touchRange);
			}
		}

		protected override void OnTouchChanged(Touch touch)
		{
			if (this.pad.Contains(touch.position))
			{
				this.AnalogSteering = Mathf.Clamp((touch.position.x - (this.pad.x + this.pad.width * 0.5f)) / (Screen.width * 0.25f), -1f, 1f);
				return;
			}
			this.BrakeButton.startForTilt(touch);
			this.TuckButton.startForTilt(touch);
		}

		protected override void OnFingerReleased(int fingerId)
		{
			this.BrakeButton.endForTilt(fingerId);
			this.TuckButton.endForTilt(fingerId);
		}
	}
}
