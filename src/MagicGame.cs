/*
 * Game-specific startup: it sets localizer variables, applies sound volumes from the user
 * configuration, adds the menu bar, and links the menu and play modes so each can switch to the
 * other through this object. RestartGame repeats the localizer step so a language change applies
 * at run time.
 */
using Magic.Game.Common.User;
using System;

public class MagicGame : MagicApplication
{
    public override void StopApplication()
    {
        base.StopApplication();
    }

    public override void StartApplication()
    {
        base.StartApplication();
        this.readStrings();
        this.ApplySoundVolumes();
        ControlNode.Instance.AddChild(State.FetchOrCreate<MenuBarManager>());
        // Each mode receives a delegate bound to this instance rather than switching modes itself;
        // ChangeMode is called with 0 in both.
        State.FetchOrCreate<ModeMenu>().GotoModePlayAction = new Action(this.GotoModePlay);
        State.FetchOrCreate<ModePlay>().GotoModeMenuAction = new Action(this.GotoModeMenu);
    }

    public override void HandleEvent(object eventData, ref bool handled)
    {
        base.HandleEvent(eventData, ref handled);
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();
    }

    public virtual void GotoModeMenu()
    {
        this.ChangeMode<ModeMenu>(0);
    }

    public virtual void GotoModePlay()
    {
        this.ChangeMode<ModePlay>(0);
    }

    /// <summary>
    /// Localizer settings are read again before Localizer.ReloadTables() and the control refresh run, so that
    /// a language change takes effect.
    /// </summary>
    public void RestartGame()
    {
        this.readStrings();
        Utilities.Localizer.ReloadTables();
        Magic.Gui.Unity.Controls.Control.RefreshLayouts(ControlNode.Instance);
        ControlNode.PostMessage(new CultureResolver.languageChange(), false);
    }

    public void ApplySoundVolumes()
    {
        UnityEngine.AudioListener.volume = this.GetSoundVolume("VOLUME");
        SoundGroupManager soundGroup = State.FetchOrCreate<SoundGroupManager>();
        soundGroup.SetGroupVolume(SoundGroupManager.SoundGroup.AMBIENCE, this.GetSoundVolume(SoundGroupManager.SoundGroup.AMBIENCE.ToString()));
        soundGroup.SetGroupVolume(SoundGroupManager.SoundGroup.MUSIC, this.GetSoundVolume(SoundGroupManager.SoundGroup.MUSIC.ToString()));
        soundGroup.SetGroupVolume(SoundGroupManager.SoundGroup.PLAYER, this.GetSoundVolume(SoundGroupManager.SoundGroup.PLAYER.ToString()));
        soundGroup.SetGroupVolume(SoundGroupManager.SoundGroup.STARTBEEP, this.GetSoundVolume(SoundGroupManager.SoundGroup.STARTBEEP.ToString()));
    }

    private float GetSoundVolume(string id)
    {
        // A volume is looked up first in the user's config, then in the default XmlUserConfig
        // document, and is 1 when neither has the id. For example, MUSIC absent from the user's
        // config but set to 0.6 in the default document gives 0.6.
        SoundGroupPair pair = State.FetchOrCreate<UserConfigManager>().Config.SoundVolumes.Find(p => p.Id == id) ?? Nullables.ConfigLoader.GetDocument<XmlUserConfig>().SoundVolumes.Find(p => p.Id == id);
        return (pair != null) ? pair.Value : 1f;
    }

    private void readStrings()
    {
        XmlUserConfig config = State.FetchOrCreate<UserConfigManager>().Config;
        GameArgumentsBase game = State.FetchOrCreate<GameArgumentsBase>();
        XmlAppEdition edition = game.Edition;
        // Variables are cleared first so none from an earlier call survive; platform is always set
        // to the fixed value Android.
        Utilities.Localizer.ClearVariables();
        Utilities.Localizer.SetVariable("language", config.Language);
        Utilities.Localizer.SetVariable("edition", edition.Id);
        Utilities.Localizer.SetVariable("platform", "Android");
        Utilities.Localizer.SetVariable("package", game.PackageTemplateId);
    }
}
