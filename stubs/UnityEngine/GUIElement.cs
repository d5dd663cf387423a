// The engine stand-in (UnityEngine): not the engine; only what src calls.
namespace UnityEngine
{
	/// <summary>An element of the old screen-space GUI (GUITexture, GUIText); nothing is drawn.</summary>
	public class GUIElement : Behaviour
	{
	}

	/// <summary>A picture on the screen; only its colour (with the alpha it fades by) is kept.</summary>
	public class GUITexture : GUIElement
	{
		public Color color = Color.white;
	}

	/// <summary>A text on the screen; its colour is its material's.</summary>
	public class GUIText : GUIElement
	{
		public Material material = new Material();
	}
}
