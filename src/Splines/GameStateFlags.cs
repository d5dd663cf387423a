using UnityEngine;

namespace Splines
{
	/// <summary>
	/// The pointer input of the frame as the screens test it.
	/// </summary>
	public static class GameStateFlags
	{
		/// <summary>
		/// True in the frame the pointer or a touch went down.
		/// </summary>
		public static bool PointerPressed()
		{
			return Input.GetMouseButtonDown(0);
		}

		/// <summary>
		/// True while the pointer is held: the mouse button or a finger is down.
		/// </summary>
		public static bool PointerHeld()
		{
			return Input.GetMouseButton(0) || RootNode.TouchInputs.Length > 0;
		}
	}
}
