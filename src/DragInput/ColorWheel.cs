/*
 * Lets the user pick a color by dragging on a wheel image, with brightness set by a slider, and
 * keeps the choice in one HsvColor. Each Update call turns a left-button press inside the hit
 * rectangle into a hue (from the angle) and a saturation (from the distance to the wheel center).
 * It then takes brightness from the slider and redraws the marker, slider and wheel tints.
 * UpdateLayout caches the geometry that Update uses, so it must run again whenever those bounds
 * change.
 */
using Magic.Gui.Unity.Controls;
using System;
using UnityEngine;

namespace DragInput
{

	public class ColorWheel
	{
		public float RadiusInset;
		private Vector2 m_WheelCenter;
		private Rect m_WheelColorRect;
		private bool m_WheelMarkerClicked;
		private Image m_WheelColor;
		private HsvColor m_HSBcolor;
		private Control m_WheelBackground;
		private Image m_WheelMarker;
		private Vector2 m_WheelOffset;
		private Slider m_MasterSlider;

		private Action m_Callback;

		/// <summary>
		/// Brightness range that the slider's 0..1 spans: with (0, 2), a slider value of 0.5 gives
		/// a Value of 1, and map turns 1 back into 0.5.
		/// </summary>
		public Vector2 ValueRange = new Vector2(0, 1);
		public bool IsInputEnabled = true;

		public ColorWheel(Image wheelBackground, Image wheelMarker, Slider slider, Control enabledControl = null, Action callback = null)
		{
			m_WheelColor = wheelBackground;
			m_WheelMarker = wheelMarker;
			m_MasterSlider = slider;
			m_WheelBackground = enabledControl;
			m_Callback = callback;

			// The slider must already be assigned here because SetColor writes its value; white
			// has a Value of 1, so with the default range the slider starts at 1.
			SetColor(Color.white);
			m_MasterSlider.Value = Mathf.Clamp01(map(ValueRange.x, ValueRange.y, m_HSBcolor.Value));

			if (null != m_Callback)
			{
				// Hooked only when a callback exists, since OnSliderValueChanged invokes it
				// without a null check.
				m_MasterSlider.ValueChanged = OnSliderValueChanged;
			}
			UpdateLayout();
		}

		public Color GetColor()
		{
			return m_HSBcolor.ToColor();
		}

		public void SetColor(Color value)
		{
			m_HSBcolor = new HsvColor(value);
			m_MasterSlider.Value = Mathf.Clamp01(map(ValueRange.x, ValueRange.y, m_HSBcolor.Value));
		}

		public Color GetDisplayColor()
		{
			return ToNormalizedColor(GetColor());
		}

		private float lerp(float minVal, float maxVal, float pos)
		{
			return minVal + pos * (maxVal - minVal);
		}

		private float map(float minVal, float maxVal, float val)
		{
			return (val - minVal) / (maxVal - minVal);
		}

		private Color map(float minVal, float maxVal, Color color)
		{
			return (color - Color.white * minVal) / (maxVal - minVal);
		}

		public bool IsDragging()
		{
			return m_WheelMarkerClicked;
		}

		public void UpdateLayout()
		{
			// Update marker image Offset
			m_WheelOffset = new Vector2(-m_WheelMarker.Bounds.width * 0.5F, -m_WheelMarker.Bounds.height * 0.5F);

			// Store wheel Rect
			m_WheelColorRect = m_WheelColor.Bounds;

			// Store wheel Center to calculate dragging positions.
			m_WheelCenter = new Vector2(m_WheelColorRect.x + m_WheelColorRect.width * 0.5F, m_WheelColorRect.y + m_WheelColorRect.height * 0.5F);
		}

		/// <summary>
		/// Detects if the mouse drag stats inside the wheel rectangle, if so the color is computed
		/// based on the position between the wheel center and the mouse position.
		/// </summary>
		public void Update()
		{
			// IsDragging reports true only after a call that saw the button held inside the hit
			// rectangle.
			m_WheelMarkerClicked = false;
			if (Input.GetMouseButton(0) && IsInputEnabled)
			{
				Vector2 dir = Vector2.zero;
				Vector2 mousePos = RootNode.MousePosition;
				// The press is tested against the optional enabled control's bounds, but hue and
				// saturation are still measured from the wheel center and half the wheel width.
				Rect r = (m_WheelBackground == null) ? m_WheelColorRect : m_WheelBackground.Bounds;
				if (r.Contains(mousePos))
				{
					m_WheelMarkerClicked = true;

					// Calculate angle and magnitude of change on the opposite direction.
					dir.x = (m_WheelCenter.x - mousePos.x);
					dir.y = (m_WheelCenter.y - mousePos.y);

					float magnitude = Mathf.Sqrt((dir.x * dir.x) + (dir.y * dir.y));
					magnitude = Mathf.Clamp(magnitude, 0, m_WheelColorRect.width * 0.5F);

					// Vector3.Angle is unsigned (0 to 180), so points with a larger y map to
					// 180..360. For example, a press at full radius right of center gives hue 0
					// and saturation 1, and one left of center gives hue 0.5.
					float angle = Vector3.Angle(new Vector3(-1, 0, 0), dir);
					if (dir.y < 0)
					{
						angle = 360 - angle;
					}

					m_HSBcolor.Hue = angle / 360;
					m_HSBcolor.Saturation = magnitude / (m_WheelColorRect.width * 0.5F);
				}
			}

			// Update brightness from slider
			m_HSBcolor.Value = lerp(ValueRange.x, ValueRange.y, m_MasterSlider.Value);

			// Update marker based on angle and radius & Update colors
			float angleRad = m_HSBcolor.Hue * 360 * Mathf.Deg2Rad;
			float cos = Mathf.Cos(angleRad);
			// The sine is negated so the marker lands under the point that was pressed.
			// RadiusInset shortens the marker's travel by half the inset.
			float sin = -Mathf.Sin(angleRad);
			Vector2 pos = new Vector2(cos, sin) * (m_WheelColorRect.width - RadiusInset) * m_HSBcolor.Saturation * .5f;

			// reset marker to center + position.
			m_WheelMarker.SetX(m_WheelCenter.x + m_WheelOffset.x + pos.x);
			m_WheelMarker.SetY(m_WheelCenter.y + m_WheelOffset.y + pos.y);

			Color pickedColor = m_HSBcolor.ToColor();
			m_WheelMarker.Color = map(ValueRange.x, ValueRange.y, pickedColor);

			HsvColor masterColor = new HsvColor(m_HSBcolor.Hue, m_HSBcolor.Saturation, 1.0f);
			m_MasterSlider.Color = masterColor.ToColor();
			m_MasterSlider.Color.a = 1;
			m_WheelColor.Color = Color.white * Mathf.Clamp01(map(ValueRange.x, ValueRange.y, m_HSBcolor.Value));
			m_WheelColor.Color.a = 1;
		}

		public Color ToNormalizedColor(Color color)
		{
			return map(ValueRange.x, ValueRange.y, color);
		}

		private void OnSliderValueChanged(Slider slider)
		{
			m_Callback();
		}
	}
}
