using UnityEngine;

namespace Game
{
	/// <summary>
	/// A steering scheme: what the player does this frame as throttle (Mh, or the touch buttons Mf
	/// and MG: brake on the left, tuck on the right; with MF one full-width brake button and tuck
	/// otherwise), analog steering Mg and digital steering MH, each -1..1.
	/// </summary>
	public class ControlScheme : TouchControlBase
	{
		public bool MF;
		public TouchButton Mf = new TouchButton("Brake", default(Rect));
		public TouchButton MG = new TouchButton("Tuck", default(Rect));
		public float Mg;
		public float MH;
		public float Mh;

		public ControlScheme(string controlKey, string descShort, bool singleButton) : base(controlKey, descShort)
		{
			this.MF = singleButton;
		}

		/// <summary>
		/// The scheme's key (stored as the profile's "CurrentScheme").
		/// </summary>
		public string Ma
		{
			get { return this.ControlKey; }
		}

		/// <summary>
		/// The values are cleared, then this frame's touches set them.
		/// </summary>
		public override void Update()
		{
			this.Mg = 0f;
			this.MH = 0f;
			this.Mh = 0f;
			base.Update();
		}

		/// <summary>
		/// Loads the scheme's settings from the profile.
		/// </summary>
		public virtual void B()
		{
		}

		/// <summary>
		/// Saves the scheme's settings to the profile; true when they changed.
		/// </summary>
		public virtual bool b()
		{
			return false;
		}

		/// <summary>
		/// Throttle: -1 brake, 1 tuck.
		/// </summary>
		public float e()
		{
			if (this.Mh != 0f)
			{
				return this.Mh;
			}
			if (this.MF)
			{
				return this.Mf.A() ? -1f : 1f;
			}
			return this.Mf.A() ? -1f : (this.MG.A() ? 1f : 0f);
		}

		/// <summary>
		/// Analog steering.
		/// </summary>
		public float d()
		{
			return this.Mg;
		}

		/// <summary>
		/// Digital steering.
		/// </summary>
		public float E()
		{
			return this.MH;
		}

		/// <summary>
		/// Jump pressure: both buttons held.
		/// </summary>
		public float getJump()
		{
			return this.Mf.A() && this.MG.A() ? 1f : 0f;
		}
	}
}
