using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Xml.Serialization;
using Utilities;

/// <summary>
/// Provides Customization for Materials in Sub-Objects
/// </summary>
[RequireComponent(typeof(MaterialSwitcher))]
[ObfuscatorSkipMonoBehaviour]
public abstract class DressCustomizer : MonoBehaviour
{
	/// <summary>
	/// Indexed by ColorblendTexture; indices 9 and 10 switch Dynamic Dress shaders to their
	/// no-pattern variants.
	/// </summary>
	public List<Texture2D> ColorblendTextures;
	protected Color primaryColor;
	protected Color secondaryColor;
	/// <summary>
	/// Kept even when out of range, so the getter returns the last value set, not the last value
	/// applied.
	/// </summary>
	protected int colorblendIndex;
	protected Texture2D defaultShirtTexture;
	protected string defaultShirtTextureId;
	protected MaterialSwitcher materialSwitcher;

	/// <summary>
	/// Sets the given color on the shader property with the given name.
	/// </summary>
	protected abstract void SetShaderColor(string name, Color value);

	/// <summary>
	/// Maps dress id to shirt texture asset name; filled in Awake only when a default shirt texture
	/// id is configured.
	/// </summary>
	protected Dictionary<int, string> shirtTextureIds = new Dictionary<int, string>();

	public Color Color0
	{
		get
		{
			return primaryColor;
		}
		set
		{
			primaryColor = value;
			// Stores first so SetShaderColor reads the new value through the getter.
			SetShaderColor("_Color", Color0);
		}
	}

	public Color Color1
	{
		get
		{
			return secondaryColor;
		}
		set
		{
			secondaryColor = value;
			SetShaderColor("_SecColor", Color1);
		}
	}

	public int ColorblendTexture
	{
		get
		{
			return colorblendIndex;
		}
		set
		{
			colorblendIndex = value;

			// An out-of-range index only logs; the shirt texture below is still updated.
			if (ColorblendTexture >= 0 && ColorblendTexture < ColorblendTextures.Count)
			{
				bool noTexture = false;
				// Indices 9 and 10 still assign their texture but select the no-pattern shader.
				if (ColorblendTexture >= 9 && ColorblendTexture <= 10)
					noTexture = true;

				SetTextureOnMaterials("_MainTex", ColorblendTextures[ColorblendTexture], noTexture);
			}
			else
			{
				AppGlobals.LogError("There is no ColorblendTexture with index " + ColorblendTexture, gameObject);
			}

			// no assets? done
			if (string.IsNullOrEmpty(defaultShirtTextureId))
			{
				return;
			}

			// same whole body texture for all custom dresses?
			if (defaultShirtTexture == null)
			{
				// Fetched once and cached; later calls reuse it unless the fetch returned null.
				defaultShirtTexture = AssetBundleManager.LoadAsset(null, defaultShirtTextureId, true) as Texture2D;

				// broken link in configuration?
				if (defaultShirtTexture == null)
				{
					return;
				}
			}

			// keep track of texture names for selected shirt, so we can switch between textures in-game
			Texture2D texture = defaultShirtTexture;
			string assetName = texture.name;

			// A dress with no entry keeps the default shirt texture and its asset name.
			if (shirtTextureIds.ContainsKey(colorblendIndex))
			{
				assetName = shirtTextureIds[colorblendIndex];
				texture = AssetBundleManager.LoadAsset(null, assetName, true) as Texture2D;
			}

			if (texture != null)
			{
				SetTextureOnMaterials("_ShirtTex", texture, false);
			}
			else
			{
				AppGlobals.LogError("Texture not found: " + assetName, null);
			}
		}
	}

	/// <summary>
	/// Sets the given texture as "diffuse" (_MainTex) on all materials.
	/// </summary>
	/// <param name="diffuse"></param>
	public void SetMainTexture(Texture2D diffuse)
	{
		// Touches every material, unlike SetTextureOnMaterials, which skips materials without the
		// property.
		for (int i = 0; i < materialSwitcher.Materials.Length; i++)
		{
			var material = materialSwitcher.Materials[i];
			material.SetTexture("_MainTex", diffuse);
		}
	}

	public void Awake()
	{
		var items = gameObject.GetComponents<MaterialSwitcher>();
		var switchers = new List<MaterialSwitcher>();
		if (items != null)
		{
			// Only a switcher whose fourth material slot is filled counts as holding the
			// customizer material, which MergeTextures reads at index 3.
			switchers.AddRange(items.Where(item => item.Materials != null && item.Materials.Length > 3 && item.Materials[3] != null));
		}
		// With more than one candidate, materialSwitcher stays null and MergeTextures returns
		// null.
		if (switchers.Count > 1)
		{
			AppGlobals.LogError("There is more than one MaterialSwitcher with a Customizer Material on this object!", gameObject);
		}
		else if (switchers.Count == 1)
		{
			materialSwitcher = switchers[0];
		}

		var edition = (XmlGameEdition)State.FetchOrCreate<GameArgumentsBase>().Edition;
		if (edition != null && edition.FreeAvatarItems != null)
		{
			defaultShirtTextureId = edition.FreeAvatarItems.DefaultShirtTextureId;

			// Without a default shirt texture id, the per-dress shirt table stays empty.
			if (string.IsNullOrEmpty(defaultShirtTextureId))
			{
				return;
			}

			foreach (XmlGameShirt xmlGameShirt in edition.FreeAvatarItems.Shirts)
			{
				// Dictionary.Add throws on a repeated DressId.
				shirtTextureIds.Add(xmlGameShirt.DressId, xmlGameShirt.TextureId);
			}
		}
	}

	/// <summary>
	/// Merges all component textures to a single texture.
	/// </summary>
	public Texture2D MergeTextures()
	{
		// null check
		if (materialSwitcher == null)
		{
			return null;
		}

		// get textures we'll work with
		var customizerMaterial = materialSwitcher.Materials[3];
		var colorTex0 = customizerMaterial.GetTexture("_MainTex") as Texture2D;
		var colorTexDetail = customizerMaterial.GetTexture("_ColorDetailTex") as Texture2D;
		var diffuseTexture = customizerMaterial.GetTexture("_ShirtTex") as Texture2D;
		if (colorTex0 == null || colorTexDetail == null || diffuseTexture == null)
		{
			AppGlobals.LogError("Cannot Merge() textures, at least one is missing", gameObject);
			return null;
		}
		int width = colorTex0.width;
		int height = colorTex0.height;

		// for debugging, ensure textures sizes match
		bool match = width == colorTexDetail.width && width == diffuseTexture.width
				&& height == colorTexDetail.height && height == diffuseTexture.height;
		// Only asserts; pixel arrays are indexed by the length of _MainTex, so a smaller texture
		// would overflow.
		AppGlobals.AssertWithMessage(match, GetType().Name + ": Textures do not have the same size.");

		// a bit special in that we are converting greyscale textures into color textures
		var pixels0 = colorTex0.GetPixels();
		var pixelsAlpha = colorTexDetail.GetPixels();
		var pixelsDiffuse = diffuseTexture.GetPixels();
		var newPixels = new Color[pixels0.Length];
		for (int i = 0; i < pixels0.Length; i++)
		{
			// Greyscale mask blend: a red value of 1 gives Color0, 0 gives Color1, 0.25 gives
			// 0.25*Color0 + 0.75*Color1.
			newPixels[i].r = pixels0[i].r * Color0.r + (1f - pixels0[i].r) * Color1.r;
			newPixels[i].g = pixels0[i].g * Color0.g + (1f - pixels0[i].g) * Color1.g;
			newPixels[i].b = pixels0[i].b * Color0.b + (1f - pixels0[i].b) * Color1.b;

			// Detail texture is painted over the tinted base by its own alpha.
			newPixels[i].r = pixelsAlpha[i].r * pixelsAlpha[i].a + newPixels[i].r * (1f - pixelsAlpha[i].a);
			newPixels[i].g = pixelsAlpha[i].g * pixelsAlpha[i].a + newPixels[i].g * (1f - pixelsAlpha[i].a);
			newPixels[i].b = pixelsAlpha[i].b * pixelsAlpha[i].a + newPixels[i].b * (1f - pixelsAlpha[i].a);

			// Shirt texture goes on top last, so where its alpha is 1 it fully hides the layers
			// below.
			newPixels[i].r = pixelsDiffuse[i].r * pixelsDiffuse[i].a + newPixels[i].r * (1f - pixelsDiffuse[i].a);
			newPixels[i].g = pixelsDiffuse[i].g * pixelsDiffuse[i].a + newPixels[i].g * (1f - pixelsDiffuse[i].a);
			newPixels[i].b = pixelsDiffuse[i].b * pixelsDiffuse[i].a + newPixels[i].b * (1f - pixelsDiffuse[i].a);

			// Output alpha comes from the greyscale mask, not from the overlays.
			newPixels[i].a = pixels0[i].a;
		}

		// that's all
		var merged = new Texture2D(width, height, TextureFormat.RGBA32, true);
		merged.SetPixels(newPixels);
		// Builds mipmaps and frees the CPU copy, so the result can no longer be read with
		// GetPixels.
		merged.Apply(true, true);
		SetMainTexture(merged);
		// The customizer material keeps its greyscale mask, which the next merge reads.
		customizerMaterial.SetTexture("_MainTex", colorTex0);
		return merged;
	}

	/// <summary>
	/// Sets the named texture on all materials that have it and switches dynamic dress shaders
	/// to their pattern or no-pattern variant.
	/// </summary>
	/// <param name="name"></param>
	/// <param name="val"></param>
	/// <param name="noTexture"></param>
	protected void SetTextureOnMaterials(string name, Texture val, bool noTexture)
	{
		if (materialSwitcher != null)
		{
			foreach (var material in materialSwitcher.Materials)
			{
				if (material.HasProperty(name))
				{
					material.SetTexture(name, val);
					string name_shader = material.shader.name;
					// Only Dynamic Dress shaders are swapped; other materials just get the
					// texture.
					if (name_shader.StartsWith("Dynamic Dress")) {
						string useShader;
						// The Ghost check must come first since its name also starts with "Dynamic
						// Dress".
						if (name_shader.StartsWith("Dynamic Dress Shader Ghost")) {
							useShader = "Dynamic Dress Shader Ghost";
							if (noTexture) {
								useShader = "Dynamic Dress Shader Ghost (no pattern)";
							}
							material.shader = Shader.Find(useShader);
						}
						else {
							useShader = "Dynamic Dress Shader";
							if (noTexture) {
								useShader = "Dynamic Dress Shader (no pattern)";
							}
							material.shader = Shader.Find(useShader);
						}
					}
				}
			}
		}
	}
}
