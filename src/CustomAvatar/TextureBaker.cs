using System;
using UnityEngine;

namespace CustomAvatar
{
	/// <summary>
	/// Bakes decals into a texture: Start takes the clean pixels, ApplyPatch lays each decal on,
	/// Finish(true) writes the result into the texture.
	/// </summary>
	[Serializable]
	public class TextureBaker
	{
		public enum BlendMode
		{
			AlphaBlend,
			Replace
		}

		private Texture2D target;

		private Color[] pixels;

		public TextureBaker(Texture2D target)
		{
			this.target = target;
		}

		/// <summary>
		/// Starts a bake from the clean source's pixels (or the target's own when there is none).
		/// </summary>
		public void Start(Texture2D cleanSource)
		{
			pixels = (cleanSource ?? target).GetPixels();
		}

		public void ApplyPatch(Texture2D patch, int left, int top, BlendMode blend)
		{
			Color[] patchPixels = patch.GetPixels();
			for (int y = 0; y < patch.height; y++)
			{
				for (int x = 0; x < patch.width; x++)
				{
					int tx = left + x;
					int ty = top + y;
					if (tx < 0 || ty < 0 || tx >= target.width || ty >= target.height)
					{
						continue;
					}
					Color over = patchPixels[y * patch.width + x];
					int index = ty * target.width + tx;
					pixels[index] = blend == BlendMode.Replace ? over : over * over.a + pixels[index] * (1f - over.a);
				}
			}
		}

		/// <summary>
		/// Writes the bake into the target; nothing if no bake was started.
		/// </summary>
		public void Finish(bool apply)
		{
			if (pixels == null)
			{
				return;
			}
			target.SetPixels(pixels);
			if (apply)
			{
				target.Apply();
			}
			pixels = null;
		}
	}
}
