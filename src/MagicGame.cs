using Magic.Game.Common.User;
using System;

public class MagicGame : MagicApplication
{
    public MagicGame()
    {
    }

    public override void A()
    {
        base.A();
    }

    /// <summary>
    /// Strings are read and volumes applied before the menu bar and the mode switch actions are
    /// wired up.
    /// </summary>
    public override void a()
    {
        base.a();
        this.readStrings();
        this.ApplySoundVolumes();
        ControlNode.Instance.AddChild(State.FetchOrCreate<MenuBarManager>());
        State.FetchOrCreate<ModeMenu>().GotoModePlayAction = new Action(this.GotoModePlay);
        State.FetchOrCreate<ModePlay>().GotoModeMenuAction = new Action(this.GotoModeMenu);
    }

    public override void HandleEvent(object obj, ref bool flag)
    {
        base.HandleEvent(obj, ref flag);
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();
    }

    public virtual void GotoModeMenu()
    {
        this.b<ModeMenu>(0);
    }

    public virtual void GotoModePlay()
    {
        this.b<ModePlay>(0);
    }

    /// <summary>
    /// Localizer settings are read again before Localizer.b() and the control refresh run, so that
    /// a language change takes effect.
    /// </summary>
    public void RestartGame()
    {
        this.readStrings();
        Utilities.Localizer.b();
        Magic.Gui.Unity.Controls.Control.RefreshLayouts(ControlNode.Instance);
        ControlNode.PostMessage(new CultureResolver.languageChange(), false);
    }

    public void ApplySoundVolumes()
    {
        UnityEngine.AudioListener.volume = this.GetSoundVolume("VOLUME");
        SoundGroupManager soundGroup = State.FetchOrCreate<SoundGroupManager>();
        float value = this.GetSoundVolume(SoundGroupManager.SoundGroup.AMBIENCE.ToString());
        soundGroup.a(SoundGroupManager.SoundGroup.AMBIENCE, value);
        soundGroup.a(SoundGroupManager.SoundGroup.MUSIC, this.GetSoundVolume(SoundGroupManager.SoundGroup.MUSIC.ToString()));
        soundGroup.a(SoundGroupManager.SoundGroup.PLAYER, this.GetSoundVolume(SoundGroupManager.SoundGroup.PLAYER.ToString()));
        soundGroup.a(SoundGroupManager.SoundGroup.STARTBEEP, this.GetSoundVolume(SoundGroupManager.SoundGroup.STARTBEEP.ToString()));
    }

    /// <summary>
    /// The user config is searched first, then the defaults from ConfigLoader. A group found in
    /// neither plays at full volume 1.
    /// </summary>
    private float GetSoundVolume(string id)
    {
        SoundGroupPair pair = State.FetchOrCreate<UserConfigManager>().Config.SoundVolumes.Find(p => p.Id == id) ?? Nullables.ConfigLoader.B<XmlUserConfig>().SoundVolumes.Find(p => p.Id == id);
        return (pair != null) ? pair.Value : 1f;
    }

    private void readStrings()
    {
        XmlUserConfig config = State.FetchOrCreate<UserConfigManager>().Config;
        GameArgumentsBase game = State.FetchOrCreate<GameArgumentsBase>();
        XmlAppEdition edition = game.Edition;
        Utilities.Localizer.C();
        Utilities.Localizer.A("language", config.Language);
        Utilities.Localizer.A("edition", edition.Id);
        // The platform value is always Android here, whatever the runtime platform is.
        Utilities.Localizer.A("platform", "Android");
        Utilities.Localizer.A("package", game.PackageTemplateId);
    }
}
