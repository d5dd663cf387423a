using UnityEngine;

namespace Game
{
	/// <summary>
	/// The input view of a live race, from the HUD's scene objects: the brake and throttle hints
	/// ("InputBrake", "InputThrottle") with their images ("Brake", "Throttle").
	/// </summary>
	public class ScreenElement : FadingOverlay
	{
		protected GameObject inputBrake;

		protected GameObject inputThrottle;

		protected GameObject imageBrake;

		protected GameObject imageThrottle;

		public ScreenElement(ControlScheme controlScheme)
		{
			// The hints are found by name, which finds only active objects: the "Input" tree of the
			// HUD is switched on first.
			GameObject hud = GameObject.Find("Hud");
			Transform input = hud != null ? hud.transform.Find("Input") : null;
			if (input != null)
			{
				Utilities.AppGlobals.SetActiveRecursive(input.gameObject, true);
			}
			this.inputBrake = GameObject.Find("InputBrake");
			this.inputThrottle = GameObject.Find("InputThrottle");
			this.imageBrake = GameObject.Find("Brake");
			this.imageThrottle = GameObject.Find("Throttle");
		}

		/// <summary>
		/// Hides the hints.
		/// </summary>
		public override void Reset()
		{
			base.Hide(this.inputBrake);
			base.Hide(this.inputThrottle);
		}

		public override bool Update()
		{
			base.Update();
			return this.inputBrake != null;
		}
	}
}
