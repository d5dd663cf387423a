using System.Collections.Generic;
using Magic.Game.Common.User;

namespace Game
{
	/// <summary>
	/// The board's friction per weather, built from the ski's tuning and a speed factor.
	/// </summary>
	public class FrictionTable
	{
		private readonly Dictionary<Weather, FrictionCurve> curves = new Dictionary<Weather, FrictionCurve>();

		public FrictionTable()
		{
			Rebuild(new RaceKey(), 1.0);
		}

		/// <summary>
		/// The friction in that weather (sun for any other).
		/// </summary>
		public FrictionCurve GetCurve(Weather weather)
		{
			FrictionCurve curve;
			return curves.TryGetValue(weather, out curve) ? curve : curves[Weather.SUN];
		}

		/// <summary>
		/// Rebuilds every weather's friction: carve raises the agility, grip the grip limit, speed
		/// and the speed factor lower the drag along the skis.
		/// </summary>
		public void Rebuild(RaceKey key, double speedFactor)
		{
			double agility = 0.8 + 0.4 * key.carve;
			double noSlip = 0.8 + 0.4 * key.grip;
			double drag = (1.2 - 0.4 * key.speed) / (speedFactor > 0.0 ? speedFactor : 1.0);
			curves[Weather.SUN] = new FrictionCurve(new[] { 0.8, 1.5, 3.0 }, new[] { 40.0, 80.0, 120.0 }, new[] { 0.6, 1.0, 1.6 }, 0.05, agility, noSlip, drag);
			curves[Weather.ICE] = new FrictionCurve(new[] { 0.5, 1.0, 2.0 }, new[] { 35.0, 70.0, 100.0 }, new[] { 0.4, 0.7, 1.1 }, 0.03, agility, noSlip, drag);
			curves[Weather.SNOW] = new FrictionCurve(new[] { 1.0, 1.8, 3.5 }, new[] { 45.0, 85.0, 125.0 }, new[] { 0.7, 1.1, 1.8 }, 0.08, agility, noSlip, drag);
		}
	}

	/// <summary>
	/// Friction by grip state (0 gliding, 1 neutral, 2 carving): slide friction, agility (degrees per
	/// second), grip limit MaxNoSlip (times 9.81); LongitudinalDrag is the drag along the skis.
	/// </summary>
	public class FrictionCurve
	{
		public double[] SlideFriction;
		public double[] Agility;
		public double[] MaxNoSlip;
		public double LongitudinalDrag;

		public FrictionCurve(double[] slide, double[] agility, double[] noSlip, double drag, double agilityScale, double noSlipScale, double dragScale)
		{
			SlideFriction = slide;
			Agility = new double[3];
			MaxNoSlip = new double[3];
			for (int i = 0; i < 3; i++)
			{
				Agility[i] = agility[i] * agilityScale;
				MaxNoSlip[i] = noSlip[i] * noSlipScale;
			}
			LongitudinalDrag = drag * dragScale;
		}
	}
}
