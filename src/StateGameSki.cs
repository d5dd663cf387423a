using Game;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

/// <summary>
/// The ski editor (layout "StateGameSki"), a sub-menu of the race start menu: the race hands it
/// the live skier's ski (SetSki); its sliders set the ski's carve, grip and speed (0..1). When it
/// closes, the start menu reads EditedSki and whether it changed.
/// </summary>
public class StateGameSki : State
{
	public Slider SliderCarve;

	public Slider SliderGrip;

	public Slider SliderSpeed;

	/// <summary>
	/// The ski could not be changed while the editor was open; the start menu then applies nothing.
	/// </summary>
	public bool WasLocked;

	public RaceKey EditedSki = new RaceKey();

	private RaceKey handedSki = new RaceKey();

	/// <summary>
	/// The ski to edit.
	/// </summary>
	public void SetSki(RaceKey ski)
	{
		this.handedSki = new RaceKey(ski);
		this.EditedSki = new RaceKey(ski);
		this.WasLocked = false;
	}

	public bool HasSkiChanged
	{
		get
		{
			return this.EditedSki.carve != this.handedSki.carve || this.EditedSki.grip != this.handedSki.grip || this.EditedSki.speed != this.handedSki.speed;
		}
	}

	public override void OnEnter()
	{
		base.OnEnter();
		this.SetGuiLayout(GuiReader.ReadRoot(this, "StateGameSki"));
		this.SliderCarve.Value = (float)this.EditedSki.carve;
		this.SliderGrip.Value = (float)this.EditedSki.grip;
		this.SliderSpeed.Value = (float)this.EditedSki.speed;
		this.SliderCarve.ValueChanged = delegate (Slider slider) { this.EditedSki.carve = slider.Value; };
		this.SliderGrip.ValueChanged = delegate (Slider slider) { this.EditedSki.grip = slider.Value; };
		this.SliderSpeed.ValueChanged = delegate (Slider slider) { this.EditedSki.speed = slider.Value; };
	}
}
