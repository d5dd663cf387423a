using UnityEngine;

namespace DragInput
{

	/// <summary>
	/// HSV color used by the color wheel picker.
	/// </summary>
	public class HsvColor
	{
		/// <summary>
		/// Components are 0..1; hue is a fraction of a full turn.
		/// </summary>
		public float Alpha;
		public float Value;
		public float Hue;
		public float Saturation;

		/// <summary>
		/// Initializes a new instance of the <see cref="HsvColor"/> class.
		/// </summary>
		/// <param name="h">The hue [0...1]</param>
		/// <param name="s">The saturation [0...1]</param>
		/// <param name="b">The brightness [0...1]</param>
		/// <param name="a">The alpha [0...1]</param>
		public HsvColor(float h, float s, float b, float a)
		{
			Hue = h;
			Saturation = s;
			Value = b;
			Alpha = a;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="HsvColor"/> class.
		/// The alpha value is set to 1 (full opaque).
		/// </summary>
		/// <param name="h">The hue [0...1]</param> 
		/// <param name="s">The saturation [0...1]</param>
		/// <param name="b">The brightness [0...1]</param>
		public HsvColor(float h, float s, float b)
		{
			Hue = h;
			Saturation = s;
			Value = b;
			Alpha = 1;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="HsvColor"/> class from a Color.
		/// The alpha value is set based on the incoming color alpha value.
		/// </summary>
		/// <param name="col">The RGB Color</param>
		public HsvColor(Color col)
		{
			HsvColor temp = ConvertFromColor(col);
			Hue = temp.Hue;
			Saturation = temp.Saturation;
			Value = temp.Value;
			Alpha = temp.Alpha;
		}

		/// <summary>
		/// Overrides Object.toString
		/// </summary>
		/// <returns>A string formated representation of this HsvColor.</returns>
		public override string ToString()
		{
			return "H:" + this.Hue.ToString() + " S:" + this.Saturation.ToString() + " B:" + this.Value.ToString();
		}

		/// <summary>
		///  Converts from RGB model to HSV model
		/// </summary>
		/// <param name="col">The Color value to switch to HSB</param>
		/// <returns>The HSB equivalent HsvColor</returns>
		public static HsvColor ConvertFromColor(Color col)
		{
			HsvColor ret = new HsvColor(0.0f, 0.0f, 0.0f, col.a);

			float r;
			float g;
			float b;

			r = col.r;
			g = col.g;
			b = col.b;

			float max = Mathf.Max(r, Mathf.Max(g, b));

			// Black has no hue or saturation; returning early avoids dividing by zero.
			if (max <= 0)
			{
				return ret;
			}

			float min = Mathf.Min(r, Mathf.Min(g, b));
			float dif = max - min;

			if (max > min)
			{
				if (g == max)
				{
					// Hue is computed in degrees and scaled to 0..1 at the end; pure green gives
					// 120, i.e. 0.333.
					ret.Hue = (b - r) / dif * 60f + 120f;
				}
				else if (b == max)
				{
					ret.Hue = (r - g) / dif * 60f + 240f;
				}
				else if (b > g)
				{
					ret.Hue = (g - b) / dif * 60f + 360f;
				}
				else
				{
					ret.Hue = (g - b) / dif * 60f;
				}
				if (ret.Hue < 0)
				{
					ret.Hue = ret.Hue + 360f;
				}
			}
			else
			{
				ret.Hue = 0;
			}

			ret.Hue *= 1f / 360f;
			// For (1, 0.5, 0.5), dif 0.5 over max 1 gives saturation 0.5.
			ret.Saturation = (dif / max) * 1f;
			ret.Value = max;

			return ret;
		}

		/// <summary>
		/// Interpolates 2 HsvColor, if angle difference is larger than 180 degrees takes the shorter path.
		/// </summary>
		/// <param name="a">first color</param>
		/// <param name="b">second color</param>
		/// <param name="t">interp value betweet 0.0 and 1.0</param>
		/// <returns>interpolated HsvColor</returns>
		public static HsvColor Lerp(HsvColor a, HsvColor b, float t)
		{
			float h = Mathf.LerpAngle(a.Hue * 360f, b.Hue * 360f, t);
			// LerpAngle may leave 0..360; these loops wrap it back. Exactly 360 is kept and maps
			// to hue 1.
			for (; h < 0f; h += 360f) ;
			for (; h > 360f; h -= 360f) ;
			return new HsvColor(h / 360, Mathf.Lerp(a.Saturation, b.Saturation, t), Mathf.Lerp(a.Value, b.Value, t), Mathf.Lerp(a.Alpha, b.Alpha, t));
		}

		/// <summary>
		/// Converts from HSV model to RGB model
		/// </summary>
		/// <param name="hsb">The HSB value to switch to RGB</param>
		/// <returns>The RGB equivalent Color</returns>
		public static Color ConvertToColor(HsvColor hsb)
		{
			float r = hsb.Value;
			float g = hsb.Value;
			float b = hsb.Value;

			if (hsb.Saturation != 0)
			{
				float max = hsb.Value;
				// dif is the channel spread; for value 0.8 and saturation 0.5 the channels span
				// 0.4..0.8.
				float dif = hsb.Value * hsb.Saturation;
				float min = hsb.Value - dif;

				float h = hsb.Hue * 360f;

				if (h < 60f)
				{
					r = max;
					g = h * dif / 60f + min;
					b = min;
				}
				else if (h < 120f)
				{
					r = -(h - 120f) * dif / 60f + min;
					g = max;
					b = min;
				}
				else if (h < 180f)
				{
					r = min;
					g = max;
					b = (h - 120f) * dif / 60f + min;
				}
				else if (h < 240f)
				{
					r = min;
					g = -(h - 240f) * dif / 60f + min;
					b = max;
				}
				else if (h < 300f)
				{
					r = (h - 240f) * dif / 60f + min;
					g = min;
					b = max;
				}
				else if (h <= 360f)
				{
					r = max;
					g = min;
					b = -(h - 360f) * dif / 60 + min;
				}
				else
				{
					// Hue above 1 gives black rather than wrapping.
					r = 0;
					g = 0;
					b = 0;
				}
			}
			// Clamped because out-of-range inputs can push channels outside 0..1.
			return new Color(Mathf.Clamp01(r), Mathf.Clamp01(g), Mathf.Clamp01(b), hsb.Alpha);
		}

		/// <summary>
		/// Converts this HsvColor to a Color.
		/// </summary>
		/// <returns>The Color of this HsvColor.</returns>
		public Color ToColor()
		{
			return ConvertToColor(this);
		}
	}
}
