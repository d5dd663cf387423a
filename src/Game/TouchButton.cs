using System.Collections.Generic;
using UnityEngine;

namespace Game
{
	/// <summary>
	/// A screen area (Area, in touch coordinates) held by the fingers that touch it.
	/// </summary>
	public class TouchButton
	{
		public Rect Area;
		public bool isOnThisCycle;

		private readonly List<int> fingers = new List<int>();

		public TouchButton(string name, Rect area)
		{
			this.Area = area;
		}

		/// <summary>
		/// Held by at least one finger.
		/// </summary>
		public bool IsHeld()
		{
			return this.fingers.Count > 0;
		}

		/// <summary>
		/// A touch on the button holds it; true when the touch is on it.
		/// </summary>
		public bool Hold(Touch touch)
		{
			if (!this.Area.Contains(touch.position))
			{
				return false;
			}
			if (!this.fingers.Contains(touch.fingerId))
			{
				this.fingers.Add(touch.fingerId);
			}
			return true;
		}

		/// <summary>
		/// The finger lets go.
		/// </summary>
		public void Release(int fingerId)
		{
			this.fingers.Remove(fingerId);
		}

		/// <summary>
		/// A live touch: holds the button while on it, lets go when it slides off.
		/// </summary>
		public void startForTilt(Touch touch)
		{
			if (this.Hold(touch))
			{
				this.isOnThisCycle = true;
			}
			else
			{
				this.Release(touch.fingerId);
			}
		}

		public void endForTilt(int fingerId)
		{
			this.Release(fingerId);
		}
	}
}
