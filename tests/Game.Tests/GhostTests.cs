using System;
using System.IO;
using System.Linq;
using Appearance;
using Game;
using Racing;
using Magic.Game.Common.User;
using UnityEngine;
using Xunit;

public class GhostTests
{
    private static EngineHost.DrawItem Drawn(string text)
    {
        return EngineHost.Screen.LastOrDefault(item => item.Text == text);
    }

    /// <summary>
    /// Starts the race with the button of that text, goes off on a touch and skis to the finish screen.
    /// </summary>
    private static StateGameRaceFinished Race(GameHost host, string start = "Start")
    {
        Assert.True(EngineHost.Press(start));
        host.Reach<StateGameRaceRacing>(30);
        EngineHost.RunFrames(30);
        EngineHost.Click(600, 300);
        return host.Reach<StateGameRaceFinished>(2000);
    }

    private static XmlGameOfflineProfile.GhostDataPair TrainingGhost()
    {
        State.FetchOrCreate<OfflineProfileManager>().Load();
        return ((XmlGameOfflineProfile)State.FetchOrCreate<OfflineProfileManager>().CurrentProfile).GetTrainingGhost("Track01", Weather.SUN, GameMode.DEFAULT);
    }

    /// <summary>
    /// The save of a player logged in as Racer_1 (as the profile's login leaves it), with the server's
    /// addresses.
    /// </summary>
    private static void LogIn(GameServer server, int port)
    {
        string url = "http://localhost:" + port;
        ((XmlGameUserConfig)State.FetchOrCreate<UserConfigManager>().Config).ServerURL = url;
        State.FetchOrCreate<ProfileManager>().Config.CreditURL = url + "/oc21m/get3TC.php";
        State.FetchOrCreate<ProfileManager>().CurrentProfile.Player.Nickname = "Racer_1";
        State.FetchOrCreate<OfflineProfileManager>().CurrentProfile.Nickname = "Racer_1";
        State.FetchOrCreate<OfflineProfileManager>().CurrentProfile.Token = server.Login("Racer_1", "secret").Split('=')[2];
        State.FetchOrCreate<OfflineProfileManager>().save();
        PlayerPrefs.SetString("password", "secret");
    }

    // Job 1: a finished run is kept as its ghost, Base64 protobuf of version 5, which reads back with
    // its time; a broken string and a ghost without a version (below 1) are refused.
    [Fact]
    public void FinishedRunIsKeptAsGhostDataOfVersionFive()
    {
        using (GameHost host = new GameHost())
        {
            RaceFlowTests.OpenStartMenu(host);
            Race(host);
            XmlGameOfflineProfile.GhostDataPair pair = TrainingGhost();
            RaceGhostData ghost;
            Assert.True(RaceGhostData.TryLoad(pair.Data, out ghost));
            Assert.Equal(5, ghost.Version);
            Assert.Equal(pair.Time, ghost.TotalFinalTime());
            Assert.Equal(State.FetchOrCreate<ModeGameRace>().RaceWorld.getLiveSkier().Race.TotalFinalTime(), pair.Time);
            Assert.Equal("Track01", ghost.Settings.track);
            Assert.True(ghost.FirstLap.raceData.eventCount() > 0);

            Assert.False(RaceGhostData.TryLoad("not a ghost", out ghost));
            using (MemoryStream unversioned = new MemoryStream())
            {
                ProtoBuf.Serializer.Serialize(unversioned, new RaceGhostData());
                Assert.False(RaceGhostData.TryLoad(Convert.ToBase64String(unversioned.ToArray()), out ghost));
            }
            Assert.Contains(EngineHost.Log, l => l.Contains("CreateFromString wrong version: 0"));

            // The ghost set up alone is followed as the next skier while none is followed yet.
            Assert.True(RaceGhostData.TryLoad(pair.Data, out ghost));
            Cameras.RaceWorld world = State.FetchOrCreate<ModeGameRace>().RaceWorld;
            world.Reset();
            Assert.Equal(0, world.CreateSkier(ghost, true));
            world.SelectNextSkier();
            Assert.Same(world.GetSkiers()[0], world.getCamSkier());
        }
    }

    // The ghost fade reset before its Start (as the editor resets a component it adds) shows the model opaque.
    [Fact]
    public void GhostFadeResetBeforeStartShowsTheModelOpaque()
    {
        using (new GameHost())
        {
            GhostAlphaBlender blender = new GameObject("Ghost").AddComponent<GhostAlphaBlender>();
            blender.Reset();
            Assert.Equal(1f, blender.Alpha);
        }
    }

    // Job 2: the own best run is kept per profile, mode, track and weather; the next start races it
    // (ghost skier on the slope, its times on the HUD at the checkpoints); the ghost options delete it.
    [Fact]
    public void OwnBestRunIsRacedOnTheNextStartAndCanBeDeleted()
    {
        using (GameHost host = new GameHost())
        {
            RaceFlowTests.OpenStartMenu(host);
            Race(host);
            XmlGameOfflineProfile.GhostDataPair pair = TrainingGhost();
            Assert.Equal("Track01", pair.Track);
            Assert.Equal(Weather.SUN, pair.Weather);
            Assert.Equal(GameMode.DEFAULT, pair.GameMode);

            Assert.True(host.RunUntil(() => Drawn("Back") != null, 400));
            EngineHost.Press("Back");
            Assert.True(host.RunUntil(() => Drawn("Start") != null));
            Assert.True(EngineHost.Press("Start"));
            host.Reach<StateGameRaceRacing>(30);
            EngineHost.RunFrame();
            ModeGameRace race = State.FetchOrCreate<ModeGameRace>();
            Assert.Equal(2, race.RaceWorld.GetSkiers().Count);
            Assert.NotNull(GameObject.Find("SkierGhost_1"));
            EngineHost.RunFrames(30);
            EngineHost.Click(600, 300);
            MobileHud hud = (MobileHud)State.FetchOrCreate<Hud>();
            Assert.True(host.RunUntil(() => hud.LabelGhost.IsVisible, 600));
            Assert.StartsWith("DefaultUser ", hud.LabelGhost.Text);
            // At a checkpoint the split against the ghost stays on the HUD after the frame of the pass.
            Assert.True(host.RunUntil(() => hud.CurrentState == Hud.HudState.CHECKPOINT, 900));
            EngineHost.RunFrame();
            Assert.Equal(Hud.HudState.CHECKPOINT, hud.CurrentState);
            // A ghost whose recording ends before the run is only switched off; the game runs on.
            race.RaceWorld.GetSkiers()[1].Race.FirstLap.maxFrameForReplay = 10;
            EngineHost.RunFrames(60);
            Assert.Equal(1f, Time.timeScale);
            host.Reach<StateGameRaceFinished>(2000);

            // The ghost options replay the own ghost in place of the start menu.
            for (int pass = 0; pass < 2; pass++)
            {
                Assert.True(host.RunUntil(() => Drawn("Back") != null, 400));
                EngineHost.Press("Back");
                Assert.True(host.RunUntil(() => Drawn("Ghost") != null));
                EngineHost.Press("Ghost");
                host.Reach<StateGameMobileRaceGhostTraining>(3);
                EngineHost.RunFrame();
                if (pass == 1)
                {
                    break;
                }
                Assert.True(EngineHost.Press("Replay my ghost"));
                host.Reach<StateGameRaceRacing>(5);
                Assert.True(race.IsReplay);
                Assert.False(State.FetchOrCreate<StateGameRaceGhostTraining>().IsAttached());
                host.Reach<StateGameRaceFinished>(2000);
                Assert.Equal(TrainingGhost().Time, race.RaceWorld.getLiveSkier().Race.TotalFinalTime());
            }
            StateGameMobileRaceGhostTraining options = (StateGameMobileRaceGhostTraining)State.FetchOrCreate<StateGameRaceGhostTraining>();
            Assert.True(options.ButtonDelete.Enabled);
            Assert.True(EngineHost.Press("Delete my ghost"));
            Assert.Null(TrainingGhost());
            Assert.False(options.ButtonReplayOwnGhost.Enabled);
        }
    }

    /// <summary>
    /// Replaces the text of the field with text, typed as a player does (select it, go to the end, erase).
    /// </summary>
    private static void TypeInto(Magic.Gui.Unity.Controls.TextInput field, string text)
    {
        EngineHost.Click(field.Bounds.x + field.Bounds.width / 2, field.Bounds.y + field.Bounds.height / 2);
        EngineHost.Key(KeyCode.End);
        EngineHost.Type(new string('\b', field.Text.Length) + text);
    }

    // Job 3: the ghost options (from the start menu) switch ghost and line, cycle the auto-ghost mode with
    // its nick or M:SS.mmm field and take the ghost offset; leaving saves them in the user config. A time
    // that is not M:SS with up to three decimals keeps the one before.
    [Fact]
    public void GhostOptionsAreSavedInTheUserConfig()
    {
        using (GameHost host = new GameHost())
        {
            RaceFlowTests.OpenStartMenu(host);
            EngineHost.Press("Ghost");
            StateGameMobileRaceGhostTraining options = host.Reach<StateGameMobileRaceGhostTraining>(3);
            EngineHost.RunFrame();
            Assert.True(EngineHost.Press("Ghost: skier"));
            foreach (string mode in new[] { "off", "the leader", "the next better", "my best" })
            {
                Assert.True(EngineHost.Press("Auto ghost: " + mode));
            }
            TypeInto(options.TextInputGhostDetail, "Rival_2");
            Assert.True(EngineHost.Press("Auto ghost: nickname"));
            Assert.Equal("0:00.000", options.TextInputGhostDetail.Text);
            TypeInto(options.TextInputGhostDetail, "1:23.456");
            TypeInto(options.TextInputGhostOffset, "250");
            Assert.True(EngineHost.Press("Back"));
            Assert.True(host.RunUntil(() => !options.IsAttached(), 5));

            XmlGameUserConfig config = (XmlGameUserConfig)State.FetchOrCreate<UserConfigManager>().Config;
            Assert.False(config.ShowGhost);
            Assert.True(config.ShowGhostLine);
            Assert.Equal("TIME", config.GhostAutoChange);
            Assert.Equal("Rival_2", config.GhostAutoNick);
            Assert.Equal(83456, config.GhostAutoTime);
            Assert.Equal(250, config.GhostOffset);
            Assert.Contains("GhostAutoTime=\"83456\"", File.ReadAllText(Path.Combine(host.Save, "UserConfig.xml")));

            foreach (string malformed in new[] { "1:23.4567", "1:2x.456" })
            {
                EngineHost.RunFrame();
                EngineHost.Press("Ghost");
                host.Reach<StateGameMobileRaceGhostTraining>(3);
                EngineHost.RunFrame();
                Assert.NotNull(Drawn("Ghost: line"));
                Assert.Equal("1:23.456", options.TextInputGhostDetail.Text);
                TypeInto(options.TextInputGhostDetail, malformed);
                EngineHost.Press("Back");
                Assert.True(host.RunUntil(() => !options.IsAttached(), 5));
                Assert.Equal(83456, config.GhostAutoTime);
            }
        }
    }

    /// <summary>
    /// A run of Track01 as another player's game uploads it: the record and the ghost (at that location).
    /// </summary>
    private static void Upload(GameServer server, string nick, string password, int time, int location, string ghostData = null)
    {
        server.Register(nick, password);
        RaceGhostData ghost = new RaceGhostData(RaceData.DataType.DATATYPE_TRAINING, 0, new ReplayHeader { nick = nick, location = location }, null, new RaceKey(GameMode.DEFAULT, "Track01", Weather.SUN), GameMode.DEFAULT);
        ghost.raceData.Add(new RaceLapData());
        string key = ghost.Settings.ToMessage();
        Assert.Equal("1", server.Upload(password + "|19|" + nick + "|" + key + "|261214|1000|1|2|3|4|5|" + time + "|0", ghostData ?? ghost.CreateSerializedString()));
    }

    private static Magic.Gui.Unity.Controls.Canvas Row(StateGameRaceRanking ranking, string name)
    {
        return ranking.CanvasRanking.GetSubviews().OfType<Magic.Gui.Unity.Controls.Canvas>()
            .First(row => row.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelName").Text == name);
    }

    // Job 5: offline the Ranking tab shows the player against the training ghost; logged in, the finished
    // run is uploaded and the tab shows the server's top ten ("user=top=type") with the player's row
    // highlighted and each skier's flag; the web ranking button opens the server's page in the web view.
    [Fact]
    public void FinishedRunIsUploadedAndRankedWithTheServersTopTen()
    {
        string folder = Path.Combine(Path.GetTempPath(), "gameserver-" + Guid.NewGuid().ToString("N"));
        int port;
        GameServer server = ProfileTests.StartServer(folder, out port);
        try
        {
            Upload(server, "Rival_A", "a", 30000, 2);
            Upload(server, "Rival_B", "b", 40000, 3);
            using (GameHost host = new GameHost())
            {
                RaceFlowTests.OpenStartMenu(host);
                Race(host);
                Assert.True(host.RunUntil(() => Drawn("Ranking") != null, 400));
                EngineHost.Press("Ranking");
                StateGameRaceRanking ranking = host.Reach<StateGameRaceRanking>(3);
                EngineHost.RunFrame();
                Assert.NotNull(Drawn("Training Lauberhorn"));
                Assert.NotNull(Drawn("DefaultUser"));
                Assert.False(ranking.ButtonWebRanking.IsVisible);

                LogIn(server, port);
                EngineHost.Press("Back");
                Assert.True(host.RunUntil(() => Drawn("Start") != null));
                int time = Race(host).IsAttached() ? State.FetchOrCreate<ModeGameRace>().RaceWorld.getLiveSkier().Race.TotalFinalTime() : 0;
                Assert.True(host.RunUntil(() => Drawn("Ranking") != null, 400), string.Join("\n", EngineHost.Log.Skip(EngineHost.Log.Count - 30)));
                EngineHost.Press("Ranking");
                Assert.True(host.RunUntil(() => Drawn("Ranking Lauberhorn") != null, 100), EngineHost.ScreenText());
                Assert.StartsWith(time + "|Racer_1|", server.Ranking("0,Track01,0:Racer_1:1"));
                Assert.Equal(new[] { "1", "2", "3" }, new[] { "Rival_A", "Racer_1", "Rival_B" }.Select(name => Row(ranking, name).GetControlById<Magic.Gui.Unity.Controls.Label>("LabelRank").Text));
                Assert.Equal(Row(ranking, "Rival_A").Bounds.yMax, Row(ranking, "Racer_1").Bounds.y, 3);
                Assert.True(Row(ranking, "Racer_1").GetControlById<Magic.Gui.Unity.Controls.Image>("ImageHighlight").IsVisible);
                Assert.False(Row(ranking, "Rival_A").GetControlById<Magic.Gui.Unity.Controls.Image>("ImageHighlight").IsVisible);
                Assert.Equal("0:30.000", Row(ranking, "Rival_A").GetControlById<Magic.Gui.Unity.Controls.Label>("LabelResult").Text);
                Assert.Contains("<Gui/Textures/Avatar/Flag/at.png>", EngineHost.ScreenText());
                Assert.Contains("<Gui/Textures/Avatar/Flag/de.png>", EngineHost.ScreenText());
                // A player outside the top ten of a list shorter than ten is added after its last row.
                ranking.rankingResult("41000|Racer_1|0|12=30000|Rival_A|2|40000|Rival_B|3=1");
                Assert.Equal("12", Row(ranking, "Racer_1").GetControlById<Magic.Gui.Unity.Controls.Label>("LabelRank").Text);
                Assert.Equal(Row(ranking, "Rival_B").Bounds.yMax, Row(ranking, "Racer_1").Bounds.y, 3);

                Assert.True(EngineHost.Press("Web ranking"));
                Assert.Contains("/oc/ranking.php?data=0,Track01,0,", WebView.OpenedUrls.Last());
                Assert.EndsWith(":Racer_1:1", WebView.OpenedUrls.Last());
            }
        }
        finally
        {
            server.Stop();
            Directory.Delete(folder, true);
        }
    }

    // Job 4: with an auto-ghost mode set, a logged-in race start asks the server (autoghost.php) for a
    // ghost, FIRST the leader's, keeps it as the training ghost and races it on the next start.
    [Fact]
    public void AutoGhostIsDownloadedAndRacedOnTheNextStart()
    {
        string folder = Path.Combine(Path.GetTempPath(), "gameserver-" + Guid.NewGuid().ToString("N"));
        int port;
        GameServer server = ProfileTests.StartServer(folder, out port);
        try
        {
            using (GameHost host = new GameHost())
            {
                RaceFlowTests.OpenStartMenu(host);
                Race(host);
                string leaderGhost = TrainingGhost().Data;
                Upload(server, "Rival_A", "a", 30000, 2, leaderGhost);
                LogIn(server, port);
                ((XmlGameOfflineProfile)State.FetchOrCreate<OfflineProfileManager>().CurrentProfile).RemoveTrainingGhost("Track01", Weather.SUN, GameMode.DEFAULT);
                State.FetchOrCreate<OfflineProfileManager>().save();
                ((XmlGameUserConfig)State.FetchOrCreate<UserConfigManager>().Config).GhostAutoChange = "FIRST";

                Assert.True(host.RunUntil(() => Drawn("Back") != null, 400));
                EngineHost.Press("Back");
                Assert.True(host.RunUntil(() => Drawn("Start") != null));
                Assert.True(EngineHost.Press("Start"));
                host.Reach<StateGameRaceRacing>(30);
                EngineHost.RunFrames(3);
                Assert.Equal(1, State.FetchOrCreate<ModeGameRace>().RaceWorld.GetSkiers().Count);
                XmlGameOfflineProfile.GhostDataPair pair = TrainingGhost();
                Assert.Equal(30000, pair.Time);
                Assert.Equal(leaderGhost, pair.Data);

                EngineHost.Click(600, 300);
                host.Reach<StateGameRaceFinished>(2000);
                Assert.True(host.RunUntil(() => Drawn("Back") != null, 400));
                EngineHost.Press("Back");
                Assert.True(host.RunUntil(() => Drawn("Start") != null));
                Assert.True(EngineHost.Press("Start"));
                host.Reach<StateGameRaceRacing>(30);
                EngineHost.RunFrame();
                Assert.Equal(2, State.FetchOrCreate<ModeGameRace>().RaceWorld.GetSkiers().Count);
            }
        }
        finally
        {
            server.Stop();
            Directory.Delete(folder, true);
        }
    }

    // Job 4: a ghost that does not load is skipped: the analyst profile's (multi-ghost) ghosts are raced
    // without it; a server answer whose time is not a number is dropped and the profile saved all the same.
    [Fact]
    public void GhostsThatDoNotLoadAreSkipped()
    {
        using (GameHost host = new GameHost())
        {
            RaceFlowTests.OpenStartMenu(host);
            RaceGhostData analyst = new RaceGhostData(RaceData.DataType.DATATYPE_TRAINING, 5, new ReplayHeader { nick = "Analyst" }, null, new RaceKey(GameMode.DEFAULT, "Track01", Weather.SUN), GameMode.DEFAULT);
            analyst.raceData.Add(new RaceLapData());
            XmlGameOfflineProfile profile = new XmlGameOfflineProfile { Nickname = "CHIEFANALYSTPROFIL" };
            foreach (string data in new[] { "not a ghost", analyst.CreateSerializedString() })
            {
                profile.TrainingGhosts.Add(new XmlGameOfflineProfile.GhostDataPair { Data = data, Track = "Track01", Weather = Weather.SUN, GameMode = GameMode.DEFAULT, Time = 30000 });
            }
            State.FetchOrCreate<OfflineProfileManager>().Config.MultiGhost = true;
            State.FetchOrCreate<OfflineProfileManager>().Config.ProfilList.Add(profile);
            State.FetchOrCreate<OfflineProfileManager>().save();

            Assert.True(EngineHost.Press("Start"));
            StateGameRaceRacing racing = host.Reach<StateGameRaceRacing>(30);
            EngineHost.RunFrame();
            Assert.Equal(2, State.FetchOrCreate<ModeGameRace>().RaceWorld.GetSkiers().Count);

            File.Delete(Path.Combine(host.Save, "OfflineProfiles.xml"));
            racing.ghostDownloadResult("x|" + analyst.CreateSerializedString());
            Assert.True(File.Exists(Path.Combine(host.Save, "OfflineProfiles.xml")));
            Assert.Null(TrainingGhost());
        }
    }

    // Job 6: from the finish (and from the pause) the run plays again from its recorded stream, with the
    // replay HUD; its speed buttons and keys step the replay speed (0.125x to 8x) and the replayed run ends
    // in the recorded time, without being kept or uploaded.
    [Fact]
    public void RunIsReplayedFromItsStreamAtTheChosenSpeed()
    {
        using (GameHost host = new GameHost())
        {
            RaceFlowTests.OpenStartMenu(host);
            Race(host);
            ModeGameRace race = State.FetchOrCreate<ModeGameRace>();
            int time = race.RaceWorld.getLiveSkier().Race.TotalFinalTime();
            Assert.True(host.RunUntil(() => Drawn("Replay") != null, 400));
            EngineHost.Press("Replay");
            host.Reach<StateGameRaceRacing>(30);
            EngineHost.RunFrames(3);
            Assert.True(race.IsReplay);
            Assert.IsType<Game.ReplayHud>(State.FetchOrCreate<Hud>().InputView);
            Assert.NotNull(GameObject.Find("Replay"));
            Assert.NotNull(Drawn("1x"));

            EngineHost.Click(Screen.width - 20, 20);
            EngineHost.RunFrame();
            Assert.NotNull(Drawn("2x"));
            Assert.Equal(2f, Time.timeScale);
            for (int i = 0; i < 4; i++)
            {
                EngineHost.Click(Screen.width - 20, 20);
            }
            EngineHost.RunFrame();
            Assert.NotNull(Drawn("8x"));
            for (int i = 0; i < 7; i++)
            {
                EngineHost.Key(KeyCode.Minus);
            }
            EngineHost.RunFrame();
            Assert.NotNull(Drawn("0.125x"));
            EngineHost.Click(Screen.width - 20, 20);
            EngineHost.Click(Screen.width - 20, 20);
            EngineHost.Click(Screen.width - 20, 20);

            host.Reach<StateGameRaceFinished>(2000);
            Assert.Equal(time, race.RaceWorld.getLiveSkier().Race.TotalFinalTime());
            Assert.Equal(time, TrainingGhost().Time);
            Assert.DoesNotContain(EngineHost.Log, l => l.Contains("asynchron"));

            Assert.True(host.RunUntil(() => Drawn("Back") != null, 400));
            EngineHost.Press("Back");
            Assert.True(host.RunUntil(() => Drawn("Start") != null));
            Assert.True(EngineHost.Press("Start"));
            host.Reach<StateGameRaceRacing>(30);
            EngineHost.RunFrames(30);
            EngineHost.Click(600, 300);
            EngineHost.RunFrames(200);
            Assert.False(race.IsReplay);
            Assert.True(EngineHost.Press("II"));
            EngineHost.RunFrames(2);
            Assert.True(EngineHost.Press("Replay"));
            Assert.True(host.RunUntil(() => race.IsReplay && Drawn("1x") != null, 60));
            // The replay of a paused run stops where the pause was.
            Assert.True(host.RunUntil(() => race.RaceWorld.getLiveSkier().GetStatus() == Cameras.SkierBase.SkierStatus.STOPPED, 600));
            Assert.InRange(race.RaceWorld.getLiveSkier().currentFrame, 150, 210);
            Assert.DoesNotContain(EngineHost.Log, l => l.Contains("asynchron"));
        }
    }

    // Job 7: the sponsored start asks the server for the player's credit: with tries left the toast
    // tells them and the race starts sponsored (its upload uses a try and goes to ranking 2); with none
    // left, without credit or with a wrong token only the toast shows.
    [Fact]
    public void SponsoredStartAsksTheServerForTheCredit()
    {
        string folder = Path.Combine(Path.GetTempPath(), "gameserver-" + Guid.NewGuid().ToString("N"));
        int port;
        GameServer server = ProfileTests.StartServer(folder, out port);
        string credits = Path.Combine(folder, "credits", "Racer_1");
        File.WriteAllText(credits, "500 1");
        try
        {
            using (GameHost host = new GameHost())
            {
                RaceFlowTests.OpenStartMenu(host);
                LogIn(server, port);
                Race(host, "Sponsored start");
                Assert.Equal(500, State.FetchOrCreate<ModeGameRace>().credit3TC);
                Assert.True(host.RunUntil(() => State.FetchOrCreate<StateGameRaceFinished>().rankingType == "2", 50));
                Assert.Equal("500 0", File.ReadAllText(credits));
                Assert.StartsWith(State.FetchOrCreate<ModeGameRace>().RaceWorld.getLiveSkier().Race.TotalFinalTime() + "|Racer_1|", server.Ranking("0,Track01,0:Racer_1:2"));

                Assert.True(host.RunUntil(() => Drawn("Back") != null, 400));
                EngineHost.Press("Back");
                Assert.True(host.RunUntil(() => Drawn("Start") != null));
                foreach (string toast in new[] { "Sponsored start 0", "Sponsored start: no credit", "Sponsored start: please log in" })
                {
                    if (toast.EndsWith("credit"))
                    {
                        File.Delete(credits);
                    }
                    else if (toast.EndsWith("log in"))
                    {
                        State.FetchOrCreate<OfflineProfileManager>().CurrentProfile.Token = "stolen";
                    }
                    Assert.True(EngineHost.Press("Sponsored start"));
                    EngineHost.RunFrames(2);
                    Assert.NotNull(Drawn(toast));
                    Assert.False(State.FetchOrCreate<StateGameRaceRacing>().IsAttached());
                    Assert.Equal(0, State.FetchOrCreate<ModeGameRace>().credit3TC);
                }
            }
        }
        finally
        {
            server.Stop();
            Directory.Delete(folder, true);
        }
    }
}
