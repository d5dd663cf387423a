using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Magic.Game.Common.Profile;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using Xunit;

public class ProfileTests
{
    private static EngineHost.DrawItem Drawn(string text)
    {
        return EngineHost.Screen.LastOrDefault(item => item.Text == text);
    }

    /// <summary>
    /// The game at the player profile, opened with the top bar's Profile button over the mode selection.
    /// </summary>
    private static StatePlayerProfile OpenProfile(GameHost host)
    {
        MenuTests.OpenModeSelection(host);
        Assert.True(EngineHost.Press("Profile"));
        StatePlayerProfile profile = host.Reach<StatePlayerProfile>(3);
        EngineHost.RunFrame();
        return profile;
    }

    private static int FreePort()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>
    /// The server stand-in on a free port with one account.
    /// </summary>
    internal static GameServer StartServer(string folder, out int port)
    {
        port = FreePort();
        GameServer server = new GameServer(port, folder);
        server.Start();
        server.Register("Racer_1", "secret");
        return server;
    }

    private static void PointAt(string data, int port)
    {
        string config = Path.Combine(data, "Bundles", "AppConfig", "UserConfig.xml");
        File.WriteAllText(config, File.ReadAllText(config).Replace("http://localhost:8080", "http://localhost:" + port));
    }

    // Job 1: nickname, flag, statistics from the profile; leaving turns the default nickname into
    // PLAY_xxxxxxxx in the profile and the offline profile.
    [Fact]
    public void ProfileShowsStatisticsAndLeavingReplacesTheDefaultNickname()
    {
        using (GameHost host = new GameHost())
        {
            host.Reach<StateGameMenuMain>();
            Assert.True(host.RunUntil(() => ControlNode.Instance.LoadingPhase == LoadingPhase.FINISHED));
            XmlDictServerSync stats = ((XmlGameProfile)State.FetchOrCreate<ProfileManager>().CurrentProfile).Stats;
            stats.Set("playtime", 3725);
            stats.Set("starts", 3);
            stats.Set("topSpd", 10000);
            StatePlayerProfile profile = OpenProfile(host);
            Assert.Equal("DefaultUser", profile.LabelUsername.Text);
            string flag = State.FetchOrCreate<GameArgumentsBase>().Edition.GetLocationFlag(State.FetchOrCreate<ProfileManager>().CurrentProfile.Player.Location);
            Assert.Contains(EngineHost.Screen, item => item.Texture == "Gui/Textures/Avatar/Flag/" + flag + ".png");
            Assert.NotNull(Drawn("1h 02m 05s"));
            Assert.Equal("3", EngineHost.Screen[EngineHost.Screen.IndexOf(Drawn("Starts")) + 1].Text);
            Assert.NotNull(Drawn("36.00 km/h"));

            EngineHost.Key(KeyCode.Escape);
            Assert.False(profile.IsAttached());
            string nick = State.FetchOrCreate<ProfileManager>().CurrentProfile.Player.Nickname;
            Assert.Matches("^PLAY_[a-z0-9.]{8}$", nick);
            Assert.Equal(nick, State.FetchOrCreate<OfflineProfileManager>().CurrentProfile.Nickname);
            Assert.Equal(nick, State.FetchOrCreate<StateTopBar>().LabelNickname.Text);
        }
    }

    // A MAX statistic that the server has synced is zeroed, then overwritten, like a summed one.
    [Fact]
    public void SyncedMaxStatisticIsZeroedAndOverwritten()
    {
        XmlDictServerSync stats = new XmlDictServerSync("stats", "Racer", new System.Collections.Generic.Dictionary<string, XmlDictServerSync.MergePolicy> { { "topSpd", XmlDictServerSync.MergePolicy.MAX } });
        stats.Set("topSpd", 10);
        stats.OnSendSuccess();
        stats.SetZero("topSpd");
        Assert.Equal(0, stats.Get("topSpd"));
        stats.OnSendSuccess();
        stats.Overwrite("topSpd", 7);
        Assert.Equal(7, stats.Get("topSpd"));
    }

    // Job 2: a wrong password shows the server's refusal, the right one stores password and token and
    // shows online; Logout clears the password; an empty nickname sends nothing; a changed nickname
    // clears the password on leaving.
    [Fact]
    public void LoginAgainstTheServerAndLogout()
    {
        string folder = Path.Combine(Path.GetTempPath(), "gameserver-" + Guid.NewGuid().ToString("N"));
        int port;
        GameServer server = StartServer(folder, out port);
        try
        {
            using (GameHost host = new GameHost(data => PointAt(data, port)))
            {
                StatePlayerProfile profile = OpenProfile(host);
                profile.TextInputEnterNick.Text = "";
                EngineHost.Press("Login");
                Assert.False(State.FetchOrCreate<MyStateLogin>().IsAttached());

                profile.TextInputEnterNick.Text = "Racer_1";
                profile.TextInputEnterPass.Text = "wrong";
                EngineHost.Press("Login");
                EngineHost.RunFrames(2);
                Assert.NotNull(Drawn("Wrong password"));
                Assert.True(EngineHost.Press("OK"));
                Assert.Equal("", PlayerPrefs.GetString("password", ""));

                profile.TextInputEnterPass.Text = "secret";
                EngineHost.Press("Login");
                EngineHost.RunFrames(2);
                Assert.NotNull(Drawn("Racer_1 (online)"));
                Assert.Equal("secret", PlayerPrefs.GetString("password"));
                Assert.Equal(server.Login("Racer_1", "secret").Split('=')[2], State.FetchOrCreate<OfflineProfileManager>().CurrentProfile.Token);

                Assert.True(EngineHost.Press("Logout"));
                Assert.Equal("", PlayerPrefs.GetString("password"));
                Assert.NotNull(Drawn("Login"));

                profile.TextInputEnterPass.Text = "secret";
                EngineHost.Press("Login");
                EngineHost.RunFrames(2);
                profile.TextInputEnterNick.Text = "Racer_2";
                EngineHost.Key(KeyCode.Escape);
                Assert.Equal("Racer_2", State.FetchOrCreate<ProfileManager>().CurrentProfile.Player.Nickname);
                Assert.Equal("", PlayerPrefs.GetString("password"));
            }
        }
        finally
        {
            server.Stop();
            Directory.Delete(folder, true);
        }
    }

    // A login the server does not answer (nothing listens) shows why and stores nothing.
    [Fact]
    public void LoginWithoutServerShowsTheFailure()
    {
        int port = FreePort();
        using (GameHost host = new GameHost(data => PointAt(data, port)))
        {
            StatePlayerProfile profile = OpenProfile(host);
            profile.TextInputEnterNick.Text = "Racer_1";
            profile.TextInputEnterPass.Text = "secret";
            EngineHost.Press("Login");
            EngineHost.RunFrames(2);
            Assert.False(State.FetchOrCreate<MyStateLogin>().IsAttached());
            Assert.True(State.FetchOrCreate<MyStateMessage>().IsAttached());
            Assert.Contains("refused", State.FetchOrCreate<MyStateMessage>().Text.Text);
            Assert.Equal("", PlayerPrefs.GetString("password", ""));
            Assert.NotNull(Drawn("Racer_1"));
        }
    }

    // Job 3: Register opens the server's register page; while it is open the content and the top bar's
    // buttons are hidden and the profile is one of the menu bar states; closing it brings them back
    // and takes the profile out again.
    [Fact]
    public void RegisterOpensTheServersPageOverTheProfile()
    {
        using (GameHost host = new GameHost())
        {
            StatePlayerProfile profile = OpenProfile(host);
            Assert.True(EngineHost.Press("Register"));
            Assert.Equal("http://localhost:8080/oc/register.php", WebView.OpenedUrls.Last());
            EngineHost.RunFrame();
            Assert.False(profile.CanvasContent.IsVisible);
            Assert.Null(Drawn("Profile"));
            Assert.Null(Drawn("Avatar"));
            Assert.Contains(profile, State.FetchOrCreate<MenuBarManager>().BarStates);

            EngineHost.Key(KeyCode.Escape);
            EngineHost.RunFrame();
            Assert.True(profile.IsAttached());
            Assert.True(profile.CanvasContent.IsVisible);
            Assert.NotNull(Drawn("Profile"));
            Assert.DoesNotContain(profile, State.FetchOrCreate<MenuBarManager>().BarStates);
        }
    }

    public class MessageProbe : State
    {
        public readonly System.Collections.Generic.List<object> Messages = new System.Collections.Generic.List<object>();

        public override void HandleEvent(object eventData, ref bool handled)
        {
            this.Messages.Add(eventData);
            base.HandleEvent(eventData, ref handled);
        }
    }

    /// <summary>
    /// The options screen as the race menus open it: a sub-menu of the menu bar below (here the mode
    /// selection).
    /// </summary>
    private static StateGameOptions OpenOptions(GameHost host)
    {
        MenuTests.OpenModeSelection(host);
        Racing.IStatePushRequest request = new Racing.IStatePushRequest();
        request.SecondaryState = State.FetchOrCreate<StateGameOptions>();
        ControlNode.PostMessage(request, false);
        EngineHost.RunFrame();
        return State.FetchOrCreate<StateGameOptions>();
    }

    // Job 4: Controls opens one swipe page per scheme; the camera tilt and the sensitivity show for tilt
    // schemes only; the choice is saved to the profile on leaving (ControlsPopup posted) and read back
    // at the next start.
    [Fact]
    public void ControlsChooserSavesTheSchemeToTheProfile()
    {
        using (GameHost host = new GameHost())
        {
            OpenOptions(host);
            Assert.True(EngineHost.Press("Controls"));
            StateGameMobileRaceControls chooser = host.Reach<StateGameMobileRaceControls>(3);
            EngineHost.RunFrames(10);
            Assert.Equal(new[] { "TiltAuto", "TiltMan", "Digital", "PadAuto", "PadMan" }, chooser.SwipeUnits.Select(unit => unit.schemeName));
            Assert.Contains(EngineHost.Screen, item => item.Texture == "Gui/Textures/Scheme_TiltAuto.png");
            Assert.Equal("TiltAuto", chooser.CurrentSwipeUnit.schemeName);
            Assert.NotNull(Drawn("Sensitivity"));
            Assert.True(EngineHost.Press(">"));
            Assert.True(EngineHost.Press(">"));
            EngineHost.RunFrames(20);
            Assert.Equal("Digital", chooser.CurrentSwipeUnit.schemeName);
            Assert.Null(Drawn("Sensitivity"));

            MessageProbe probe = State.FetchOrCreate<MessageProbe>();
            ControlNode.Instance.AddChild(probe);
            EngineHost.Key(KeyCode.Escape);
            Assert.False(chooser.IsAttached());
            Assert.Contains(probe.Messages, message => message is StateGameMobileRaceControls.ControlsPopup);
            Assert.True(State.FetchOrCreate<StateGameOptions>().IsAttached());
            XmlDictionary<string> controls = State.FetchOrCreate<ProfileManager>().CurrentProfile.Controls;
            Assert.Equal("Digital", controls["CurrentScheme"]);
            Assert.Equal("False", controls["CameraTilt"]);

            host.Start();
            OpenOptions(host);
            EngineHost.Press("Controls");
            chooser = host.Reach<StateGameMobileRaceControls>(3);
            EngineHost.RunFrames(10);
            Assert.Equal("Digital", chooser.CurrentSwipeUnit.schemeName);
        }
    }

    // Job 5: the race's settings under the top bar: a volume slider stores and applies the volume, the
    // start-beep slider reaches the level's beep; another language is stored, the screen redraws in it
    // (the top bar too) and the next start keeps it.
    [Fact]
    public void OptionsStoreVolumeAndLanguage()
    {
        using (GameHost host = new GameHost())
        {
            RaceFlowTests.OpenStartMenu(host);
            EngineHost.Press("Settings");
            host.Reach<StateGameOptions>(3);
            Rect slider = EngineHost.Screen.First(item => item.Kind.Contains("Slider")).Rect;
            EngineHost.Click(slider.x + slider.width / 4f, slider.y + slider.height / 2f);
            Assert.InRange(AudioListener.volume, 0.2f, 0.3f);
            Rect beep = EngineHost.Screen.First(item => item.Kind.Contains("Slider") && item.Rect.y == Drawn("Start beep").Rect.y).Rect;
            EngineHost.Click(beep.x + beep.width / 4f, beep.y + beep.height / 2f);
            Assert.InRange(State.FetchOrCreate<ModeGameRace>().SoundScriptBeep.GroupVolume, 0.2f, 0.3f);
            Assert.True(EngineHost.Press("Deutsch"));
            EngineHost.RunFrame();
            Assert.NotNull(Drawn("Lautstärke"));
            Assert.NotNull(Drawn("Profil"));
            string saved = File.ReadAllText(Directory.GetFiles(host.Save, "UserConfig.xml", SearchOption.AllDirectories).Single());
            Assert.Contains("Language=\"de\"", saved);

            host.Start();
            host.Reach<StateGameMenuMain>();
            Assert.True(host.RunUntil(() => Drawn("Spielen") != null), EngineHost.ScreenText());
            Assert.InRange(AudioListener.volume, 0.2f, 0.3f);
        }
    }
}
