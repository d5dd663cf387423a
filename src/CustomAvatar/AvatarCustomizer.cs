/*
 * Turns an avatar appearance into what the renderer shows. Each feature's variant is chosen,
 * starting numbers are set, and texture and colour switchers are applied. Texture patches are
 * baked onto per-appearance copies of shared textures. TexturePairKeys holds the shared source
 * textures and TexturePairValues the copies at the same indexes. reusedTextures and
 * TextureBakeries follow that same indexing, so every edit to the pair lists has to keep them
 * aligned. Copies live in a static TextureCache shared by all customizers and are found by
 * appearance text plus transform path. A copy that is found again is not baked a second time.
 * CollectSwitchers must fill each feature's switcher arrays before ApplyAppearance runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Appearance;
using Cameras;
using CustomAvatar;
using Caching;
using Utilities;
using UnityEngine;

#region Type: AvatarFeature

namespace CustomAvatar
{
	/// <summary>
	/// One customizable part of the avatar. EconomyId, TheOneDescriptiveColor and each patch's
	/// Variations are parallel lists indexed by variant, and the methods below grow or shrink them
	/// together.
	/// </summary>
	[Serializable]
	[ObfuscatorSkipFields]
	[ObfuscatorSkipTypeName]
	public class AvatarFeature
	{
		public FeatureId Id;
		public List<string> EconomyId;
		public List<Color> TheOneDescriptiveColor;

		public List<TexturePatch> Patches;

		[HideInInspector]
		public bool Editor_FeatureClosed;

		private int variantIndex;

		public AvatarFeatureTextureSwitcher[] TextureSwitchers;

		public ColorSwitcher[] ColorSwitchers;

		/// <summary>
		/// Starts true so a new feature is applied at least once; only ApplySwitchers clears it.
		/// </summary>
		internal bool isDirty = true;

		public AvatarFeature()
		{
			if (EconomyId == null)
			{
				EconomyId = new List<string>();
			}

			if (TheOneDescriptiveColor == null)
			{
				TheOneDescriptiveColor = new List<Color>();
			}

			if (Patches == null)
			{
				Patches = new List<TexturePatch>();
			}
		}

		/// <summary>
		/// Clamped into the available variants: with 3 variants, setting 7 stores 2 and setting -1
		/// stores 0. Only a real change marks the feature dirty.
		/// </summary>
		public int VariantIndex
		{
			get
			{
				return this.variantIndex;
			}
			set
			{
				value = Mathf.Clamp(value, 0, this.VariantCount - 1);
				if (this.variantIndex != value)
				{
					this.variantIndex = value;
					this.isDirty = true;
				}
			}
		}

		/// <summary>
		/// Sticky: once dirty, assigning false does nothing and true stays until ApplySwitchers
		/// resets the field.
		/// </summary>
		public bool IsDirty
		{
			get
			{
				return this.isDirty;
			}
			set
			{
				this.isDirty = ((!this.isDirty) ? value : true);
			}
		}

		/// <summary>
		/// The first texture switcher's texture count wins when it exists; otherwise the EconomyId
		/// count stands in.
		/// </summary>
		public int VariantCount
		{
			get
			{
				return (this.TextureSwitchers == null || this.TextureSwitchers.Length <= 0 || this.TextureSwitchers[0].Textures == null) ? this.EconomyId.Count : this.TextureSwitchers[0].Textures.Count;
			}
		}

		/// <summary>
		/// The new patch gets one empty slot per variant, so indexing it with VariantIndex during a
		/// bake stays in range.
		/// </summary>
		public TexturePatch AddPatch()
		{
			var texturePatch = new TexturePatch();
			while (texturePatch.Variations.Count < this.VariantCount)
			{
				texturePatch.Variations.Add(null);
			}

			this.Patches.Add(texturePatch);
			return texturePatch;
		}

		public void RemovePatch(TexturePatch patch)
		{
			int index = this.Patches.IndexOf(patch);
			// A removed patch changes the bake, whichever variant is selected.
			if (index >= 0)
			{
				this.isDirty = true;
			}

			if (index >= 0)
			{
				this.Patches.RemoveAt(index);
			}
		}

		/// <summary>
		/// First grows every parallel list so index variation exists in all of them; a null patch
		/// only grows the lists.
		/// </summary>
		public void SetPatchVariation(TexturePatch patch, int variation, Texture2D texture)
		{
			while (this.EconomyId.Count <= variation)
			{
				this.EconomyId.Add(null);
			}

			while (this.TheOneDescriptiveColor.Count <= variation)
			{
				this.TheOneDescriptiveColor.Add(Color.white);
			}

			foreach (TexturePatch current in this.Patches)
			{
				while (current.Variations.Count <= variation)
				{
					current.Variations.Add(null);
				}
			}

			if (patch != null)
			{
				patch.Variations[variation] = texture;
			}

			this.isDirty = true;
		}

		/// <summary>
		/// Removes the same index from every parallel list to keep them aligned; an index past any
		/// list's end throws from List.RemoveAt.
		/// </summary>
		public void RemoveVariation(int variation)
		{
			foreach (var current in this.Patches)
			{
				current.Variations.RemoveAt(variation);
			}

			this.EconomyId.RemoveAt(variation);
			this.TheOneDescriptiveColor.RemoveAt(variation);
			this.isDirty = true;
		}

		/// <summary>
		/// Expects CollectSwitchers to have filled both switcher arrays. With applyTextures false,
		/// only colour switchers run, which is what ReapplyAppearance uses.
		/// </summary>
		internal void ApplySwitchers(bool applyTextures)
		{
			if (applyTextures)
			{
				foreach (var textureSwitcher in this.TextureSwitchers)
				{
					textureSwitcher.ApplyVariant(this.variantIndex);
				}
			}

			foreach (var colorSwitcher in this.ColorSwitchers)
			{
				colorSwitcher.ApplyVariant(this.variantIndex);
			}

			this.isDirty = false;
		}

		/// <summary>
		/// Same padding as SetPatchVariation, up to a count rather than an index, but it does not
		/// mark the feature dirty.
		/// </summary>
		public void EnsureVariationCount(int count)
		{
			while (this.EconomyId.Count < count)
			{
				this.EconomyId.Add(null);
			}

			while (this.TheOneDescriptiveColor.Count < count)
			{
				this.TheOneDescriptiveColor.Add(Color.white);
			}

			foreach (var current in this.Patches)
			{
				while (current.Variations.Count < count)
				{
					current.Variations.Add(null);
				}
			}
		}
	}
}

#endregion

#region Type: AvatarCustomizer

namespace CustomAvatar
{
	[Serializable]
	[ObfuscatorSkipMonoBehaviour]
	public class AvatarCustomizer : MonoBehaviour
	{
		/// <summary>
		/// Static, so copies are shared across every customizer; each instance pins the cache and
		/// registers itself as a user of its entries.
		/// </summary>
		private static TextureCache textureCache = new TextureCache();
		private bool applySwitcherTextures = true;

		public List<AvatarFeature> AvatarFeatures;

		/// <summary>
		/// Per pair index, true when the copy came out of the cache already baked; ApplyAppearance
		/// skips baking those and then resets every flag.
		/// </summary>
		private bool[] reusedTextures;

		public List<Shader> PossibleShaders;

		public List<string> PossibleTextureIds;

		public List<Texture2D> TexturePairKeys;

		public List<Texture2D> TexturePairValues;

		public List<TextureBaker> TextureBakeries;

		private List<CacheEntry> cacheEntries = new List<CacheEntry>();

		private bool texturesInitialized;

		public const float BRIGHTNESS_MIN = 0.098f;

		public const float BRIGHTNESS_MAX = 0.745f;

		/// <summary>
		/// Creates any list that is still null. It also clears the initial dirty flag of a
		/// starting-number feature if one is present already, so the number is written only once
		/// something marks that feature dirty.
		/// </summary>
		public AvatarCustomizer()
		{
			if (AvatarFeatures == null)
			{
				AvatarFeatures = new List<AvatarFeature>();
			}

			if (TexturePairKeys == null)
			{
				TexturePairKeys = new List<Texture2D>();
			}

			if (TexturePairValues == null)
			{
				TexturePairValues = new List<Texture2D>();
			}

			if (TextureBakeries == null)
			{
				TextureBakeries = new List<TextureBaker>();
			}

			if (PossibleShaders == null)
			{
				PossibleShaders = new List<Shader>();
			}

			if (PossibleTextureIds == null)
			{
				PossibleTextureIds = new List<string>();
			}

			var avatarFeature = this.FindFeature(FeatureId.StartingNumber);
			if (avatarFeature != null)
			{
				avatarFeature.isDirty = false;
			}
		}

		/// <summary>
		/// Runs once per instance. It finds every material under this object whose texture slot
		/// holds a key or a copy, makes or fetches the copies, and points those materials at them.
		/// </summary>
		public void UpdateMaterialTextures(AvatarAppearance appearance)
		{
			if (this.texturesInitialized)
			{
				return;
			}

			this.texturesInitialized = true;
			textureCache.Pin(this);
			var materials = new List<Material>();
			var textureIds = new List<string>();
			var pairIndices = new List<int>();
			foreach (var materialSwitcher in base.gameObject.GetComponentsInChildren<MaterialSwitcher>(true))
			{
				foreach (var material in materialSwitcher.Materials)
				{
					// PossibleShaders and PossibleTextureIds are index-aligned: shader i is
					// matched by name and its texture slot is PossibleTextureIds[i].
					for (int i = 0; i < this.PossibleShaders.Count; i++)
					{
						var shader = this.PossibleShaders[i];
						var textureId = this.PossibleTextureIds[i];
						if (material != null && material.shader.name == shader.name)
						{
							var texture = material.GetTexture(textureId);
							if (texture && texture is Texture2D)
							{
								var materialTexture = (Texture2D)texture;
								int pairIndex = this.TexturePairKeys.IndexOf(materialTexture);
								if (pairIndex >= 0)
								{
									// A material is recorded only once, for the first shader and
									// slot that matched, so it gets a single texture swap.
									if (materials.IndexOf(material) < 0)
									{
										materials.Add(material);
										textureIds.Add(textureId);
										pairIndices.Add(pairIndex);
									}
								}
								else
								{
									// A slot that already holds a copy from an earlier run is also
									// accepted; its pair index is taken from the values list.
									pairIndex = this.TexturePairValues.IndexOf(materialTexture);
									if (pairIndex >= 0 && materials.IndexOf(material) < 0)
									{
										materials.Add(material);
										textureIds.Add(textureId);
										pairIndices.Add(pairIndex);
									}
								}
							}
						}
					}
				}
			}

			// Values are rebuilt from the keys in key order, one entry each, with null for a null
			// key, so every index still matches its key.
			this.TexturePairValues.Clear();
			this.reusedTextures = new bool[this.TexturePairKeys.Count];
			// The key is appearance text, then the transform path, then the key name. Two avatars
			// with the same look at the same path therefore share one copy, and a null appearance
			// formats as an empty string.
			var keyPrefix = string.Format("{0}-{1}-", appearance, AppGlobals.GetTransformPath(base.gameObject.transform));
			int keyIndex = 0;
			foreach (var key in this.TexturePairKeys)
			{
				if (key)
				{
					string cacheKey = keyPrefix + key.name;
					var entry = textureCache.Find(cacheKey);
					if (entry == null)
					{
						// A cache miss yields a fresh mipmapped copy with the key's size, format,
						// filter, wrap and pixels, which patches then bake into.
						var copy = new Texture2D(key.width, key.height, key.format, true);
						copy.filterMode = key.filterMode;
						copy.wrapMode = key.wrapMode;
						copy.SetPixels32(key.GetPixels32());
						copy.Apply();
						entry = textureCache.GetOrCreate(cacheKey, copy);
					}
					else
					{
						this.reusedTextures[keyIndex] = true;
					}

					// The entry records this customizer as a user and the entry is kept, so
					// OnDestroy can release exactly what it took.
					entry.AddUser(this);
					this.cacheEntries.Add(entry);
					this.TexturePairValues.Add(entry.Texture);
				}
				else
				{
					this.TexturePairValues.Add(null);
				}

				keyIndex++;
			}

			for (int j = 0; j < materials.Count; j++)
			{
				materials[j].SetTexture(textureIds[j], this.TexturePairValues[pairIndices[j]]);
			}
		}

		public void ApplyAppearance(AvatarAppearance appearance)
		{
			// Nothing to do unless some feature changed since the last apply; a reapply always
			// rebakes.
			if (this.applySwitcherTextures && !this.AvatarFeatures.Any(feature => feature.IsDirty))
			{
				return;
			}

			// Includes inactive children, so hidden starting-number displays are updated as well.
			SkierStartingNumber[] startingNumbers = base.gameObject.GetComponentsInChildren<SkierStartingNumber>(true);
			AvatarFeature startingNumberFeature = this.FindFeature(CustomAvatar.FeatureId.StartingNumber);
			if (appearance != null)
			{
				// Variant indices are set first; setting them is what marks features dirty for the
				// bake below.
				this.ApplyFeatureVariants(appearance);
				// The starting number is written only when its feature is dirty.
				// ApplyFeatureVariants never touches that feature, so its flag comes from
				// elsewhere.
				if (startingNumberFeature != null && startingNumberFeature.IsDirty)
				{
					foreach (var startingNumber in startingNumbers)
					{
						startingNumber.Number = appearance.StartingNumber;
					}
				}
			}
			else
			{
				AppGlobals.AssertWithMessage(startingNumberFeature == null || !startingNumberFeature.IsDirty, "Dirty starting number and no appearance passed to the AvatarCustomizer!!!");
			}

			this.UpdateMaterialTextures(appearance);
			foreach (var startingNumber in startingNumbers)
			{
				startingNumber.ShowNumber();
			}

			// Bakers are created once, while the list is empty, one per value in order, so baker
			// index equals pair index.
			if (this.TextureBakeries.Count == 0)
			{
				foreach (var value in this.TexturePairValues)
				{
					this.TextureBakeries.Add(new TextureBaker(value));
				}
			}

			// Per pair, whether Start has been called in this apply; each target is started at
			// most once and every later patch layers on top.
			var started = new bool[this.TextureBakeries.Count];
			foreach (var feature in this.AvatarFeatures)
			{
				// Switchers run for every feature, dirty or not, and each call clears that
				// feature's dirty flag.
				feature.ApplySwitchers(this.applySwitcherTextures);
				int variantIndex = feature.VariantIndex;
				foreach (var patch in feature.Patches)
				{
					int pairIndex = this.TexturePairKeys.IndexOf(patch.AffectedTexture);
					if (pairIndex >= 0)
					{
						// A copy reused from the cache already holds baked pixels, so it is left
						// alone.
						if (!this.reusedTextures[pairIndex])
						{
							var target = this.TexturePairValues[pairIndex];
							// Relies on each patch having a slot for the current variant, which
							// EnsureVariationCount and AddPatch provide; an empty slot just skips
							// that patch.
							var variation = patch.Variations[variantIndex];
							var baker = this.TextureBakeries[pairIndex];
							if (target != null && variation != null)
							{
								if (!started[pairIndex])
								{
									var key = this.TexturePairKeys[pairIndex];
									// The key is passed as the base to start from; patches then
									// apply in feature order, then patch order.
									baker.Start((key != null && target != null) ? key : null);
									started[pairIndex] = true;
								}

								baker.ApplyPatch(variation, patch.Left, patch.Top, patch.BlendType);
							}
						}
					}
				}
			}

			int bakerIndex = 0;
			foreach (var baker in this.TextureBakeries)
			{
				// Every baker finishes, started or not, and the reused flags are reset so the next
				// apply bakes all copies again.
				baker.Finish(true);
				this.reusedTextures[bakerIndex++] = false;
			}
		}

		public AvatarFeature FindFeature(FeatureId id)
		{
			// Returns the first non-null feature with this id, or null when there is none.
			return AvatarFeatures.FirstOrDefault(feature => feature != null && feature.Id == id);
		}

		public bool TryGetFeature(FeatureId id, out AvatarFeature feature)
		{
			feature = this.FindFeature(id);
			return feature != null;
		}

		public void LateUpdate()
		{
			// Each customizer calls this every frame on the shared cache, with the real time since
			// startup.
			textureCache.Update(AppGlobals.RealtimeSinceStartup(), 1f);
		}

		/// <summary>
		/// Undoes the AddUser and Pin calls made in UpdateMaterialTextures.
		/// </summary>
		public void OnDestroy()
		{
			foreach (var entry in this.cacheEntries)
			{
				entry.RemoveUser(this);
			}

			textureCache.Unpin(this);
		}

		/// <summary>
		/// Starting number and the dress colours are skipped because they are not variant choices
		/// here; the starting number is written straight to SkierStartingNumber.
		/// </summary>
		private void ApplyFeatureVariants(AvatarAppearance appearance)
		{
			for (var featureId = CustomAvatar.FeatureId.Dress; featureId < CustomAvatar.FeatureId.NumberOfFeatures; featureId = featureId + 1)
			{
				AvatarFeature avatarFeature;
				switch (featureId)
				{
				case CustomAvatar.FeatureId.StartingNumber:
				case CustomAvatar.FeatureId.DressColor1:
				case CustomAvatar.FeatureId.DressColor2:
					continue;
				case CustomAvatar.FeatureId.SkinTone:
					if (this.TryGetFeature(featureId, out avatarFeature))
					{
						// Combines two values into one index: SkinTone 2 with PlayerModel 1 gives
						// 2*2+1 = 5, then the VariantIndex setter clamps it.
						avatarFeature.VariantIndex = appearance.SkinTone * 2 + appearance.PlayerModel;
					}

					continue;
				default:
					if (this.TryGetFeature(featureId, out avatarFeature))
					{
						// The unboxing cast works only for int features, which is why the Color
						// features are excluded above.
						avatarFeature.VariantIndex = (int)appearance[featureId];
					}

					continue;
				}
			}
		}

		/// <summary>
		/// Looks only at components on target itself, not its children, and gives each feature the
		/// switchers whose Id matches its own.
		/// </summary>
		public void CollectSwitchers(GameObject target)
		{
			var textureSwitchers = target.GetComponents<AvatarFeatureTextureSwitcher>();
			var colorSwitchers = target.GetComponents<ColorSwitcher>();
			foreach (AvatarFeature avatarFeature in this.AvatarFeatures)
			{
				if (avatarFeature != null)
				{
					avatarFeature.TextureSwitchers = (from switcher in textureSwitchers
					 where switcher.Id == avatarFeature.Id
					 select switcher).ToArray();
					avatarFeature.ColorSwitchers = (from switcher in colorSwitchers
					 where switcher.Id == avatarFeature.Id
					 select switcher).ToArray();
					if (avatarFeature.TextureSwitchers.Length > 0)
					{
						// Pads the feature's parallel lists to the first texture switcher's
						// texture count, so every variant that switcher offers has a slot.
						avatarFeature.EnsureVariationCount(avatarFeature.TextureSwitchers[0].Textures.Count);
					}
				}
			}
		}

		public bool UsesTexture(Texture2D texture)
		{
			if (this.TexturePairKeys.IndexOf(texture) >= 0)
			{
				return true;
			}

			if (this.TexturePairValues.IndexOf(texture) >= 0)
			{
				return true;
			}

			foreach (var feature in this.AvatarFeatures)
			{
				foreach (var patch in feature.Patches)
				{
					if (patch.UsesTexture(texture))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Removing at the same index from both lists keeps keys and values aligned.
		/// </summary>
		public void RemoveTexturePairByKey(Texture2D key)
		{
			int index = this.TexturePairKeys.IndexOf(key);
			AppGlobals.AssertWithMessage(index >= 0, "AvatarCustomizer.RemoveTexturePairByKey: Key to be removed not found");
			this.TexturePairKeys.RemoveAt(index);
			this.TexturePairValues.RemoveAt(index);
		}

		/// <summary>
		/// Nulls the slot instead of removing it, so later indexes still line up with their keys.
		/// </summary>
		public void RemoveTextureValue(Texture2D value)
		{
			int index = this.TexturePairValues.IndexOf(value);
			AppGlobals.AssertWithMessage(index >= 0, "AvatarCustomizer.RemoveTextureValue: Value to be removed not found");
			this.TexturePairValues[index] = null;
		}

		public void ReplaceTexturePairKey(Texture2D oldKey, Texture2D newKey)
		{
			if (oldKey == newKey)
			{
				return;
			}

			int index = this.TexturePairKeys.IndexOf(oldKey);
			AppGlobals.AssertWithMessage(index >= 0, "AvatarCustomizer.ReplaceTexturePairKey: Key to be replaced not found");
			this.TexturePairKeys[index] = newKey;
			// The old copy belonged to the old key, so the slot is cleared.
			this.TexturePairValues[index] = null;
		}

		/// <summary>
		/// Replaces the value when the key exists and otherwise appends both, keeping the lists the
		/// same length.
		/// </summary>
		public void SetTexturePair(Texture2D key, Texture2D value)
		{
			int index = this.TexturePairKeys.IndexOf(key);
			if (index >= 0)
			{
				this.TexturePairValues[index] = value;
			}
			else
			{
				this.TexturePairKeys.Add(key);
				this.TexturePairValues.Add(value);
			}
		}

		private void ResizeTextureValues()
		{
			for (int i = 0; i < this.TexturePairKeys.Count; i++)
			{
				var key = this.TexturePairKeys[i];
				var value = this.TexturePairValues[i];
				if (key != null && value != null)
				{
					// Brings the copy back to its key's size, format and mipmapping.
					value.Resize(key.width, key.height, key.format, true);
					// Resizing leaves the pixels undefined: the copy starts again from its key.
					value.SetPixels32(key.GetPixels32());
					value.Apply();
				}
			}
		}

		/// <summary>
		/// Redoes the bake for the current variants with no new appearance. Clearing
		/// applySwitcherTextures skips the dirty check and keeps texture switchers as they are, and
		/// the flag is restored afterwards.
		/// </summary>
		public void ReapplyAppearance()
		{
			this.ResizeTextureValues();
			this.applySwitcherTextures = false;
			this.ApplyAppearance(null);
			this.applySwitcherTextures = true;
		}
	}
}

#endregion
