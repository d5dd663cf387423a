using UnityEngine;

/// <summary>
/// Switches a renderer between its materials (opaque, transparent, transparent for old GPUs, the
/// dress customizer's).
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

	public Material OriginalMaterial;

	public Material[] Materials = new Material[0];

	public EMaterial Current;

	/// <summary>
	/// Puts that material on the renderer; a model that is not visible has its renderer off.
	/// </summary>
	public void SetMaterial(EMaterial material, bool visible)
	{
		Current = material;
		Renderer renderer = GetComponent<Renderer>();
		if (renderer != null)
		{
			if ((int)material < Materials.Length)
			{
				renderer.sharedMaterial = Materials[(int)material];
			}
			renderer.enabled = visible;
		}
	}
}
