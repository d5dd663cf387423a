using System.IO;
using System.Linq;
using Cameras;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using Xunit;

public class RaceFlowTests
{
    private static EngineHost.DrawItem Drawn(string text)
    {
        return EngineHost.Screen.LastOrDefault(item => item.Text == text);
    }

    private static ModeGameRace Race
    {
        get { return State.FetchOrCreate<ModeGameRace>(); }
    }

    private static SkierBase.SkierStatus LiveStatus()
    {
        return Race.RaceWorld.getLiveSkier().GetStatus();
    }

    /// <summary>From the main menu through the race selection (the mode, the track) to the race's start menu.</summary>
    internal static void OpenStartMenu(GameHost host, string mode = null, string track = "Lauberhorn")
    {
        MenuTests.OpenModeSelection(host);
        if (mode != null)
        {
            Assert.True(EngineHost.Press(mode));
        }
        Assert.True(EngineHost.Press(track));
        Assert.True(host.RunUntil(() => Drawn("Start") != null, 30), EngineHost.ScreenText());
    }

    /// <summary>Start, then a tap once the start menu is gone: the skiers set off.</summary>
    private static void StartRace(GameHost host)
    {
        EngineHost.Press("Start");
        host.Reach<StateGameRaceRacing>(5);
        EngineHost.RunFrames(3);
        EngineHost.Click(640, 300);
        Assert.True(Race.RaceWorld.IsRunning());
    }

    private static void RunToResults(GameHost host)
    {
        Assert.True(host.RunUntil(() => Drawn("Restart") != null, 1500), LiveStatus() + "\n" + EngineHost.ScreenText());
    }

    // Job 1: the start menu under the top bar; Credits opens togc21:, Ski opens the editor whose changed ski is
    // applied and kept in the profile when it closes, Settings the options, Back the menu.
    [Fact]
    public void StartMenuEditsTheSkiOpensSettingsAndGoesBack()
    {
        using (GameHost host = new GameHost())
        {
            OpenStartMenu(host);
            Assert.NotNull(Drawn("Profile"));
            Assert.True(EngineHost.Press("Credits"));
            Assert.Contains("togc21:", EngineHost.OpenedUrls);

            EngineHost.Press("Ski");
            StateGameSki ski = host.Reach<StateGameSki>(3);
            ski.SliderGrip.ValueChanged(new Slider(ski.SliderGrip) { Value = 0.9f });
            EngineHost.Key(KeyCode.Escape);
            Assert.False(ski.IsAttached());
            Assert.Equal(0.9, Race.GetSki().grip, 3);
            Assert.True(State.FetchOrCreate<ProfileManager>().CurrentProfile.Settings.Dictionary.ContainsKey("SkiDEFAULTTrack01SUN"));

            EngineHost.RunFrame();
            EngineHost.Press("Settings");
            StateGameOptions options = host.Reach<StateGameOptions>(3);
            EngineHost.Key(KeyCode.Escape);
            Assert.False(options.IsAttached());

            EngineHost.RunFrame();
            EngineHost.Press("Back");
            host.Reach<StateGameMenuModeSelection>(10);
            Assert.False(Race.IsAttached());
            Assert.Null(GameObject.Find("World"));
        }
    }

    // Job 2: the start camera's intro and the steering hint until the tap; tilt steers the live skier while
    // the HUD shows speed and time; the checkpoints are reported and the finish leads to the results.
    [Fact]
    public void RaceStartsOnTapIsSteeredByTiltAndFinishes()
    {
        using (GameHost host = new GameHost())
        {
            OpenStartMenu(host);
            EngineHost.Press("Start");
            host.Reach<StateGameRaceRacing>(5);
            EngineHost.RunFrames(3);
            Assert.Equal("StartCam", Race.RaceWorld.CameraObject.transform.parent.name);
            Assert.Contains(EngineHost.Screen, item => item.Texture == "Gui/Textures/Scheme_TiltAuto.png");
            Assert.False(Race.RaceWorld.IsRunning());
            EngineHost.Click(640, 300);
            Assert.True(Race.RaceWorld.IsRunning());
            Assert.Equal("World", Race.RaceWorld.CameraObject.transform.parent.name);
            Assert.False(State.FetchOrCreate<StateGameMobileRaceControlHint>().IsAttached());

            SkierPhysic live = Race.RaceWorld.getLiveSkier();
            host.RunUntil(() => live.CurrentTime() > 3.5, 200);
            EngineHost.Tilt(new Vector3(0.5f, 0f, 0f));
            EngineHost.RunFrames(20);
            EngineHost.Tilt(Vector3.zero);
            Assert.True(live.GetPosition().X > 0.3, "steered to " + live.GetPosition().X);
            Assert.Contains(EngineHost.Screen, item => item.Text != null && item.Text.EndsWith(" km/h"));
            Assert.Contains(EngineHost.Screen, item => item.Text == ModeGameRace.FormatRunningTime((int)(live.GetData().LastTime * 1000)));

            host.Reach<StateGameRaceFinished>(1200);
            Assert.Equal(6, live.Race.FirstLap.checkPointList.Count);
            Assert.False(((XmlGameUserConfig)State.FetchOrCreate<UserConfigManager>().Config).ShowControlHint);
        }
    }

    // Job 3: the HUD's pause stops time; Restart is offered; the back key resumes after the countdown; Back
    // saves and returns to the start menu.
    [Fact]
    public void PauseStopsTimeResumesAndGoesBackToTheStartMenu()
    {
        using (GameHost host = new GameHost())
        {
            OpenStartMenu(host);
            StartRace(host);
            EngineHost.RunFrames(30);
            EngineHost.Press("II");
            host.Reach<StateGameRacePaused>(2);
            double time = Race.RaceWorld.getLiveSkier().CurrentTime();
            EngineHost.RunFrames(30);
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal(time, Race.RaceWorld.getLiveSkier().CurrentTime());
            Assert.True(Drawn("Restart").Enabled);
            Assert.NotNull(Drawn("Paused"));

            EngineHost.Key(KeyCode.Escape);
            StateGameRaceResume resume = host.Reach<StateGameRaceResume>(2);
            Assert.True(host.RunUntil(() => !resume.IsAttached(), 100));
            Assert.Equal(1f, Time.timeScale);
            EngineHost.RunFrames(10);
            Assert.True(Race.RaceWorld.getLiveSkier().CurrentTime() > time);

            EngineHost.Key(KeyCode.Escape);
            host.Reach<StateGameRacePaused>(2);
            File.Delete(Path.Combine(host.Save, "Profiles.xml"));
            EngineHost.Press("Back");
            host.Reach<StateGameRaceStartMenu>(5);
            Assert.True(File.Exists(Path.Combine(host.Save, "Profiles.xml")));
            Assert.False(State.FetchOrCreate<StateGameRaceRacing>().IsAttached());
            Assert.Equal(1f, Time.timeScale);
        }
    }

    // Job 4: Restart puts the skier back on the start and the race starts again on the next tap.
    [Fact]
    public void RestartPutsTheSkierBackOnTheStart()
    {
        using (GameHost host = new GameHost())
        {
            OpenStartMenu(host);
            StartRace(host);
            EngineHost.RunFrames(90);
            Assert.True(Race.RaceWorld.getLiveSkier().TrackDistance() > 10);
            EngineHost.Press("II");
            host.Reach<StateGameRacePaused>(2);
            EngineHost.Press("Restart");
            host.Reach<StateGameRaceRestart>(5);
            host.Reach<StateGameRaceRacing>(5);
            EngineHost.RunFrames(3);
            Assert.False(Race.RaceWorld.IsRunning());
            Assert.InRange(Race.RaceWorld.getLiveSkier().TrackDistance(), 2.0, 2.5);
            Assert.Equal(1f, Time.timeScale);
            EngineHost.Click(640, 300);
            Assert.True(Race.RaceWorld.IsRunning());
        }
    }

    // Job 5: the end camera and the final time; the results wait five seconds unless a tap skips them; the
    // run's statistics go to the profile, saved.
    [Fact]
    public void FinishShowsTheEndCameraThenTheResultsAndSavesTheStatistics()
    {
        using (GameHost host = new GameHost())
        {
            OpenStartMenu(host);
            StartRace(host);
            host.Reach<StateGameRaceFinished>(1500);
            EngineHost.RunFrames(30);
            Assert.Equal("EndCamera", Race.RaceWorld.CameraObject.transform.parent.name);
            Assert.NotNull(Drawn(ModeGameRace.FormatTime(Race.RaceWorld.getLiveSkier().Race.TotalFinalTime())));
            Assert.Null(Drawn("Restart"));
            EngineHost.Click(640, 300);
            EngineHost.RunFrame();
            Assert.NotNull(Drawn("Restart"));
            Assert.NotNull(Drawn("Replay"));
            Assert.NotNull(Drawn("Ranking"));
            Assert.True(State.FetchOrCreate<StateGameRaceSummary>().IsAttached());

            EngineHost.Press("Back");
            host.Reach<StateGameRaceStartMenu>(5);
            a.SessionStatistics stats = new a.PlayStatistics().GetTotals();
            Assert.Equal(1, stats.GetStarts());
            Assert.Equal(1, stats.GetFinishes());
            Assert.True(stats.GetDistance() >= 470 && stats.GetTopSpeed() > 15000, stats.GetDistance() + " m, " + stats.GetTopSpeed());
            Assert.Contains("stats", File.ReadAllText(Path.Combine(host.Save, "Profiles.xml")));
        }
    }

    // Job 6: the summary's six rows, a first run a personal best (stored), the restarted run with the same input
    // skiing the same times, compared with the ghost and the best in colours (a tie green), the pending notification shown once.
    [Fact]
    public void SummaryComparesWithGhostAndPersonalBest()
    {
        using (GameHost host = new GameHost())
        {
            OpenStartMenu(host);
            StartRace(host);
            RunToResults(host);
            StateGameRaceSummary summary = host.Reach<StateGameRaceSummary>(2);
            int[] first = Race.RaceWorld.getLiveSkier().Race.FirstLap.checkPointList.ToArray();
            Assert.Equal("New personal best!", summary.RootControl.GetControlById<Label>("LabelTitle").Text);
            Assert.Equal(ModeGameRace.FormatTime(first[5]), summary.RootControl.GetControlById<Label>("LabelTime6").Text);
            Assert.Contains("PersonalBest", File.ReadAllText(Path.Combine(host.Save, "UserConfig.xml")));

            PlayerPrefs.SetString("notification", "Welcome back");
            EngineHost.Press("Restart");
            host.Reach<StateGameRaceRacing>(10);
            EngineHost.RunFrames(3);
            Assert.Equal(2, Race.RaceWorld.GetSkiers().Count);
            EngineHost.Click(640, 300);
            Assert.True(host.RunUntil(() => Drawn("Welcome back") != null, 1500), EngineHost.ScreenText());
            Assert.True(string.IsNullOrEmpty(PlayerPrefs.GetString("notification")));
            Assert.Equal(first, Race.RaceWorld.getLiveSkier().Race.FirstLap.checkPointList.ToArray());
            Assert.Equal("Finished (pb: " + ModeGameRace.FormatTime(first[5]) + ")", summary.RootControl.GetControlById<Label>("LabelTitle").Text);
            Assert.Equal(ModeGameRace.FormatTime(first[0]), summary.RootControl.GetControlById<Label>("LabelPB1").Text);
            Assert.Equal(ModeGameRace.FormatTime(first[0]), summary.RootControl.GetControlById<Label>("LabelGhost1").Text);
            // A tie is the fastest for both: green.
            Assert.Equal(new Color(0.1f, 1f, 0.1f), summary.RootControl.GetControlById<Label>("LabelSector1").GetTextColor());
            Assert.Equal(new Color(0.1f, 1f, 0.1f), summary.RootControl.GetControlById<Label>("LabelSectorGH1").GetTextColor());
        }
    }

    // Job 6, time attack: the run ends when the time is up; the summary shows its total only.
    [Fact]
    public void TimeAttackSummaryShowsTheTotalOnly()
    {
        using (GameHost host = new GameHost())
        {
            OpenStartMenu(host, "Time attack");
            StartRace(host);
            RunToResults(host);
            StateGameRaceSummary summary = host.Reach<StateGameRaceSummary>(2);
            Assert.Equal(ModeGameRace.FormatTime(Race.RaceWorld.getLiveSkier().Race.TotalFinalTime()), summary.RootControl.GetControlById<Label>("LabelTime6").Text);
            Assert.True(string.IsNullOrEmpty(summary.RootControl.GetControlById<Label>("LabelTime1").Text));
        }
    }

    // The time formatters: times, signed differences, running times.
    // Job 6, time attack on Streif: the countdown starts from the track's own start time, and the first checkpoint
    // adds its bonus.
    [Fact]
    public void TimeAttackOnStreifCountsDownAndAddsABonus()
    {
        using (GameHost host = new GameHost())
        {
            OpenStartMenu(host, "Time attack", "Streif");
            StartRace(host);
            SkierPhysic live = Race.RaceWorld.getLiveSkier();
            EngineHost.RunFrames(30);
            Assert.InRange(live.GetData().LastTime, 8.5, 10.0);
            Assert.True(host.RunUntil(() => live.Race.FirstLap.checkPointList.Count == 1, 400), live.GetData().LastTime.ToString());
            // About 2 s were left at the checkpoint (8 s in); its bonus of 5 s, scaled by the segment, shows on the next frame.
            EngineHost.RunFrame();
            Assert.InRange(live.GetData().LastTime, 6.0, 7.5);
        }
    }

    [Fact]
    public void TimesAreFormattedAsMinutesSecondsAndHundredths()
    {
        Assert.Equal("1:23.45", ModeGameRace.FormatTime(83456));
        Assert.Equal("0:00.00", ModeGameRace.FormatTime(-5));
        Assert.Equal("-1.23", ModeGameRace.FormatTimeDifference(-1234));
        Assert.Equal("+1:01.00", ModeGameRace.FormatTimeDifference(61000));
        Assert.Equal("1:23.4", ModeGameRace.FormatRunningTime(83456));
    }
}
