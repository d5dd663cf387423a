using UnityEngine;

/// <summary>
/// Switches a material slot of the renderer on its object between variants: Materials holds them
/// by EMaterial. The slot is the one that holds OriginalMaterial, then the variant set last; a
/// renderer with one slot gets the variant whatever it holds.
/// </summary>
[ObfuscatorSkipMonoBehaviour]
public class MaterialSwitcher : MonoBehaviour
{
	public enum EMaterial
	{
		OPAQUE = 0,
		TRANSPARENT = 1,
		TRANSPARENT_LEGACY = 2,
		CUSTOMIZER = 3
	}

	public Material[] Materials = new Material[0];

	public Material OriginalMaterial;

	private Material current;

	/// <summary>
	/// Puts the variant into the slot; visible false hides the renderer.
	/// </summary>
	public void SetMaterial(EMaterial material, bool visible)
	{
		Renderer renderer = base.GetComponent<Renderer>();
		if (renderer == null)
		{
			return;
		}
		Material next = (int)material < this.Materials.Length ? this.Materials[(int)material] : null;
		if (next != null)
		{
			Material[] slots = renderer.sharedMaterials;
			for (int i = 0; i < slots.Length; i++)
			{
				if (slots.Length == 1 || slots[i] == (this.current ?? this.OriginalMaterial))
				{
					slots[i] = next;
				}
			}
			this.current = next;
			renderer.sharedMaterials = slots;
		}
		renderer.enabled = visible;
	}
}
