using System.Collections.Generic;
using UnityEngine;

namespace Game
{
	/// <summary>
	/// A screen area (lz, in touch coordinates) held by the fingers that touch it.
	/// </summary>
	public class TouchButton
	{
		public Rect lz;
		public bool isOnThisCycle;

		private readonly List<int> fingers = new List<int>();

		public TouchButton(string name, Rect area)
		{
			this.lz = area;
		}

		/// <summary>
		/// Held by at least one finger.
		/// </summary>
		public bool A()
		{
			return this.fingers.Count > 0;
		}

		/// <summary>
		/// A touch on the button holds it; true when the touch is on it.
		/// </summary>
		public bool A(Touch touch)
		{
			if (!this.lz.Contains(touch.position))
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
		public void A(int fingerId)
		{
			this.fingers.Remove(fingerId);
		}

		/// <summary>
		/// A live touch: holds the button while on it, lets go when it slides off.
		/// </summary>
		public void startForTilt(Touch touch)
		{
			if (this.A(touch))
			{
				this.isOnThisCycle = true;
			}
			else
			{
				this.A(touch.fingerId);
			}
		}

		public void endForTilt(int fingerId)
		{
			this.A(fingerId);
		}
	}
}
