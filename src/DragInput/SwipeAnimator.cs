/*
 * Pages a row or column of item controls inside a viewport canvas. Dragging moves a content
 * canvas, and releasing or tapping snaps it to one item. The constructor finds the viewport and
 * content canvases, collects the items and wires the optional more/less buttons. During a drag,
 * OnBegan records startPoint and the move handlers shift the content once the drag passes
 * SwipeThreshold. OnEnded turns the release speed into an item step (ComputeItemOffset), and
 * SettleOnIndex picks the target. MoveTo then sets the phase to Cancelled, so OnCancelled eases
 * the content toward mCurrentItem until it is within half a pixel and sets the phase to None.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using Utilities;
using Vector2 = UnityEngine.Vector2;
using Button = Magic.Gui.Unity.Controls.Button;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace DragInput
{
	public class SwipeAnimator : DragController
	{
		/// <summary>
		/// Pixel distance along the axis that a drag must pass before the content follows it.
		/// SettleOnIndex uses the same value as the minimum drag for a step-based page change.
		/// </summary>
		protected const int SwipeThreshold = 30;
		private Button mButtonLess;
		private Button mButtonMore;
		public Action<Control, Vector2> ContentReleased;
		public Action<int, int> PageChanged;
		public bool SnapEnabled;

		private Canvas mContent;
		/// <summary>
		/// First item's size times the item count, so items are treated as equal in size. For
		/// example, 3 items of 200 give 600. Activate, CollectItems and RemoveItem each recompute
		/// it.
		/// </summary>
		protected float ContentSize;

		private Image mDots;
		private Image mDotSelected;

		private List<Control> mItems;
		private Control mCurrentItem;
		/// <summary>
		/// Sub-pixel remainder that OnCancelled carries between calls so that only whole pixels are
		/// applied. OnBegan clears it.
		/// </summary>
		private float mAccumulatedDistance;
		protected Alignment ItemAlignment;
		private bool mButtonsClickable;
		/// <summary>
		/// Buttons found at any depth inside the items. HandlePhase turns their clicks off while a
		/// drag is being handled.
		/// </summary>
		private List<Button> mButtons;
		public bool SwipeEnabled = true;
		/// <summary>
		/// -1 means no item has been chosen yet. MoveNext from that state goes to index 0.
		/// </summary>
		private int mCurrentIndex = -1;
		/// <summary>
		/// Used in two places: as the easing rate in OnCancelled and as the divisor that turns
		/// release speed into distance in ComputeItemOffset.
		/// </summary>
		private float mMoveSpeed = 4f;

		public SwipeAnimator(Canvas mainControl, DragAxis aDir = DragAxis.Horizontal, Alignment aAlignment = Alignment.Middle) : base(mainControl, aDir)
		{
			ItemAlignment = aAlignment;
			ContentSize = 0;
			SnapEnabled = true;

			// The first Canvas found is dropped and the next one becomes the viewport. The same is
			// done inside the viewport to find the content canvas.
			var aCanvases = mainControl.GetAllControlsByType<Canvas>();
			aCanvases.RemoveFirst();
			activeCanvas = aCanvases.FirstOrDefault();

			if (activeCanvas != null)
			{
				aCanvases = activeCanvas.GetAllControlsByType<Canvas>();
				aCanvases.RemoveFirst();
				mContent = aCanvases.FirstOrDefault();
			}

			// Missing canvases are only logged; the code goes on and fails on the missing content
			// further down.
			if (activeCanvas == null)
			{
				AppGlobals.LogError("SwipeAnimator: CanvasViewport not found.", null);
			}

			if (mContent == null)
			{
				AppGlobals.LogError("SwipeAnimator: CanvasSwipeContent not found.", null);
			}

			// Hidden until MoveTo first places it over the chosen dot.
			mDotSelected = mainControl.GetControlById<Image>("ImageDotSelected");
			if (mDotSelected != null) mDotSelected.IsVisible = false;

			// Must run after mContent is found, because items are read from the content canvas's
			// children.
			CollectItems();

			mDots = mainControl.GetControlById<Image>("ImageDots");
			mButtonMore = mainControl.GetControlById<Button>("ButtonSwipeMore");
			if (mButtonMore != null) mButtonMore.OnClick = HandleMoreSwipeAction;

			mButtonLess = mainControl.GetControlById<Button>("ButtonSwipeLess");
			if (mButtonLess != null) mButtonLess.OnClick = HandleLessSwipeAction;
		}

		private void HandleMoreSwipeAction(Button button)
		{
			MoveNext();
		}

		private void HandleLessSwipeAction(Button button)
		{
			MovePrevious();
		}

		public override void Activate()
		{
			base.Activate();

			var aContentSize = 0.0f;
			if (mItems.Count > 0)
			{
				aContentSize = base.GetControlSize(mItems[0]);
			}

			// Same computation as in CollectItems, repeated after base.Activate.
			ContentSize = aContentSize * mItems.Count;
			AppGlobals.LogCategory(LogCat.GUI, "content size: " + ContentSize + " mObject count: " + mItems.Count);

			if (axis == DragAxis.Horizontal)
			{
				// Shifts the content by 30% of the total content size. For example, 3 items of 200
				// give a shift of 180.
				mContent.SetX(mContent.Bounds.x + (ContentSize * 0.3f));
			}
			else
			{
				mContent.SetY(mContent.Bounds.y + (ContentSize * 0.3f));
			}
		}

		protected override void OnHorizontalMove(float aDelta)
		{
			base.OnHorizontalMove(aDelta);
			// The change in drag delta since the previous state gives this frame's distance; its
			// sign sets the direction. A zero distance keeps the earlier direction, and speed is
			// that distance divided by the frame time.
			var aDistance = currentState.delta.x - previousState.delta.x;
			if (aDistance != 0f)
			{
				currentState.direction = aDistance > 0 ? DragDirection.Positive : DragDirection.Negative;
			}
			currentState.speed = aDistance / aDelta;
			currentState.accumulated = 0;
			// Reset on every move, so ComputeItemOffset measures only what happens after the last
			// move.
			currentState.lastPosition = currentState.position;
			// Once the threshold is passed, wasHandled stays true until OnEnded, so the content
			// keeps following even if the drag returns below 30. lastDirection is latched at that
			// first crossing, and its integer value times SwipeThreshold offsets the position.
			if (currentState.wasHandled || Math.Abs(currentState.delta.x) > SwipeThreshold)
			{
				if (!currentState.wasHandled)
				{
					currentState.lastDirection = currentState.direction;
					currentState.wasHandled = true;
				}
				var aDirFactor = SwipeThreshold * (int)currentState.lastDirection;
				var aX = startPoint.x + currentState.delta.x + aDirFactor;

				if (mItems.Count > 0)
				{
					var aCenter = GetControlAnchor(activeCanvas);
					var aLastItem = mItems[mItems.Count - 1];
					var aFirst = base.GetControlStart(mItems[0]);
					var aLast = base.GetControlStart(aLastItem) + base.GetControlSize(aLastItem);
					// The content is moved only while the viewport anchor still lies between the
					// first item's start and the last item's end. This stops horizontal dragging
					// at the ends of the strip.
					if (aFirst <= aCenter && aLast >= aCenter)
					{
						mContent.SetX(aX);
					}
				}
			}
		}

		protected override void OnVerticalMove(float aDelta)
		{
			base.OnVerticalMove(aDelta);
			var aDistance = currentState.delta.y - previousState.delta.y;
			if (aDistance != 0f)
			{
				currentState.direction = aDistance > 0 ? DragDirection.Positive : DragDirection.Negative;
			}
			currentState.speed = aDistance / aDelta;
			currentState.accumulated = 0;
			currentState.lastPosition = currentState.position;
			if (currentState.wasHandled || Math.Abs(currentState.delta.y) > SwipeThreshold)
			{
				if (!currentState.wasHandled)
				{
					currentState.lastDirection = currentState.direction;
					currentState.wasHandled = true;
				}
				var aDirFactor = SwipeThreshold * (int)currentState.lastDirection;
				// With touch input the vertical delta is mirrored, since touch y grows upward
				// while GUI y grows downward.
				var aInputFlip = !useTouchInput ? 1 : -1;
				var aY = startPoint.y + ((currentState.delta.y + aDirFactor) * aInputFlip);
				mContent.SetY(aY);
			}
		}

		protected override void OnEnded(float aDelta)
		{
			base.OnEnded(aDelta);

			// Cleared so the next drag must pass the threshold again, and so HandlePhase
			// re-enables the item buttons.
			currentState.wasHandled = false;
			currentState.accumulated += aDelta;
			var aOffset = ComputeItemOffset();
			SettleOnIndex(aOffset);
			// Cleared after SettleOnIndex has used it for the tap hit test.
			currentState.startPosition = Vector2.zero;
		}

		protected override void OnCancelled(float aDelta)
		{
			base.OnCancelled(aDelta);

			var aCenter = GetControlAnchor(activeCanvas);
			var aPos = GetControlAnchor(mCurrentItem);
			// Gap between the viewport anchor and the current item's anchor. For example, with a
			// gap of 100, a frame of 0.016 and mMoveSpeed 4, this call moves 6 px and carries 0.4
			// forward.
			var aDiff = aCenter - aPos;
			if (Math.Abs(aDiff) <= 0.5f)
			{
				currentState.phase = DragPhase.None;
			}

			var aDistance = aDiff * aDelta * mMoveSpeed;
			mAccumulatedDistance += aDistance;
			int aDistanceInPixels = 0;
			if (Mathf.Abs(mAccumulatedDistance) > 1)
			{
				aDistanceInPixels = (int)mAccumulatedDistance;
				mAccumulatedDistance -= aDistanceInPixels;
			}

			if (axis == DragAxis.Horizontal)
			{
				mContent.SetX(mContent.Bounds.x + aDistanceInPixels);
			}
			else
			{
				mContent.SetY(mContent.Bounds.y + aDistanceInPixels);
			}
		}

		protected override void OnBegan(float aDelta)
		{
			base.OnBegan(aDelta);
			mAccumulatedDistance = 0;
			// Move handlers position the content relative to where it was when the drag began.
			startPoint = new Vector2(mContent.Bounds.x, mContent.Bounds.y);
		}

		public override void HandlePhase(float aDelta)
		{
			// With no items, nothing is handled, not even the base phase logic.
			if (mItems.Count == 0)
			{
				return;
			}

			base.HandlePhase(aDelta);
			mButtonsClickable = !currentState.wasHandled;
			foreach (var aButton in mButtons)
			{
				aButton.ClickEnabled = mButtonsClickable;
			}

			UpdateAllVisibility();
		}

		protected virtual int ComputeItemOffset()
		{
			var aPosDiff = currentState.position - currentState.lastPosition;
			// OnEnded adds the frame delta to accumulated before this call, and moves reset it to
			// 0. The divisor is therefore the time since the last move.
			var aPosSpeed = GetAxisComponent(aPosDiff) / currentState.accumulated;
			AppGlobals.LogCategory(LogCat.GUI, "posdiff: " + aPosDiff + " time: " + currentState.accumulated + " speed: " + aPosSpeed + " movedSpeed: " + currentState.speed);
			// Uses the larger of the last-stretch speed and the last move speed.
			if (Mathf.Abs(aPosSpeed) < Mathf.Abs(currentState.speed)) aPosSpeed = currentState.speed;
			var aIsPositiveAnimation = aPosSpeed > 0;
			// Makes the speed non-positive while aIsPositiveAnimation keeps its sign. The rounded
			// step is negated back, and negated once more except for vertical touch input.
			aPosSpeed *= aPosSpeed > 0 ? -1 : 1;
			var aDistance = aPosSpeed / mMoveSpeed;

			var aItemSize = ContentSize / mItems.Count;
			var aHalf = aItemSize * 0.5f;
			if (ItemAlignment == Alignment.Start)
			{
				aHalf = 0;
			}
			else if (ItemAlignment == Alignment.End)
			{
				aHalf = aItemSize;
			}
			// Adds a half-item bias, changed by the alignment, before rounding. For example, with
			// items of 200 (Middle) and a horizontal release at +1200 px/s: the distance is -300,
			// so (-300+100)/200 gives a step of -1. That becomes 1, then the result is -1. At +500
			// px/s the step rounds to 0.
			var aStep = (aDistance + aHalf) / aItemSize;
			var aMoveSteps = Mathf.RoundToInt(aStep);
			aMoveSteps *= aIsPositiveAnimation ? -1 : 1;
			AppGlobals.LogCategory(LogCat.GUI, "distance: " + aDistance + " single content size: " + aItemSize + " addition: " + aHalf + " objectDiff: " + aMoveSteps);

			if (!useTouchInput || axis != DragAxis.Vertical)
			{
				aMoveSteps *= -1;
			}

		    return aMoveSteps;
		}

		protected float GetControlAnchor(Control aControl)
		{
			// Alignment picks the item's start, end or middle as the point that is lined up with
			// the viewport.
			var aPos = base.GetControlStart(aControl);
			var aSize = base.GetControlSize(aControl);
			if (ItemAlignment == Alignment.Start)
			{
				return aPos;
			}

			if (ItemAlignment == Alignment.End)
			{
				return aPos + aSize;
			}

			return aPos + (aSize * 0.5f);
		}

		protected virtual Control FindNearestItem(bool aFlipSide, out int aIndex)
		{
			// The reference point is the viewport centre shifted by 30% of the first item's size,
			// toward negative when aFlipSide is set. For example, a viewport of 0..400 with items
			// of 300 gives 290, or 110 when flipped. The closest item by centre wins, and on a tie
			// the earlier item is kept.
			var aPosition = base.GetControlStart(activeCanvas) + (base.GetControlSize(activeCanvas) * 0.5f);
			var aFactor = base.GetControlSize(mItems[0]) * 0.3f;
			aPosition += aFactor * (!aFlipSide ? 1 : -1);
			float aDistance = -1;
			Control aReturnValue = null;
			var aReturnIndex = -1;
			for (var i = 0; i < mItems.Count; i++)
			{
				var aControl = mItems[i];
				var aControlPosition = base.GetControlStart(aControl) + (base.GetControlSize(aControl) * 0.5f);
				var aControlDistance = Mathf.Abs(aPosition - aControlPosition);
				if (aDistance < 0)
				{
					aDistance = aControlDistance;
					aReturnValue = aControl;
					aReturnIndex = i;
				}
				else
				{
					if (aControlDistance < aDistance)
					{
						aDistance = aControlDistance;
						aReturnValue = aControl;
						aReturnIndex = i;
					}
				}
			}

			aIndex = aReturnIndex;
			return aReturnValue;
		}

		protected virtual void SettleOnIndex(int aIndex)
		{
			// A non-zero step counts only if the drag passed SwipeThreshold. The target is clamped
			// to the list: current 2 with step -1 gives 1, and step +5 with 4 items gives 3.
			if (aIndex != 0)
			{
				if (Math.Abs(GetAxisComponent(currentState.delta)) <= SwipeThreshold)
				{
					aIndex = 0;
				}
				else
				{
					var aTargetIndex = mCurrentIndex + aIndex;
					aTargetIndex = aTargetIndex >= 0 ? aTargetIndex : 0;
					aTargetIndex = aTargetIndex < mItems.Count ? aTargetIndex : mItems.Count - 1;
					MoveTo(mItems[aTargetIndex], aTargetIndex);
				}
			}

			if (aIndex == 0)
			{
				if (GetAxisComponent(currentState.delta) != 0)
				{
					if (axis == DragAxis.Vertical)
					{
						// Changes currentState.delta itself, so the sign test and threshold check
						// below see the mirrored value.
						currentState.delta *= (!useTouchInput ? 1 : -1);
					}

					var aIsPositive = GetAxisComponent(currentState.delta) > 0;
					var aClosestControl = FindNearestItem(aIsPositive, out aIndex);
					var aJumpToNextElement = true;
					// A short drag that stays on the current item does not count as a page jump.
					// MoveTo then reports ContentReleased instead of PageChanged.
					if (aClosestControl == mCurrentItem && Math.Abs(GetAxisComponent(currentState.delta)) <= SwipeThreshold) aJumpToNextElement = false;
					MoveTo(aClosestControl, aIndex, aJumpToNextElement);
				}
				else
				{
					// No movement means a tap. The tapped item becomes the target; if nothing was
					// hit, the current item is kept, and with none yet the content stays where it is.
					var aPosition = currentState.startPosition;
					var aControl = FindClosestControl(ref aPosition);
					var aControlIndex = 0;
					bool aJumpToNextElement;
					if (aControl != null)
					{
						// Tapping the current item is a release, not a page change.
						aJumpToNextElement = !(mCurrentItem == aControl);
						for (var i = 0; i < mItems.Count; i++)
						{
							if (mItems[i] == aControl)
							{
								aControlIndex = i;
								break;
							}
						}
					}
					else
					{
						aControl = mCurrentItem;
						aControlIndex = mCurrentIndex;
						aJumpToNextElement = true;
					}
					if (aControl == null)
					{
						currentState.phase = DragPhase.None;
						return;
					}
					MoveTo(aControl, aControlIndex, aJumpToNextElement);
				}
			}
		}

		public void MoveTo(Control aItem)
		{
			// Null is ignored. An item not in the list is only logged.
			if (aItem == null) return;
			for (var i = 0; i < mItems.Count; i++)
			{
				if (mItems[i] == aItem)
				{
					MoveToIndex(i);
					return;
				}
			}

			AppGlobals.LogCategory(LogCat.GUI, "SwipeAnimator MoveTo " + aItem.Id + " not found");
		}

		public bool MoveToIndex(int aIndex)
		{
			// Out-of-range indexes change nothing and return false. MoveNext and MovePrevious rely
			// on this at the ends.
			if (aIndex < 0 || aIndex >= mItems.Count) return false;
			var aControl = mItems[aIndex];
			MoveTo(aControl, aIndex);
			return true;
		}

		public void MoveNext()
		{
			if (MoveToIndex(mCurrentIndex + 1))
			{
				needsReset = true;
			}
		}

		public void MovePrevious()
		{
			if (MoveToIndex(mCurrentIndex - 1))
			{
				needsReset = true;
			}
		}

		private List<Button> GetSubControlButtons(Control mainControl)
		{
			var aReturnValue = new List<Button>();
			// Depth-first search that lists each button before its descendants.
			foreach (var aControl in mainControl.GetSubviews())
			{
				if (aControl is Button)
				{
					aReturnValue.Add(aControl as Button);
				}
				aReturnValue.AddRange(GetSubControlButtons(aControl));
			}

			return aReturnValue;
		}

		public void Refresh()
		{
			CollectItems();
		}

		private void CollectItems()
		{
			// New lists replace the old ones, so Refresh also drops items that are no longer
			// present. Only direct children of the content canvas whose Id starts with "Content"
			// or "CanvasContent" are kept, in subview order.
			mItems = new List<Control>();
			mButtons = new List<Button>();
			var aChildren = mContent.GetSubviews();
			foreach (var aControl in aChildren)
			{
				if (aControl.Id.StartsWith("Content") || aControl.Id.StartsWith("CanvasContent"))
				{
					mItems.Add(aControl);
					mButtons.AddRange(GetSubControlButtons(aControl));
				}
			}

			var aContentSize = 0.0f;
			if (mItems.Count > 0)
			{
				aContentSize = base.GetControlSize(mItems[0]);
			}
			ContentSize = aContentSize * mItems.Count;
			AppGlobals.LogCategory(LogCat.GUI, "new content size: " + ContentSize);
		}

		public void RemoveItem(Control aControl)
		{
			var aIndex = mItems.FindIndex(aContent => aContent.Equals(aControl));
			if (aIndex >= 0)
			{
				// For vertical strips, each later item moves up by the removed item's height;
				// horizontal items are not moved.
				for (int i = aIndex + 1; i < mItems.Count; i++)
				{
					var aElement = mItems[i];
					if (axis == DragAxis.Vertical)
					{
						aElement.SetY(aElement.Bounds.y - aControl.Bounds.height);
					}
				}
				mItems.Remove(aControl);
				activeCanvas.GetSubviews().Remove(aControl);
				aControl.Destroy();
				var aContentSize = 0.0f;
				if (mItems.Count > 0)
				{
					aContentSize = base.GetControlSize(mItems[0]);
				}
				ContentSize = aContentSize * mItems.Count;

				AppGlobals.LogCategory(LogCat.GUI, "new content size: " + ContentSize);
			}
		}

		private Control FindClosestControl(ref Vector2 aPosition)
		{
			if (useTouchInput)
			{
				// Touch y is converted to top-down GUI coordinates and written back through ref.
				// MoveTo then passes that converted point to ContentReleased.
				aPosition.y = Screen.height - aPosition.y;
			}

			return FindClosestControl(aPosition);
		}

		private Control FindClosestControl(Vector2 aPosition)
		{
			if (mItems == null) return null;
			// Returns the first item whose bounds contain the point, not the nearest one, and null
			// when none does.
			for (var i = 0; i < mItems.Count; i++)
			{
				var aItem = mItems[i];
				if (aItem.Bounds.Contains(aPosition))
				{
					return aItem;
				}
			}

			return null;
		}

		private void UpdateElementVisibility(Control mainControl)
		{
			var aScrollPos = base.GetControlStart(activeCanvas);
			var aScrollEndPos = aScrollPos + base.GetControlSize(activeCanvas);
			var aCenter = GetControlAnchor(activeCanvas);
			var aStartPos = base.GetControlStart(mainControl);
			var aEndPos = aStartPos + base.GetControlSize(mainControl);
			var aPos = GetControlAnchor(mainControl);
			// An item lying wholly outside the viewport along the axis is culled.
			if (aEndPos < aScrollPos || aStartPos > aScrollEndPos)
			{
				mainControl.IsCulled = true;
			}
			else
			{
				mainControl.IsCulled = false;

				if (isActive)
				{
					var aIsRight = aPos - aCenter > 0;
					if (aIsRight)
					{
						var aRightLimit = aScrollEndPos + (base.GetControlSize(mainControl) * 0.5f);
						var aRange = aRightLimit - aCenter;
						// Alpha falls linearly from 1 at the viewport anchor toward a point half
						// an item past the viewport edge. For example, a viewport of 0..400
						// (centre 200) and an item at 300..500 give a range of 300 and an alpha of
						// 1 - 200/300 ≈ 0.33.
						var aAlpha = (aPos - aCenter) / aRange;
						mainControl.Color.a = 1 - aAlpha;
					}
					else
					{
						var aLeftLimit = aScrollPos - (base.GetControlSize(mainControl) * 0.5f);
						var aRange = aCenter - aLeftLimit;
						var aAlpha = (aCenter - aPos) / aRange;
						mainControl.Color.a = 1 - aAlpha;
					}
				}
			}

			// Each subview is tested and faded against its own bounds.
			foreach (var aControl in mainControl.GetSubviews())
			{
				UpdateElementVisibility(aControl);
			}
		}

		private void UpdateAllVisibility()
		{
			foreach (var aControl in mItems)
			{
				UpdateElementVisibility(aControl);
			}
		}

		public bool IsStill
		{
			get
			{
				// Still means that both delta components are under 5 px.
				return Mathf.Abs(currentState.delta.x) < 5f && Mathf.Abs(currentState.delta.y) < 5f;
			}
		}

		public Control GetCurrentItem()
		{
			return mCurrentItem;
		}

		private void MoveTo(Control aControl, int aIndex, bool aJumpToNextElement = true)
		{
			AppGlobals.LogCategory(LogCat.GUI, "Snap to: " + aControl.Id);
			mCurrentItem = aControl;
			// Setting the phase to Cancelled starts the easing in OnCancelled.
			currentState.phase = DragPhase.Cancelled;
			var aLastIndex = mCurrentIndex;
			mCurrentIndex = aIndex;

			if (mButtonLess != null) mButtonLess.Enabled = mCurrentIndex > 0;
			if (mButtonMore != null) mButtonMore.Enabled = mCurrentIndex < mItems.Count - 1;

			if (mDotSelected != null)
			{
				mDotSelected.IsVisible = true;
				var aDotSize = mDotSelected.Bounds.width;
				// Each dot is assumed to be as wide as the selected dot. For example, a width of
				// 20 at index 2 places it 40 past the dot strip.
				mDotSelected.SetX(mDots.Bounds.x + (aDotSize * mCurrentIndex));
			}

			if (!aJumpToNextElement)
			{
				var aPosition = currentState.startPosition;
				var aTouchedItem = FindClosestControl(ref aPosition);
				// With snapping enabled, a release over a different item redirects to that item
				// through the public MoveTo, which then reports PageChanged.
				if (aTouchedItem != null && SnapEnabled && aTouchedItem != mItems[mCurrentIndex])
				{
					MoveTo(aTouchedItem);
					return;
				}

				if (ContentReleased != null)
				{
					ContentReleased.Invoke(aTouchedItem, aPosition);
				}
			}
			else
			{
				// Receives the new and previous index, even when the two are equal.
				if (PageChanged != null)
				{
					PageChanged.Invoke(mCurrentIndex, aLastIndex);
				}
			}
		}

		public enum Alignment
		{
			Middle,

			Start,

			End
		}
	}
}
