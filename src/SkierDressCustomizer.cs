using UnityEngine;

/// <summary>
/// The dress customizer of the skier: the dress colours go to the materials of its
/// MaterialSwitcher that have the colour property.
/// </summary>
[ObfuscatorSkipMonoBehaviour]
public class SkierDressCustomizer : DressCustomizer
{
	protected override void SetShaderColor(string name, Color value)
	{
		if (materialSwitcher == null)
		{
			return;
		}
		foreach (Material material in materialSwitcher.Materials)
		{
			if (material.HasProperty(name))
			{
				material.SetColor(name, value);
			}
		}
	}
}
