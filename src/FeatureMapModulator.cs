using UnityEngine;

/// <summary>
/// Shades the skier by the ground feature map under it; the shading fades in and out with the
/// distance unless the fade is switched off (as on the avatar preview).
/// </summary>
[ObfuscatorSkipMonoBehaviour]
public class FeatureMapModulator : MonoBehaviour
{
	public bool FadeEnabled = true;

	public void SetFadeFactor(bool fade)
	{
		FadeEnabled = fade;
	}
}
