using System;
using System.Collections.Generic;
using UnityEngine;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;

/// <summary>
/// Lets the player swipe between steering schemes, toggle camera tilt and set tilt sensitivity,
/// working on clones of the schemes.
/// </summary>
public class StateGameMobileRaceControls : State
{

	public Canvas CanvasSwipe;
	public Canvas CanvasSwipeContent;
	public Canvas CanvasContent;
	public Canvas CanvasSensitivity;
	public Canvas CanvasCamTilt;
	public Slider SliderSensitivity;
	public Image ImageDots;
	public Canvas CanvasDots;

	public SwipeUnit CurrentSwipeUnit;
	public DragInput.ToggleButton mButtonCamTilt;
	public bool CamTilt {
		get { return _camtilt; }
	}
	public List<SwipeUnit> SwipeUnits {
		get { return _swipeUnits; }
	}

	/// <summary>
	/// Fade time for the sensitivity panel going fully in or out.
	/// </summary>
	private const float sensitivityShowDuration = 0.3f; // s
	private const float swipeAngleRange = 20.0f; // deg
	private const float swipeHintDuration = 0.8f; // s
	private float lastTime;
	private bool moveSwipeImageLeft = false;
	private bool moveSwipeImage = false;

	private float sensitivityAlpha = 0;
	private float sensitivityAlphaGoal = 0;

	#region Private variables
	private bool _camtilt;
	private ModeGameRace mode;
	private float swipeAngle;
	private XmlDictionary<string> controlSettings;
	private bool userWasOnline;
	private DragInput.SwipeAnimator mControlSwipe;
	private List<SwipeUnit> _swipeUnits;
	private RaceControls.ControlSchemeSelector controlSelector;

	#endregion

	/// <summary>
	/// Applies the chosen scheme only when the selector reports a change, and stores the opposite
	/// online flag only if one was saved as true on entry.
	/// </summary>
	public override void OnExit()
	{
		if (controlSelector != null)
		{
			bool changed = controlSelector.SaveSettings();
			if (changed)
			{
				FetchOrCreate<Hud>().setControl(controlSelector.GetCurrentScheme());
				ControlNode.PostMessage(new ControlsPopup(), true);
			}
			if (userWasOnline)
			{
				controlSettings.OnlineSaved = !changed;
			}
		}

		// Units hold cloned schemes and duplicated canvases, so the list is dropped here and
		// rebuilt on every enter.
		SwipeUnits.Clear();
		_swipeUnits = null;

		base.OnExit();
	}

	public override void OnEnter()
	{
		base.OnEnter();
		mode = FetchOrCreate<ModeGameRace>();
		// Without a race running there are no live controls: the schemes are then read from the
		// profile, and the choice is saved there on exit all the same.
		controlSelector = (mode.LiveControls as RaceControls.ControlSchemeSelector) ?? new RaceControls.ControlSchemeSelector();
		controlSettings = FetchOrCreate<ProfileManager>().CurrentProfile.Controls;

		userWasOnline = controlSettings.OnlineSaved.HasValue() && controlSettings.OnlineSaved.GetValue();

		SetGuiLayout(Magic.Gui.Unity.Reader.GuiReader.ReadRoot(this, "StateGameRaceControls"));

		RootControl.LayoutChanged = LayoutSwipeUnits;

		// setup camera tilt button
		mButtonCamTilt = new DragInput.ToggleButton(CanvasCamTilt, toggleCamTilt);

		// loading complete, hide child controls...
		CanvasSensitivity.IsVisible = CanvasCamTilt.IsVisible = false;
		sensitivityAlpha = 0;
		// Must run before the swipe animator is built so its content canvas already holds every
		// duplicated scheme page.
		initSwipeElements();

		// setup swipe controls
		mControlSwipe = new DragInput.SwipeAnimator(CanvasSwipe, DragInput.DragController.DragAxis.Horizontal, DragInput.SwipeAnimator.Alignment.Middle);
		mControlSwipe.PageChanged = onControlActive;
		mControlSwipe.ContentReleased = onMove;
		moveSwipeImageLeft = false;
		// Starts mid-swing, halfway toward the right limit.
		swipeAngle = 0.5f;
		lastTime = -1;

		_camtilt = controlSelector.GetCameraTilt();
		mButtonCamTilt.SetOn(_camtilt);


		RootControl.Initialize();

		// events used after everthing has setup correctly, to ignore control-values caused by initial setup
		SliderSensitivity.ValueChanged = onSliderSensitivityChanged;
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();

		// Swiping is polled only while content is visible and no modal state blocks input.
		if ((mControlSwipe != null) && (CanvasContent != null) && CanvasContent.IsVisible && !IsDisabledByModalState)
		{
			mControlSwipe.Update();
		}

		if (lastTime < 0)
		{
			lastTime = Utilities.AppGlobals.AppTimeSeconds();
		}
		float deltaTime = Utilities.AppGlobals.AppTimeSeconds() - lastTime;
		lastTime = Utilities.AppGlobals.AppTimeSeconds();

		// move swipe image
		moveSwipeImageUpdate(deltaTime);
		moveSensitivityUpdate(deltaTime);
	}

	/// <summary>
	/// Runs when the root control has been laid out; lays pages side by side and opens on the
	/// selector's current scheme.
	/// </summary>
	protected void LayoutSwipeUnits()
	{
		// Falls back to the first page if the current index matches none; an empty list throws
		// here.
		SwipeUnit unitToUse = SwipeUnits[0];

		int index = 0;
		foreach (SwipeUnit unit in SwipeUnits)
		{
			// Page n sits n page widths into the content, e.g. the third page of width 300 at 600.
			unit.Canvas.SetX(CanvasSwipeContent.Bounds.x + index * unit.Canvas.Bounds.width);
			if (index == controlSelector.GetCurrentIndex())
			{
				unitToUse = SwipeUnits[index];
			}
			index++;
		}

		Rect swipeDotSize = ImageDots.Bounds;
		// Centres the dot strip under the swipe area: with width 400 and normalized width 0.3 it
		// shifts by 400 * 0.7 / 2 = 140.
		float swipeDotWidth = swipeDotSize.width * (1 - ImageDots.UnscaledBounds.width) / 2;
		CanvasDots.SetX(CanvasSwipe.Bounds.xMin + swipeDotWidth);

		mControlSwipe.Activate();
		bool isTiltControl = unitToUse.scheme is Game.TiltSteeringControl;
		CanvasSensitivity.IsVisible = CanvasCamTilt.IsVisible = isTiltControl;

		// Snaps the panel straight to full or zero alpha, with no fade, on first layout.
		sensitivityAlpha = (!isTiltControl) ? 0 : 1;
		mControlSwipe.MoveTo(unitToUse.Canvas);
		onCamTiltChange();
	}

	private void toggleCamTilt()
	{
		// only visible if a tilt steering scheme is selected
		if (CurrentSwipeUnit.scheme is Game.TiltSteeringControl)
		{
			_camtilt = !_camtilt;
			onCamTiltChange();
		}
	}

	/// <summary>
	/// Any release of swiped content posts an info popup message; a null sender is ignored.
	/// </summary>
	private void onMove(Control Sender, Vector2 Delta)
	{
		if (Sender != null)
		{
			ControlNode.PostMessage(new Racing.ControlInfoPopup(), true);
		}
	}


	/// <summary>
	/// Always records the new page, but refreshes tilt state only when the page actually changed.
	/// </summary>
	void onControlActive(int Index, int OldIndex)
	{
		CurrentSwipeUnit = SwipeUnits[Index];
		if (Index == OldIndex)
		{
			return;
		}
		
		onCamTiltChange();
	}

	void sliderSensitivityChanged()
	{
		// only visible if a tilt steering scheme is selected
		if (CurrentSwipeUnit.scheme is Game.TiltSteeringControl)
		{
			(CurrentSwipeUnit.scheme as Game.TiltSteeringControl).SetSensitivity(SliderSensitivity.Value);
		}
	}

	void initSwipeElements()
	{
		_swipeUnits = new List<SwipeUnit>();

		Canvas controlCanvas = this.RootControl.GetControlById<Canvas>("CanvasControl");
		controlCanvas.IsVisible = false;

		// create a list of all supporded controls + their display
		foreach (Game.ControlScheme control in controlSelector.GetControls())
		{
			Canvas	duplicatedElement = (Canvas)controlCanvas.Clone(true);
			CanvasSwipeContent.Add(duplicatedElement);
			duplicatedElement.IsVisible = true;
			duplicatedElement.Id = "Content" + control.ControlKey;

			Image imageElement = duplicatedElement.GetControlById<Image>("ImageControls");
			imageElement.SetImage(AssetBundleManager.LoadAsset(this, "Gui/Textures/Scheme_" + control.ControlKey + ".png") as Texture2D);

			SwipeUnit element = new SwipeUnit();
			// Each unit edits a clone, so sensitivity changes reach the live control only through
			// the selector, not through these copies.
			element.scheme = (Game.ControlScheme)control.Clone();
			element.schemeName = control.ControlKey;
			element.Canvas = duplicatedElement;
			element.Canvas.IsVisible = true;
			element.Image = imageElement;
			SwipeUnits.Add(element);
		}

		// setup swipe hints
		Rect hintDimensions = ImageDots.UnscaledBounds;
		// One tenth of the width per scheme, capped at full width from ten schemes up.
		hintDimensions.width = Mathf.Clamp01(_swipeUnits.Count * 0.1f);
		ImageDots.UnscaledBounds = hintDimensions;
	}

	/// <summary>
	/// Sets alpha on the whole subtree and hides controls at zero so faded parts no longer take
	/// input.
	/// </summary>
	void setVisible(Control Control, float Visible01)
	{
		Control.Color.a = Visible01;
		Control.IsVisible = (Visible01 > 0);
		foreach (Control subControl in Control.GetSubviews())
		{
			setVisible(subControl, Visible01);
		}
	}

	void moveSensitivityUpdate(float DeltaTime)
	{
		// Exact equality is reached because the clamp pins sensitivityAlpha to 0 or 1, the only goal
		// values.
		bool isCompleteVisibilityGoalReached = sensitivityAlpha == sensitivityAlphaGoal;
		if (!isCompleteVisibilityGoalReached)
		{
			// change visibility towards goal
			int directionFactor = (sensitivityAlpha > sensitivityAlphaGoal) ? -1 : 1;
			// Example: delta 0.05 / 0.3 changes visibility by about 0.17 per frame, about six
			// frames for a full fade.
			float moveSpeed = DeltaTime / sensitivityShowDuration * directionFactor;
			sensitivityAlpha += moveSpeed;
			sensitivityAlpha = Mathf.Clamp(sensitivityAlpha, 0.0f, 1.0f);
			mButtonCamTilt.SetAlpha(sensitivityAlpha);
			setVisible(CanvasSensitivity, sensitivityAlpha);
		}
	}

	void moveSwipeImageUpdate(float DeltaTime)
	{
		if (moveSwipeImage)
		{
			if ((swipeAngle == 1.0f) || (swipeAngle == -1.0f))
			{
				moveSwipeImageLeft = !moveSwipeImageLeft;
			}

			float moveSpeed = DeltaTime / swipeHintDuration * ((!moveSwipeImageLeft) ? 1 : -1);
			swipeAngle += moveSpeed;
			swipeAngle = Mathf.Clamp(swipeAngle, -1.0f, 1.0f);
			CurrentSwipeUnit.Image.SetRotation(swipeAngle * swipeAngleRange, true);
		}
	}

	private void onCamTiltChange()
	{
		Game.ControlScheme scheme = CurrentSwipeUnit.scheme;
		// The panel fades in only for tilt steering and out for every other scheme.
		sensitivityAlphaGoal = (!(scheme is Game.TiltSteeringControl)) ? 0 : 1;

		if (scheme is Game.TiltSteeringControl)
		{
			// Writing the slider here fires its change handler, which writes the same value back
			// to the scheme.
			SliderSensitivity.Value = (scheme as Game.TiltSteeringControl).GetSensitivity();
			moveSwipeImage = true;
		} else {
			moveSwipeImage = false;
			CurrentSwipeUnit.Image.SetRotation(0.0f, true);  // set default angle
		}
	}

	private void onSliderSensitivityChanged(Slider Sender)
	{
		sliderSensitivityChanged();
	}


	public class ControlsPopup
	{
	}

	/// <summary>
	/// Value type: copies taken from the list do not share assignments with the stored entry.
	/// </summary>
	public struct SwipeUnit
	{
		public Game.ControlScheme scheme;
		public Canvas Canvas;
		public Image Image;
		public string schemeName;
		public int index;
	}
}
