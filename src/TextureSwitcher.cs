/*
 * Switches one texture property on the materials of every MaterialSwitcher on the same GameObject
 * to the texture picked by index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MaterialSwitcher))]
[ObfuscatorSkipMonoBehaviour]
public class TextureSwitcher : MonoBehaviour
{
	public void ApplyTexture(int idx)
	{
		if (this.MaterialSwitchers == null)
		{
			// Fetched lazily on the first call and kept for later calls.
			this.MaterialSwitchers = base.gameObject.GetComponents<MaterialSwitcher>();
		}
		if (idx < 0 || idx >= this.Textures.Count)
		{
			Utilities.AppGlobals.AssertFail("TextureSwitcher: invalid idx");
			return;
		}
		Texture texture = this.Textures[idx];
		if (this.OriginalTexture == texture)
		{
			return;
		}
		foreach (MaterialSwitcher materialSwitcher in this.MaterialSwitchers)
		{
			foreach (Material material in materialSwitcher.Materials)
			{
				// Only materials still showing the last applied texture are changed; materials set
				// to something else are left alone.
				if (material != null && material.HasProperty(this.PropertyName) && material.GetTexture(this.PropertyName) == this.OriginalTexture)
				{
					material.SetTexture(this.PropertyName, texture);
				}
			}
		}
		// Stores the new texture so it becomes the match for the next call.
		this.OriginalTexture = texture;
	}

	public string PropertyName = "_MainTex";

	public Texture OriginalTexture;

	public List<Texture> Textures;

	protected MaterialSwitcher[] MaterialSwitchers;
}
