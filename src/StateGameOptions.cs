using System;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

/// <summary>
/// The options screen (layout "StateGameOptions"): a slider per sound volume ("Slider" + the volume's
/// id), kept in the user config and applied at once; a radio button per language (group
/// "Language", id "RadioButtonLanguage" + the language), which restarts the strings and tells the
/// states; ButtonControls has the menu bar open the steering controls chooser.
/// </summary>
public class StateGameOptions : State
{
	public Button ButtonControls;

	public override void OnEnter()
	{
		base.OnEnter();
		SetGuiLayout(GuiReader.ReadRoot(this, "StateGameOptions"));
		XmlUserConfig config = FetchOrCreate<UserConfigManager>().Config;
		foreach (Slider slider in RootControl.GetAllControlsByType<Slider>())
		{
			string id = slider.Id.Substring("Slider".Length);
			SoundGroupPair pair = config.SoundVolumes.Find(p => p.Id == id) ?? Nullables.ConfigLoader.GetDocument<XmlUserConfig>().SoundVolumes.Find(p => p.Id == id);
			slider.Value = (pair != null) ? pair.Value : 1f;
			slider.ValueChanged = OnVolumeChanged;
		}
		foreach (RadioButton radio in RootControl.GetAllControlsByType<RadioButton>())
		{
			radio.Selected = radio.Id == "RadioButtonLanguage" + config.Language;
			radio.OnClick = OnLanguageClicked;
		}
		ButtonControls.OnClick = OnControlsClicked;
	}

	private void OnVolumeChanged(Slider slider)
	{
		XmlUserConfig config = FetchOrCreate<UserConfigManager>().Config;
		string id = slider.Id.Substring("Slider".Length);
		SoundGroupPair pair = config.SoundVolumes.Find(p => p.Id == id);
		if (pair == null)
		{
			pair = new SoundGroupPair { Id = id };
			config.SoundVolumes.Add(pair);
		}
		pair.Value = slider.Value;
		FetchOrCreate<UserConfigManager>().save();
		FetchOrCreate<MagicGame>().ApplySoundVolumes();
	}

	private void OnLanguageClicked(Button button)
	{
		string language = button.Id.Substring("RadioButtonLanguage".Length);
		XmlUserConfig config = FetchOrCreate<UserConfigManager>().Config;
		if (language == config.Language)
		{
			return;
		}
		config.Language = language;
		FetchOrCreate<UserConfigManager>().save();
		FetchOrCreate<MagicGame>().RestartGame();
	}

	/// <summary>
	/// The menu bar that opened the options stacks the controls chooser over them.
	/// </summary>
	private void OnControlsClicked(Button button)
	{
		Racing.IStatePushRequest request = new Racing.IStatePushRequest();
		request.SecondaryState = FetchOrCreate<StateGameMobileRaceControls>();
		ControlNode.PostMessage(request, false);
	}
}
