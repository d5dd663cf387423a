/*
 * Shows a picture of the active control scheme during a race and, for tilt steering, rocks it back
 * and forth as a hint. OnEnter picks the picture and decides whether to animate, or hides the
 * whole canvas. UpdateOrdered then turns the image a little each frame.
 */
using UnityEngine;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;

public class StateGameMobileRaceControlHint : State
{

	public Canvas CanvasControls;
	public Image ImageControls;

	#region Private variables
	/// <summary>
	/// Swing position from -1 to 1; the rotation is this times swipeAngleRange, so -20 to 20
	/// degrees.
	/// </summary>
	private float direction;
	private bool toLeft;
	private bool moves;
	private float lastTime;
	private const float moveDuration = 0.8f; // s
	private const float swipeAngleRange = 20.0f; // deg
	#endregion

	public StateGameMobileRaceControlHint()
	{
	}

	public override void OnEnter()
	{
		base.OnEnter();
		toLeft = false;
		direction = 0.5f;
		// A negative value marks that no frame has run yet, so the first update gets a delta of
		// zero.
		lastTime = -1;

		SetGuiLayout(Magic.Gui.Unity.Reader.GuiReader.ReadRoot(this, "StateGameRaceControlHint"));

		ModeGameRace mode = FetchOrCreate<ModeGameRace>();
		XmlGameUserConfig cfg = (XmlGameUserConfig)FetchOrCreate<UserConfigManager>().Config;
		if (cfg.ShowControlHint && (mode.LiveControls != null))
		{
			// Assumes LiveControls is a ControlSchemeSelector; any other type gives null here and
			// throws on GetCurrentScheme.
			Game.ControlScheme control = (mode.LiveControls as RaceControls.ControlSchemeSelector).GetCurrentScheme();

			Texture2D schemeTexture = AssetBundleManager.LoadAsset(this, "Gui/Textures/Scheme_" + control.ControlKey + ".png") as Texture2D;
			ImageControls.SetImage(schemeTexture);

			// Only tilt steering animates; any other scheme shows the picture still, at angle
			// zero.
			if (control is Game.TiltSteeringControl)
			{
				moves = true;

			} else {

				moves = false;
				ImageControls.SetRotation(0.0f, true);  // set default angle

			}

		} else {

			// hide complete dialog
			CanvasControls.IsVisible = false;
		}
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();

		// On the first frame after entry, lastTime is set to now, so deltaTime is 0 and the image
		// stays put.
		if (lastTime < 0)
		{
			lastTime = Utilities.AppGlobals.AppTimeSeconds();
		}
		float deltaTime = Utilities.AppGlobals.AppTimeSeconds() - lastTime;
		lastTime = Utilities.AppGlobals.AppTimeSeconds();

		// move swipe image

		if (moves)
		{
			// Exact comparison works because the clamp below pins direction to exactly -1 or 1 at
			// the ends.
			if ((direction == 1.0f) || (direction == -1.0f))
			{
				toLeft = !toLeft;
			}

			// Speed is 1/0.8 = 1.25 units per second, so a sweep from -1 to 1 takes 1.6 s;
			// starting at 0.5 going right, it reaches 1 after 0.4 s.
			float moveSpeed = deltaTime / moveDuration * ((!toLeft) ? 1 : -1);
			direction += moveSpeed;
			direction = Mathf.Clamp(direction, -1.0f, 1.0f);
			ImageControls.SetRotation(direction * swipeAngleRange, true);
		}
	}

}
