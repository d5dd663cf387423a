using System;
using System.Collections.Generic;
using UnityEngine;

namespace CustomAvatar
{
	/// <summary>
	/// A decal baked into one of the avatar's textures: one picture per variant of its feature,
	/// placed at Left/Top (pixels from the bottom left) of AffectedTexture.
	/// </summary>
	[Serializable]
	[ObfuscatorSkipFields]
	[ObfuscatorSkipTypeName]
	public class TexturePatch
	{
		public List<Texture2D> Variations = new List<Texture2D>();

		public Texture2D AffectedTexture;

		public int Left;

		public int Top;

		public TextureBaker.BlendMode BlendType;

		/// <summary>
		/// True if the patch uses the texture (as its target or as a picture).
		/// </summary>
		public bool UsesTexture(Texture2D texture)
		{
			return AffectedTexture == texture || Variations.Contains(texture);
		}
	}
}
