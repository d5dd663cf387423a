/*
 * Starts the game through GameHost and checks what it reads from and writes to the save folder,
 * PlayerPrefs, the update cache, the localizer and the config sections. Managers are shared
 * through State.FetchOrCreate, and host.Start makes a fresh world on the same save folder, so a
 * second start reads what the first one wrote. Tests often change a file on disk between two
 * starts to see that the game reads it back.
 */
using System.IO;
using Magic.Game.Common.Profile;
using Nullables;
using UnityEngine;
using Utilities;
using Xunit;

public class DataStartTests
{
    private static string SavedLanguage(GameHost host)
    {
        // Reads UserConfig.xml straight from disk, so it shows what was saved rather than what the
        // manager holds.
        return ((XmlUserConfig)XmlTools.LoadXml(Path.Combine(host.Save, "UserConfig.xml"), null, true)).Language;
    }

    /// <summary>
    /// The saves and the credentials of an older install.
    /// </summary>
    private static void WriteOldSaves(GameHost host)
    {
        // The nickname pref stands for the credentials the first start must clear.
        PlayerPrefs.SetString("nickname", "Old");
        XmlTools.SaveXml(Path.Combine(host.Save, "UserConfig.xml"), new XmlGameUserConfig { Language = "de" });
        XmlProfiles profiles = new XmlProfiles();
        profiles.ProfilList.Add(new XmlGameProfile { Player = new XmlPlayer { Nickname = "Old" } });
        XmlTools.SaveXml(Path.Combine(host.Save, "Profiles.xml"), profiles);
        XmlOfflineProfiles offline = new XmlOfflineProfiles();
        offline.ProfilList.Add(new XmlOfflineProfile("Old"));
        XmlTools.SaveXml(Path.Combine(host.Save, "OfflineProfiles.xml"), offline);
    }

    // Job 3: the first start clears the credentials and deletes the old saves once, then records OC21PROD;
    // the next start deletes nothing.
    [Fact]
    public void FirstStartDeletesTheOldSavesOnce()
    {
        using (GameHost host = new GameHost())
        {
            WriteOldSaves(host);
            host.Start();
            host.Reach<StateGameMenuMain>();
            // After the first start the German config and the "Old" profiles are gone: the pref is
            // empty, both profiles are the default user and the saved language is "en".
            Assert.Equal("OC21PROD", PlayerPrefs.GetString("ocversion"));
            Assert.Equal("", PlayerPrefs.GetString("nickname"));
            Assert.Equal("DefaultUser", State.FetchOrCreate<OfflineProfileManager>().CurrentProfile.Nickname);
            Assert.Equal("en", SavedLanguage(host));
            Assert.Equal("DefaultUser", State.FetchOrCreate<ProfileManager>().CurrentProfile.Player.Nickname);

            // The same old saves are written again, but since "ocversion" is now recorded this
            // start keeps them all.
            WriteOldSaves(host);
            host.Start();
            host.Reach<StateGameMenuMain>();
            Assert.Equal("Old", PlayerPrefs.GetString("nickname"));
            Assert.Equal("de", State.FetchOrCreate<UserConfigManager>().Config.Language);
            Assert.Equal("Old", State.FetchOrCreate<ProfileManager>().CurrentProfile.Player.Nickname);
            Assert.Equal("Old", State.FetchOrCreate<OfflineProfileManager>().CurrentProfile.Nickname);
        }
    }

    private static ScriptSoundGroup Sound(SoundGroupManager.SoundGroup group)
    {
        GameObject gameObject = new GameObject(group.ToString());
        // The starting volume 0.2 matches none of the expected values, so each passing check
        // proves the game set the volume.
        gameObject.AddComponent<AudioSource>().volume = 0.2f;
        ScriptSoundGroup sound = gameObject.AddComponent<ScriptSoundGroup>();
        sound.SoundGroup = group;
        return sound;
    }

    // Job 4: the user config and the profiles are saved and read back; the stored volumes are applied (a group
    // missing from the user config takes the config's default, one found nowhere plays at 1).
    [Fact]
    public void SavedSettingsAreReadBackAndTheirVolumesApplied()
    {
        using (GameHost host = new GameHost())
        {
            host.Reach<StateGameMenuMain>();
            Assert.Equal("en", SavedLanguage(host));
            XmlUserConfig config = State.FetchOrCreate<UserConfigManager>().Config;
            // VOLUME is the master volume: its 0.3 shows up on AudioListener.volume, not on a
            // sound group.
            config.SoundVolumes.Find(pair => pair.Id == "VOLUME").Value = 0.3f;
            config.SoundVolumes.Find(pair => pair.Id == "MUSIC").Value = 0.5f;
            // With AMBIENCE removed, its group must fall back to the 0.8 asserted below.
            config.SoundVolumes.RemoveAll(pair => pair.Id == "AMBIENCE");
            State.FetchOrCreate<UserConfigManager>().save();
            State.FetchOrCreate<ProfileManager>().CurrentProfile.Player.Nickname = "Racer";
            State.FetchOrCreate<ProfileManager>().save();

            // Restarting makes the game read the saved config and profile back from disk.
            host.Start();
            host.Reach<StateGameMenuMain>();
            ScriptSoundGroup music = Sound(SoundGroupManager.SoundGroup.MUSIC);
            ScriptSoundGroup ambience = Sound(SoundGroupManager.SoundGroup.AMBIENCE);
            ScriptSoundGroup beep = Sound(SoundGroupManager.SoundGroup.STARTBEEP);
            // The new sound components get one frame to apply their stored volumes before the
            // checks.
            EngineHost.RunFrame();
            Assert.Equal(0.3f, AudioListener.volume);
            Assert.Equal(0.5f, music.AudioSource.volume);
            Assert.Equal(0.8f, ambience.AudioSource.volume);
            // STARTBEEP has no volume in the user config or in the defaults, so it plays at 1.
            Assert.Equal(1f, beep.AudioSource.volume);
            Assert.Equal("Racer", State.FetchOrCreate<ProfileManager>().CurrentProfile.Player.Nickname);

            // A one-shot sound fading in plays.
            beep.AudioSource.clip = new AudioClip { length = 5f };
            beep.FadeIn(0.5f);
            // The clip lasts 5 seconds and the fade 0.5, so after twenty frames the sound should
            // still be playing.
            EngineHost.RunFrames(20);
            Assert.True(beep.AudioSource.isPlaying);
        }
    }

    private static XmlCachedVersionInfo CachedVersion(GameHost host)
    {
        // Reads the cached version file from disk, not from the UpdateManager.
        return (XmlCachedVersionInfo)XmlTools.LoadXml(Path.Combine(host.Save, "UpdateManager/cachedversion.xml"), null, true);
    }

    // Job 5: UpdateManager writes cachedversion.xml under the save folder and reads it back on the next start.
    [Fact]
    public void CachedContentVersionIsWrittenAndReadBack()
    {
        using (GameHost host = new GameHost())
        {
            // RunUntil gives up after 300 frames and returns false, which fails the test.
            Assert.True(host.RunUntil(() => State.FetchOrCreate<UpdateManager>().IsInitialized()));
            Assert.Equal(1, CachedVersion(host).Id);
            XmlCachedVersionInfo later = CachedVersion(host);
            later.Id = 7;
            // The file is changed on disk, so the next start must read Id 7 from it.
            XmlTools.SaveXml(Path.Combine(host.Save, "UpdateManager/cachedversion.xml"), later);

            host.Start();
            Assert.True(host.RunUntil(() => State.FetchOrCreate<UpdateManager>().IsInitialized()));
            Assert.Equal(7, State.FetchOrCreate<UpdateManager>().ClientVersion);
            State.FetchOrCreate<UpdateManager>().EnableSafeMode();
            // EnableSafeMode must write the flag to the file, since it is checked by reading the
            // file again.
            Assert.True(CachedVersion(host).SafeMode);
        }
    }

    // The cached version moves on to the newest version reachable without a new client; a bundle is found in
    // the newest version up to it that lists it.
    [Fact]
    public void CachedVersionMovesToTheNewestReachableOne()
    {
        // The copied version history has versions 1 to 4; 2 and 3 keep the main bundle and 4 does
        // not, since a missing MainBundleChanged reads as true. Starting from 1, the newest
        // version reachable is therefore 3.
        using (GameHost host = new GameHost(data => File.WriteAllText(Path.Combine(data, "Resources/__VERSIONHISTORY__/clientversionhistory.xml"),
            "<VersionHistory><Version Id='1'><Bundles><Bundle Id='Gui' UrlLive='gui1' /></Bundles></Version>"
            + "<Version Id='2' MainBundleChanged='false'><Bundles><Bundle Id='Gui' UrlLive='gui2' Size='5' /></Bundles></Version>"
            + "<Version Id='3' MainBundleChanged='false' />"
            + "<Version Id='4'><Bundles><Bundle Id='Gui' UrlLive='gui4' /></Bundles></Version></VersionHistory>")))
        {
            UpdateManager updates = State.FetchOrCreate<UpdateManager>();
            Assert.True(host.RunUntil(() => updates.IsInitialized()));
            Assert.Equal(3, CachedVersion(host).Id);
            string url;
            int version, size;
            // Version 3 lists no bundles, so Gui comes from version 2 with url gui2 and size 5;
            // Fonts is listed in no version and is not found.
            Assert.True(updates.TryGetBundle("Gui", out url, out version, out size));
            Assert.Equal("gui2", url);
            Assert.Equal(2, version);
            Assert.Equal(5, size);
            Assert.False(updates.TryGetBundle("Fonts", out url, out version, out size));
        }
    }

    // Strings: the tables that apply to the variables, the most specific first; a missing key stays itself.
    [Fact]
    public void LocalizerFollowsTheVariables()
    {
        using (GameHost host = new GameHost())
        {
            host.Reach<StateGameMenuMain>();
            Localizer.SetVariable("language", "de");
            Assert.Equal("Sonne", Localizer.Translate("SUN"));
            // An unknown key comes back as itself, or as the fallback when one is given.
            Assert.Equal("NoSuchKey", Localizer.Translate("NoSuchKey"));
            Assert.Equal("fallback", Localizer.Translate("NoSuchKey", "fallback"));
            // Search matches a regular expression against the keys and returns key/value pairs,
            // here SUN before SNOW.
            Assert.Equal(new[] { "Sonne", "Schnee" }, Localizer.Search("^S(UN|NOW)$").ConvertAll(pair => pair.Value));
            Localizer.SetVariable("language", "fr");
            // With "fr" set, SUN comes out as "Sun", the same text as with no variables at all.
            Assert.Equal("Sun", Localizer.Translate("SUN"));
            Localizer.ClearVariables();
            Assert.Equal("Sun", Localizer.Translate("SUN"));
        }
    }

    // Config: a section is found by its type or a base type; the edition's tracks carry their settings.
    [Fact]
    public void ConfigSectionsAndEditionAreFound()
    {
        using (GameHost host = new GameHost())
        {
            host.Reach<StateGameMenuMain>();
            // Asking for the base type XmlUserConfig returns the game's derived section, whose
            // ServerURL comes from the data folder.
            Assert.Equal("http://localhost:8080", ((XmlGameUserConfig)ConfigLoader.GetDocument<XmlUserConfig>()).ServerURL);
            Assert.Equal("Track01", ConfigLoader.GetDocument<XmlGameMiniModes>().TimeAttack[0].TrackName);
            XmlGameEdition edition = (XmlGameEdition)State.FetchOrCreate<GameArgumentsBase>().Edition;
            // GameArgumentsBase and ApplicationArguments must hand out the very same edition
            // object.
            Assert.Same(edition, State.FetchOrCreate<ApplicationArguments>().Edition);
            Assert.False(edition.IsParallelTrack("Track01"));
            Assert.Equal(3, edition.GetTracksByGameType(StateGameMenuModeSelection.GameType.RACE).Count);
            Assert.Null(edition.GetTrack("NoSuchTrack"));
        }
    }
}
