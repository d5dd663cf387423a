using System.Collections.Generic;
using UnityEngine;

namespace Game
{
	/// <summary>
	/// An overlay of scene objects over the race (the HUD's input view): Update runs it each frame,
	/// false while it has nothing to show; Reset resets it. Faded-out objects are switched off.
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
		protected float frameTime;

		public virtual void Reset()
		{
		}

		public virtual bool Update()
		{
			this.frameTime = Time.deltaTime;
			foreach (GUIElement element in new List<GUIElement>(this.fadeTargets.Keys))
			{
				float alpha = Alpha(element);
				float target = this.fadeTargets[element];
				alpha = alpha < target ? Mathf.Min(alpha + this.fadeOutStep, target) : Mathf.Max(alpha - this.fadeOutStep, target);
				SetAlpha(element, alpha);
				if (alpha == target)
				{
					this.fadeTargets.Remove(element);
				}
			}
			return true;
		}

		/// <summary>
		/// Switches the object off at once.
		/// </summary>
		protected void Hide(GameObject element)
		{
			if (element != null)
			{
				element.SetActive(false);
			}
		}
	
		/// <summary>
		/// The GUI elements that fade, with the alpha each fades in to.
		/// </summary>
		protected readonly Dictionary<GUIElement, float> FadeRegistry = new Dictionary<GUIElement, float>();

		/// <summary>
		/// The alpha each fading element is on its way to, a fade step a frame.
		/// </summary>
		private readonly Dictionary<GUIElement, float> fadeTargets = new Dictionary<GUIElement, float>();

		/// <summary>
		/// Fades every element from one share of its alpha to another.
		/// </summary>
		public virtual void FadeAll(float from, float to)
		{
			foreach (GUIElement element in new List<GUIElement>(this.FadeRegistry.Keys))
			{
				this.Fade(element, from, to);
			}
		}

		protected void Fade(GUIElement element, float from, float to)
		{
			SetAlpha(element, from * this.FadeRegistry[element]);
			this.fadeTargets[element] = to * this.FadeRegistry[element];
		}

		/// <summary>
		/// Fades the element in.
		/// </summary>
		protected void FadeIn(GUIElement element)
		{
			this.fadeTargets[element] = this.FadeRegistry[element];
		}

		/// <summary>
		/// Fades the element out.
		/// </summary>
		protected void FadeOut(GUIElement element)
		{
			this.fadeTargets[element] = 0f;
		}

		private static float Alpha(GUIElement element)
		{
			GUITexture texture = element as GUITexture;
			return texture != null ? texture.color.a : ((GUIText)element).material.color.a;
		}

		private static void SetAlpha(GUIElement element, float alpha)
		{
			GUITexture texture = element as GUITexture;
			if (texture != null)
			{
				texture.color.a = alpha;
				return;
			}
			Material material = ((GUIText)element).material;
			Color color = material.color;
			color.a = alpha;
			material.color = color;
		}
	}
}
