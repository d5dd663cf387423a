using System;
using System.Collections.Generic;
using Appearance;
using DragInput;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Utilities;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

/// <summary>
/// The menu's mode selection (layout "StateGameMenuModeSelection"), under the top bar: the edition's
/// race modes, the tracks of the user's game type in the pages of the track catalog, and the
/// weathers in the slide-up menu. Choosing a track stores the choice in the user config, saves, and
/// goes to the play mode; Back returns to the main menu.
/// </summary>
public class StateGameMenuModeSelection : StateGameMenuBar
{
	/// <summary>
	/// The game types; a track setting lists the types it belongs to.
	/// </summary>
	public enum GameType
	{
		RACE
	}

	public Button ButtonBack;

	public Button ButtonMode;

	public Button ButtonWeather;

	public Label LabelSelection;

	protected TrackCatalog Catalog;

	private SwipeAnimator swipe;

	private GameMode gameMode;

	private Weather weather;

	public override void OnEnter()
	{
		base.OnEnter();
		this.SetGuiLayout(GuiReader.ReadRoot(this, "StateGameMenuModeSelection"));
		if (this.RootControl == null)
		{
			return;
		}
		this.PushState<StateTopBar>();
		XmlGameUserConfig config = (XmlGameUserConfig)State.FetchOrCreate<UserConfigManager>().Config;
		List<GameMode> modes = ((XmlGameEdition)State.FetchOrCreate<GameArgumentsBase>().Edition).GetGameModes();
		this.gameMode = modes.Contains(config.GameMode) || modes.Count == 0 ? config.GameMode : modes[0];
		this.weather = (Weather)config.Weather;
		this.AddChoices(this.ButtonMode, modes, "StateMenuModeSelection.", delegate (GameMode mode) { this.gameMode = mode; });
		this.AddChoices(this.ButtonWeather, (Weather[])Enum.GetValues(typeof(Weather)), string.Empty, delegate (Weather value) { this.weather = value; });
		this.Catalog = new TrackCatalog(this, this.OnTrackSelected);
		this.Catalog.UpdatePageIndices();
		this.swipe = new SwipeAnimator(this.CanvasContent, DragController.DragAxis.Horizontal, SwipeAnimator.Alignment.Middle);
		this.ButtonBack.OnClick = delegate (Button button)
		{
			this.DismissHintFor(button);
			this.OnRefreshRequested();
		};
		this.InitializeMenu();
		this.swipe.Activate();
		this.swipe.MoveToIndex(0);
		this.ShowSelection();
		AppGlobals.LogCategory(LogCat.MENU, "StateGameMenuModeSelection: " + modes.Count + " modes, " + this.Catalog.PageCount() + " track pages");
	}

	/// <summary>
	/// The track pages swipe while the content is shown and no modal state blocks input.
	/// </summary>
	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		if (this.swipe != null && this.CanvasContent.IsVisible && !this.IsDisabledByModalState)
		{
			this.swipe.Update();
		}
	}

	/// <summary>
	/// Back and the back key close the sub-menu on top, else return to the main menu.
	/// </summary>
	protected override void OnRefreshRequested()
	{
		base.OnRefreshRequested();
		if (!this.TryCloseState())
		{
			this.OpenSaveGameThen(this.GoBack);
		}
	}

	/// <summary>
	/// One copy of the template button per value, side by side; clicking one chooses its value.
	/// </summary>
	private void AddChoices<T>(Button template, IEnumerable<T> values, string keyPrefix, Action<T> choose)
	{
		template.IsVisible = false;
		int index = 0;
		foreach (T value in values)
		{
			T choice = value;
			Button button = (Button)template.Clone(true);
			template.Parent.Add(button);
			button.Id = template.Id + value;
			button.IsVisible = true;
			button.Text = Localizer.Translate(keyPrefix + value);
			button.OnClick = delegate (Button clicked)
			{
				choose(choice);
				this.ShowSelection();
			};
			button.SetX(template.Bounds.x + (index * template.Bounds.width * 1.1f));
			index++;
		}
	}

	private void ShowSelection()
	{
		this.LabelSelection.Text = Localizer.Translate("StateMenuModeSelection." + this.gameMode) + ", " + Localizer.Translate(this.weather.ToString());
	}

	private void OnTrackSelected(TrackCard card)
	{
		XmlGameUserConfig config = (XmlGameUserConfig)State.FetchOrCreate<UserConfigManager>().Config;
		config.TrackName = card.TrackName();
		config.GameMode = this.gameMode;
		config.Weather = (int)this.weather;
		this.DismissHintFor(this.RootControl.GetControlById<Control>("CanvasSwipeContent"));
		State.FetchOrCreate<UserConfigManager>().save();
		AppGlobals.LogCategory(LogCat.MENU, "StateGameMenuModeSelection: " + config.TrackName + ", " + config.GameMode + ", " + this.weather);
		this.PopThenInvoke(State.FetchOrCreate<ModeMenu>().GotoModePlayAction);
	}

	private void GoBack()
	{
		this.SwitchState(State.FetchOrCreate<StateGameMenuMain>());
	}
}
