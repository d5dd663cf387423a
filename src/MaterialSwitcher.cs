using UnityEngine;

/// <summary>
/// The materials one renderer can show, by EMaterial slot (opaque, transparent, legacy transparent,
/// the dress customizer's), and the switch that puts one of them on the renderer.
/// </summary>
[ObfuscatorSkipMonoBehaviour]
public class MaterialSwitcher : MonoBehaviour
{
	public enum EMaterial
	{
		OPAQUE,
		TRANSPARENT,
		TRANSPARENT_LEGACY,
		CUSTOMIZER
	}

	public Material[] Materials = new Material[0];

	/// <summary>
	/// Shows the material of that slot on this object's renderer; visible false hides the renderer.
	/// </summary>
	public void SetMaterial(EMaterial material, bool visible)
	{
		Renderer renderer = GetComponent<Renderer>();
		if (renderer != null)
		{
			renderer.sharedMaterial = Materials[(int)material];
			renderer.enabled = visible;
		}
	}
}
