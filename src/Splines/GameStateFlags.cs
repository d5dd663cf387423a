using UnityEngine;

namespace Splines
{
	/// <summary>
	/// The state of the player's input in this frame.
	/// </summary>
	public static class GameStateFlags
	{
		/// <summary>
		/// True in the frame the pointer or a touch went down.
		/// </summary>
		public static bool E()
		{
			return Input.GetMouseButtonDown(0);
		}

		/// <summary>
		/// True while the pointer is held: the mouse button or a finger is down.
		/// </summary>
		public static bool B()
		{
			return Input.GetMouseButton(0) || RootNode.TouchInputs.Length > 0;
		}
	}
}
