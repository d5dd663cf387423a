/*
 * Spins an image as a busy indicator, one full turn every 0.75 seconds of app time. The image's
 * visibility is the running state. Start shows the image and resets the timing, Update advances
 * the angle, and Stop hides it.
 */
using System;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using Utilities;

#region Type: ImageRotator

namespace DragInput
{
	public class ImageRotator
	{
		private const float SecondsPerTurn = 0.75f;

		private const float DegreesPerTurn = 360f;

		public Image Image;

		private float lastTime;

		private float progress;

		public ImageRotator(Image image)
		{
			this.Image = image;
			if (this.Image != null)
			{
				this.Image.IsVisible = false;
			}
		}

		public bool IsRunning
		{
			get
			{
				return this.Image != null && this.Image.IsVisible;
			}
		}

		public void Start()
		{
			// -1 marks "no timestamp yet", so the first Update after Start counts zero elapsed
			// time.
			this.lastTime = -1f;
			this.progress = 0f;
			if (this.Image != null)
			{
				this.Image.IsVisible = true;
			}
		}

		public void Stop()
		{
			if (this.Image != null)
			{
				this.Image.IsVisible = false;
			}
		}

		public void Update()
		{
			if (this.Image != null && this.Image.IsVisible)
			{
				if (this.lastTime < 0f)
				{
					this.lastTime = AppGlobals.AppTimeSeconds();
				}

				float elapsed = AppGlobals.AppTimeSeconds() - this.lastTime;
				this.lastTime = AppGlobals.AppTimeSeconds();
				// Progress is a fraction of a turn: 0.3 s elapsed adds 0.3 / 0.75 = 0.4.
				float next = this.progress + elapsed / SecondsPerTurn;
				this.progress = Mathf.Clamp(next, -1f, 1f);
				// On reaching a full turn, progress drops to 0 and any overshoot is lost: 0.9 plus
				// 0.2 clamps to 1 and becomes 0.
				if (this.progress == -1f || this.progress == 1f)
				{
					this.progress = 0f;
				}

				this.Image.SetRotation(this.progress * DegreesPerTurn, true);
			}
		}
	}
}

#endregion
