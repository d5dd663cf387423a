/*
 * Slider control built by Create from an mx:HSlider or mx:VSlider XML node. It reads the range,
 * snap interval, start value and skin textures into Unity's built-in horizontal slider styles.
 * Vertical sliders swap width and height in ApplyLayout and are rotated by 270°, so both kinds are
 * drawn by GUI.HorizontalSlider. When enabled, Render tracks whether a press began inside the
 * bounds and raises ValueChanged only when the value really changes. HandleKeyPress steps the
 * value by SnapInterval with the arrow keys along the slider's axis.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Magic.Gui.Unity.Reader;
using UnityEngine;
using Utilities;

namespace Magic.Gui.Unity.Controls
{
	public class Slider: Control
	{
		public Action<Slider> ValueChanged;//< event sent upon value change

		public float MinValue;//< inclusive minimum value

		public float MaxValue;//< inclusive maximum value

		public float SnapInterval;//< snapping interval(0 means no snapping)

		public float Value;//< current value

		private GUIStyle mStyleTrack, mStyleThumb;
		/// <summary>
		/// -1 means no track texture was loaded; ApplyLayout checks for it.
		/// </summary>
		private Vector2 mTrackSize = new Vector2(-1, -1);
		private bool mSliding;//< true if sliding in progress
		private Vector2 mThumbSize;//< thumb dimensions
		private bool mTouchHeld;
		private bool mHorizontal;

		public bool IsHorizontal { get { return mHorizontal; } private set { mHorizontal = value; } }

		public bool IsDragging { get { return mSliding; } }

		public Slider(Slider aControl): base(aControl)
		{
		}

		protected Slider(State aState, XmlNode aXml): base(aState, aXml)
		{
			var aBorderInfo = new Dictionary<string, string>();
			IsHorizontal = aXml.Name == "mx:HSlider";

			GuiReader.AssignIfHasAttribute(aXml, "minimum", out MinValue, 0);
			GuiReader.AssignIfHasAttribute(aXml, "maximum", out MaxValue, 10);
			GuiReader.AssignIfHasAttribute(aXml, "snapInterval", out SnapInterval, 0);
			// Reads the value after the minimum, so a missing "value" attribute starts the slider
			// at MinValue.
			GuiReader.AssignIfHasAttribute(aXml, "value", out Value, MinValue);
			string aThumbUpStyle;
			GuiReader.AssignIfHasAttribute(aXml, "thumbUpSkin", out aThumbUpStyle, string.Empty);
			string aThumbOverStyle;
			GuiReader.AssignIfHasAttribute(aXml, "thumbOverSkin", out aThumbOverStyle, string.Empty);
			string aThumbDownStyle;
			GuiReader.AssignIfHasAttribute(aXml, "thumbDownSkin", out aThumbDownStyle, string.Empty);
			string aTrackStyle;
			GuiReader.AssignIfHasAttribute(aXml, "trackSkin", out aTrackStyle, string.Empty);

			mStyleTrack = GuiHelper.GetBuiltinStyle("horizontalslider");
			mStyleThumb = GuiHelper.GetBuiltinStyle("horizontalsliderthumb");
			// Without the built-in styles, the constructor returns before skins and the default
			// size are applied.
			if (mStyleTrack == null || mStyleThumb == null)
			{
				AppGlobals.LogErrorCategory(LogCat.GUI, "Slider: failed to get styles", null);
				return;
			}

			var aTextureThumbUp = GuiHelper.GetTextureImage(AdaptedState, aThumbUpStyle, aBorderInfo, true);
			var aTextureThumbOver = GuiHelper.GetTextureImage(AdaptedState, aThumbOverStyle, aBorderInfo, true);
			var aTextureThumbDown = GuiHelper.GetTextureImage(AdaptedState, aThumbDownStyle, aBorderInfo, true);

			// A missing skin texture keeps the built-in background.
			mStyleThumb.normal.background = aTextureThumbUp ?? mStyleThumb.normal.background;
			mStyleThumb.hover.background = aTextureThumbOver ?? mStyleThumb.hover.background;
			mStyleThumb.active.background = aTextureThumbDown ?? mStyleThumb.active.background;

			if (aTextureThumbUp != null)
			{
				GuiHelper.GetBorder(aBorderInfo, aTextureThumbUp, mStyleThumb.border);
				mThumbSize = new Vector2(aTextureThumbUp.width, aTextureThumbUp.height);
			}

			var aTexture = GuiHelper.GetTextureImage(AdaptedState, aTrackStyle, aBorderInfo, true);
			mStyleTrack.normal.background = aTexture ?? mStyleTrack.normal.background;

			if (aTexture != null)
			{
				GuiHelper.GetBorder(aBorderInfo, aTexture, mStyleTrack.border);
				// The track covers the larger of the track and thumb textures in each dimension.
				mTrackSize.x = Math.Max(aTexture.width, mStyleThumb.normal.background.width);
				mTrackSize.y = Math.Max(aTexture.height, mStyleThumb.normal.background.height);
			}

			// Default size is 160x12 for horizontal sliders and 12x160 for vertical ones.
			SetNewRect(IsHorizontal ? 160 : 12, IsHorizontal ? 12 : 160);
		}

		protected override void ApplyLayout(float aDeltaX, float aDeltaY)
		{
			base.ApplyLayout(aDeltaX, aDeltaY);
			if (!IsHorizontal)
			{
				// Swaps width and height and moves the rect down by its old height. For example,
				// (10,20) at 12x160 becomes (10,180) at 160x12 before the rotation.
				Bounds = new Rect(Bounds.x, Bounds.y + Bounds.height, Bounds.height, Bounds.width);
				SetRotation(270, false);
			}

			if (mStyleThumb.normal.background != null)
			{
				var aHeight = mStyleThumb.normal.background.height * (IsFullDesign ? 1f : (Bounds.height / RootParent.DesignDisplayRect.height));
				// Centres the thumb-height band inside the previous bounds.
				Bounds.y = Bounds.y + 0.5f * Bounds.height - 0.5f * aHeight;
				Bounds.height = aHeight;
			}

			if (!IsFullDesign)
			{
				if (mThumbSize.x > 0 && mThumbSize.y != -1)
				{
					// Scales the thumb to the bounds height and keeps its aspect. For example, a
					// 20x40 thumb in bounds 20 high becomes 10x20.
					var aSizeRatio = Bounds.height / mThumbSize.y;
					mStyleThumb.fixedWidth = mThumbSize.x * aSizeRatio;
					mStyleThumb.fixedHeight = mThumbSize.y * aSizeRatio;
				}

				if (mTrackSize.y != -1)
				{
					mStyleTrack.fixedHeight = mTrackSize.y * Bounds.height / RootParent.DesignDisplayRect.height;
				}
			}
		}

		public override void ResetDragState()
		{
			if (!Clickable)
			{
				mSliding = false;
			}
			base.ResetDragState();
		}

		public override void Render()
		{
			base.Render();
			if (!Enabled)
			{
				GUI.enabled = true;
				GUI.Label(Bounds, string.Empty, mStyleTrack);
				var aThumbRect = new Rect(Bounds);
				// Places the thumb by the value's fraction of the range. For example, a width of
				// 160, a thumb of 20 and value 5 of 0..10 give an offset of 70.
				aThumbRect.x += (aThumbRect.width - mStyleThumb.fixedWidth) * (Value - MinValue) / (MaxValue - MinValue);
				GUI.Label(aThumbRect, string.Empty, mStyleThumb);
				// Keeps whether a touch is held, so re-enabling the slider does not take a touch
				// that is already held for a new press.
				mTouchHeld = HasTouchInput();
				return;
			}
			GUI.SetNextControlName(Id);
			var aTouchHeld = HasTouchInput();
			if (!mSliding)
			{
				// Sliding starts only on a fresh press inside the bounds, one that was not held in
				// the previous frame. It then continues while the touch is held, even outside the
				// bounds.
				mSliding = Clickable && aTouchHeld && !mTouchHeld && Bounds.Contains(RootNode.MousePosition);
			}
			else
			{
				mSliding = Clickable && aTouchHeld;
			}
			mTouchHeld = aTouchHeld;
			var aValue = GUI.HorizontalSlider(Bounds, Value, MinValue, MaxValue, mStyleTrack, Adapt(mStyleThumb));
			if (Value != aValue)
			{
				Value = aValue;
				if (ValueChanged != null) ValueChanged(this);
			}
		}

		protected bool HasTouchInput()
		{
			// Touch is counted from RootNode.TouchInputs alone.
			if (RootNode.TouchInputs.Length > 0)
			{
				return true;
			}
			return false;
		}

		protected override void HandleKeyPress(KeyCode aKey)
		{
			if (SnapInterval > 0.0f)
			{
				// Only the arrow keys along the slider's axis step the value: right or up adds,
				// left or down subtracts, and the result is clamped. For example, 9.5 with a step
				// of 1 and a maximum of 10 gives 10.
				bool aBlockingKey = IsHorizontal && (aKey == KeyCode.LeftArrow || aKey == KeyCode.RightArrow);
				aBlockingKey |= (!IsHorizontal && (aKey == KeyCode.DownArrow || aKey == KeyCode.UpArrow));
				if (aBlockingKey)
				{
					// step by the snapping interval
					float aValue = Value;
					aValue += aKey != KeyCode.LeftArrow && aKey != KeyCode.DownArrow ? SnapInterval : -SnapInterval;
					aValue = Mathf.Clamp(aValue, MinValue, MaxValue);
					if (aValue != Value)
					{
						Value = aValue;
						if (ValueChanged != null) ValueChanged(this);
					}
					return;
				}
			}
			base.HandleKeyPress(aKey);
		}

		public override string ToString()
		{
			return base.ToString() + (IsHorizontal ? " horizontal" : " vertical");
		}

		public static Control Create(State aState, XmlNode aXml)
		{
			// Returns null for any other node.
			if (aXml == null || (aXml.Name != "mx:HSlider" && aXml.Name != "mx:VSlider")) return null;
			return new Slider(aState, aXml);
		}
	}
}
