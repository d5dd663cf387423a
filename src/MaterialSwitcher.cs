using UnityEngine;

/// <summary>
/// Switches a material slot of the renderer on its object between variants: Materials holds them
/// by EMaterial. The slot is the one that holds OriginalMaterial, then the variant set last.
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

	public Material[] Materials;

	public Material OriginalMaterial;

	private Material current;

	/// <summary>
	/// Puts the variant into the slot; visible false hides the renderer.
	/// </summary>
	public void SetMaterial(EMaterial material, bool visible)
	{
		Renderer renderer = base.GetComponent<Renderer>();
		Material[] slots = renderer.sharedMaterials;
		Material next = this.Materials[(int)material];
		for (int i = 0; i < slots.Length; i++)
		{
			if (slots[i] == (this.current ?? this.OriginalMaterial))
			{
				slots[i] = next;
			}
		}
		this.current = next;
		renderer.sharedMaterials = slots;
		renderer.enabled = visible;
	}
}
