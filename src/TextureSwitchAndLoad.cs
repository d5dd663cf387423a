using UnityEngine;

/// <summary>
/// Picks one of several textures by state name ("SUN", "ICE", "SNOW"); the last one picked is
/// Texture.
/// </summary>
public class TextureSwitchAndLoad : MonoBehaviour
{
	public string[] States = new string[0];
	public Texture2D[] Textures = new Texture2D[0];
	public Texture2D Texture;

	public void SwitchState(string state)
	{
		int index = System.Array.IndexOf(States, state);
		if (index >= 0 && index < Textures.Length)
		{
			Texture = Textures[index];
		}
	}
}
