using UnityEngine;

namespace Game
{
	/// <summary>
	/// The input view of a live race, from the HUD's scene objects: the brake and throttle hints
	/// (MP "InputBrake", Mr "InputThrottle") with their images (Ms "Brake", MV "Throttle").
	/// </summary>
	public class ScreenElement : FadingOverlay
	{
		protected GameObject MP;

		protected GameObject Mr;

		protected GameObject Ms;

		protected GameObject MV;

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
			this.MP = GameObject.Find("InputBrake");
			this.Mr = GameObject.Find("InputThrottle");
			this.Ms = GameObject.Find("Brake");
			this.MV = GameObject.Find("Throttle");
		}

		/// <summary>
		/// Hides the hints.
		/// </summary>
		public override void A()
		{
			base.A(this.MP);
			base.A(this.Mr);
		}

		public override bool Update()
		{
			base.Update();
			return this.MP != null;
		}
	}
}
