using UnityEngine;

namespace Game
{
	/// <summary>
	/// An overlay of scene objects over the race (the HUD's input view): Update runs it each frame,
	/// false while it has nothing to show; A resets it. Faded-out objects are switched off.
	/// </summary>
	public class FadingOverlay
	{
		/// <summary>
		/// How much of the fade one frame does.
		/// </summary>
		protected float fadeOutStep = 0.05f;

		/// <summary>
		/// The frame's time, in seconds.
		/// </summary>
		protected float MD;

		public virtual void A()
		{
		}

		public virtual bool Update()
		{
			this.MD = Time.deltaTime;
			return true;
		}

		/// <summary>
		/// Fades the object out.
		/// </summary>
		protected void A(GameObject element)
		{
			if (element != null)
			{
				element.SetActive(false);
			}
		}
	}
}
