/*
 * Runs the whole game inside a GameHost and checks the mode selection through what EngineHost
 * draws, presses and logs. OpenModeSelection is the shared entry, also used by other test classes:
 * it waits until loading has finished and Play is drawn, presses Play and runs one more frame.
 * Each test owns its host in a using block, and host.Save holds the config and profile files that
 * the tests read back. AddTracks is handed to one host to edit the edition file in the data folder
 * it is given.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Racing;
using UnityEngine;
using Xunit;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

public class MenuTests
{
    /// <summary>
    /// Takes the last matching item, so a text drawn later wins over an earlier one; null when no
    /// item has that text.
    /// </summary>
    private static EngineHost.DrawItem Drawn(string text)
    {
        return EngineHost.Screen.LastOrDefault(item => item.Text == text);
    }

    /// <summary>
    /// Starts (or restarts) the game and goes from the main menu to the mode selection.
    /// </summary>
    internal static StateGameMenuModeSelection OpenModeSelection(GameHost host)
    {
        host.Reach<StateGameMenuMain>();
        // Loading spans frames, so this polls; the screen text is the failure message, so a
        // timeout shows what was on screen.
        Assert.True(host.RunUntil(() => ControlNode.Instance.LoadingPhase == LoadingPhase.FINISHED && Drawn("Play") != null), EngineHost.ScreenText());
        EngineHost.Press("Play");
        StateGameMenuModeSelection selection = host.Reach<StateGameMenuModeSelection>(3);
        // The extra frame comes before callers read the selection's controls or drawn items.
        EngineHost.RunFrame();
        return selection;
    }

    private static Canvas Find(State state, string id)
    {
        return state.RootControl.GetControlById<Canvas>(id);
    }

    // Job 1: mode, weather and a track of seven (pages of 3, 3, 1; the arrow swipes to the second) enter the
    // race mode behind the loading screen with the choice stored; the back key returns to the menu, Back there
    // to the main menu.
    [Fact]
    public void ModeSelectionEntersTheRaceModeWithTheChoice()
    {
        // With Track04 to Track07 added there are seven tracks, shown on pages of 3, 3 and 1.
        using (GameHost host = new GameHost(AddTracks))
        {
            StateGameMenuModeSelection selection = OpenModeSelection(host);
            Canvas pages = Find(selection, "CanvasSwipeContent");
            Assert.Equal(new[] { 3, 3, 1 }, pages.GetSubviews().Select(page => page.FindControls<Canvas>("CanvasTrack").Count()));
            // Before any swipe the second page begins exactly at the right edge of the page
            // strip's bounds.
            Assert.Equal(pages.Bounds.x + pages.Bounds.width, pages.GetSubviews()[1].Bounds.x);
            Assert.True(EngineHost.Press(">"));
            // Ninety frames let the swipe settle, leaving the second page within half a unit of
            // the parent's left edge.
            EngineHost.RunFrames(90);
            Assert.InRange(pages.GetSubviews()[1].Bounds.x - pages.Parent.Bounds.x, -0.5f, 0.5f);
            Assert.True(EngineHost.Press("Time attack"));
            // Weather opens the slide-up sub-menu; ten frames let it move in before Snow is
            // pressed.
            EngineHost.Press("Weather");
            EngineHost.RunFrames(10);
            Assert.True(EngineHost.Press("Snow"));
            // The label joins the mode and the weather chosen.
            Assert.NotNull(Drawn("Time attack, Snow"));

            Assert.True(EngineHost.Press("Track05"));
            ModeGameRace race = State.FetchOrCreate<ModePlay>() as ModeGameRace;
            Assert.True(race.IsAttached());
            Assert.Equal("Track05", race.CurrentTrackName);
            Assert.Equal(5, race.CurrentTrackId);
            Assert.Equal(GameMode.MINIMODE_TIMEATTACK, race.CurrentGameMode);
            Assert.Equal(Weather.SNOW, race.CurrentWeather);
            // The loading screen's parent is the race, so it sits over the race while that loads.
            StateGameMenuLoading loading = (StateGameMenuLoading)State.FetchOrCreate<StateLoading>();
            Assert.Same(race, loading.Parent);
            Assert.Equal("Track05", loading.LabelTrack.Text);
            string saved = File.ReadAllText(Path.Combine(host.Save, "UserConfig.xml"));
            Assert.Contains("TrackName=\"Track05\"", saved);
            Assert.Contains("GameMode=\"MINIMODE_TIMEATTACK\"", saved);
            // The weather is saved as a number, the game mode by its name.
            Assert.Contains("Weather=\"4\"", saved);

            // Track05 has no level: the race gives up and goes back to the menu.
            EngineHost.RunFrames(3);
            Assert.False(race.IsAttached());
            // Once the race has detached, the selection comes back and one frame draws its Back
            // button.
            host.Reach<StateGameMenuModeSelection>(3);
            EngineHost.RunFrame();
            Assert.True(EngineHost.Press("Back"));
            host.Reach<StateGameMenuMain>(3);
        }
    }

    // A tap beside the pages before any page is current keeps the carousel as it is.
    [Fact]
    public void TapBesideThePagesBeforeAnyPageIsCurrent()
    {
        using (GameHost host = new GameHost())
        {
            StateGameMenuModeSelection selection = OpenModeSelection(host);
            // A swipe animator built here is put into the selection's private swipe field by
            // reflection, so the tap meets a carousel with no current item.
            DragInput.SwipeAnimator swipe = new DragInput.SwipeAnimator(Find(selection, "CanvasContent"), DragInput.DragController.DragAxis.Horizontal, DragInput.SwipeAnimator.Alignment.Middle);
            swipe.Activate();
            typeof(StateGameMenuModeSelection).GetField("swipe", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(selection, swipe);
            Canvas viewport = Find(selection, "CanvasViewport");
            EngineHost.RunFrame();
            // Five units inside the viewport's top-left corner lies beside the pages.
            EngineHost.Click(viewport.Bounds.x + 5f, viewport.Bounds.y + 5f);
            EngineHost.RunFrames(2);
            Assert.Null(swipe.GetCurrentItem());
            // The current item stays null and no log line starts with Exception.
            Assert.DoesNotContain(EngineHost.Log, line => line.StartsWith("Exception"));
        }
    }

    /// <summary>
    /// Puts Track04 to Track08 before the closing Tracks and TrackSettings tags of the edition
    /// file; for i = 4 the Id is "4" and the Name "Track04".
    /// </summary>
    private static void AddTracks(string data)
    {
        string path = Path.Combine(data, "Bundles", "AppConfig", "GameEdition.xml");
        string xml = File.ReadAllText(path);
        // Track08 has no game type, so no mode lists it.
        for (int i = 4; i <= 8; i++)
        {
            xml = xml.Replace("</Tracks>", "<Track Id=\"" + i + "\" Name=\"Track0" + i + "\" /></Tracks>")
                .Replace("</TrackSettings>", "<TrackSetting xsi:type=\"GameTrackSetting\" Name=\"Track0" + i + "\"" + (i < 8 ? " GameType=\"RACE\"" : "") + " /></TrackSettings>");
        }
        // The data file is overwritten in place before the game reads it.
        File.WriteAllText(path, xml);
    }

    // Job 2: push keeps the closed top, replace pops the top only, switch clears; the messages and the back key.
    [Fact]
    public void SubMenuStackFollowsTheMessagesAndTheBackKey()
    {
        using (GameHost host = new GameHost())
        {
            StateGameMenuModeSelection selection = OpenModeSelection(host);
            State profile = State.FetchOrCreate<StatePlayerProfile>();
            State avatar = State.FetchOrCreate<StateGameAvatar>();
            ControlNode.PostMessage(new IStatePushRequest { SecondaryState = profile }, false);
            ControlNode.PostMessage(new IStatePushRequest { SecondaryState = avatar }, false);
            Assert.False(profile.IsAttached());
            // The second push leaves the profile detached underneath, and the avatar opens as a
            // sub-state.
            Assert.True(avatar.IsAttached() && avatar.IsSubState);
            // While a sub-menu is open the selection's content is hidden.
            Assert.False(Find(selection, "CanvasContent").IsVisible);
            // The back key pops the avatar and attaches the profile again.
            EngineHost.Key(KeyCode.Escape);
            Assert.False(avatar.IsAttached());
            Assert.True(profile.IsAttached());

            // Replace swaps the top, the profile, for the avatar.
            ControlNode.PostMessage(new IStateReplaceRequest { PrimaryState = avatar }, false);
            Assert.False(profile.IsAttached());
            Assert.True(avatar.IsAttached());
            ControlNode.PostMessage(new IStatePushRequest { SecondaryState = profile }, false);
            // The SubMenu message empties the stack and opens the avatar alone, so the profile
            // pushed just before goes.
            ControlNode.PostMessage(new StateMenuBar.SubMenu { subMenu = avatar }, false);
            Assert.False(profile.IsAttached());
            bool stopped = false;
            // The selection takes ControlInfoPopup: it sets stopped, closes the sub-menu and shows
            // its content again.
            selection.HandleEvent(new ControlInfoPopup(), ref stopped);
            Assert.True(stopped);
            Assert.False(avatar.IsAttached());
            Assert.True(Find(selection, "CanvasContent").IsVisible);

            ((XmlGameUserConfig)State.FetchOrCreate<UserConfigManager>().Config).Language = "de";
            State.FetchOrCreate<MagicGame>().RestartGame();
            EngineHost.RunFrame();
            Assert.NotNull(Drawn("Hier das Wetter wählen"));

            EngineHost.Key(KeyCode.Escape);
            host.Reach<StateGameMenuMain>(3);
        }
    }

    // Job 3: the toggle slides the sub-menu up in 0.25 s and turns the arrow; a tap outside closes it.
    [Fact]
    public void SlideUpMenuOpensAndClosesOnATapOutside()
    {
        using (GameHost host = new GameHost())
        {
            StateGameMenuModeSelection selection = OpenModeSelection(host);
            Canvas menu = Find(selection, "CanvasSubMenu");
            Assert.False(menu.IsVisible);
            EngineHost.Press("Weather");
            EngineHost.RunFrames(3);
            // The shown position scales 222 of a 320-unit height to the screen: with a height of
            // 640 it is 444.
            float shown = 222f * Screen.height / 320f;
            // After three frames the menu is visible and still moving, between the shown position
            // and the screen bottom.
            Assert.True(menu.IsVisible && menu.Bounds.y > shown && menu.Bounds.y < Screen.height);
            EngineHost.RunFrames(6);
            // By nine frames in all it rests at the shown position, to two places.
            Assert.Equal(shown, menu.Bounds.y, 2);
            // The arrow's rotation is private, so it is read by reflection; 180 means it has
            // turned.
            FieldInfo rotation = typeof(Control).GetField("rotation", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Equal(180f, (float)rotation.GetValue(selection.RootControl.GetControlById<Image>("ImageUp")));
            // Choosing a weather leaves the menu open; only the tap outside closes it.
            EngineHost.Press("Ice");
            Assert.True(menu.IsVisible);
            EngineHost.Click(100, 100);
            EngineHost.RunFrames(8);
            Assert.False(menu.IsVisible);
            // Closed, the menu is parked at the screen bottom again.
            Assert.Equal((float)Screen.height, menu.Bounds.y);
        }
    }

    // Job 4: hints beside their controls, closed one by one; the level and the seen keys are kept per
    // state in the user config and survive a restart.
    [Fact]
    public void HintsAreClosedAndTheirLevelSurvivesARestart()
    {
        using (GameHost host = new GameHost())
        {
            OpenModeSelection(host);
            EngineHost.DrawItem back = Drawn("Back");
            EngineHost.DrawItem toggle = Drawn("Weather");
            EngineHost.DrawItem hint = Drawn("Back to the main menu");
            // The Back hint starts at Back's right edge, with its bottom on Back's top; the
            // weather hint ends at the toggle's left edge.
            Assert.Equal(back.Rect.x + back.Rect.width, hint.Rect.x);
            Assert.Equal(back.Rect.y - hint.Rect.height, hint.Rect.y);
            Assert.Equal(toggle.Rect.x - hint.Rect.width, Drawn("Choose the weather here").Rect.x);
            EngineHost.Press("Weather");
            EngineHost.RunFrame();
            Assert.Null(Drawn("Choose the weather here"));
            UiHintPair record = State.FetchOrCreate<UserConfigManager>().Config.UiHints.Single();
            Assert.Equal("StateGameMenuModeSelection", record.State);
            // A seen key joins the state, the level, 1, and the control name.
            Assert.Equal(new[] { "StateGameMenuModeSelection.UiHintLevel.1.ButtonToggleMenu" }, record.SeenHints);

            // A track leaves the selection; host.Start then restarts the game from the saved
            // files.
            EngineHost.Press("Lauberhorn");
            host.Start();
            OpenModeSelection(host);
            Assert.Null(Drawn("Choose the weather here"));
            Assert.True(EngineHost.Press("Back"));
            host.Reach<StateGameMenuMain>(3);
            host.Start();
            OpenModeSelection(host);
            // After another restart the next hint shows, the Back hint does not, and level 3 is
            // saved.
            Assert.NotNull(Drawn("Pick a track to start"));
            Assert.Null(Drawn("Back to the main menu"));
            EngineHost.Press("Lauberhorn");
            Assert.Contains("Level=\"3\"", File.ReadAllText(Path.Combine(host.Save, "UserConfig.xml")));
        }
    }

    // Job 5: leaving the selection (Back: OpenSaveGameThen; a track: PopThenInvoke) saves the profile first.
    [Fact]
    public void LeavingTheSelectionSavesTheProfileFirst()
    {
        using (GameHost host = new GameHost())
        {
            string profiles = Path.Combine(host.Save, "Profiles.xml");
            OpenModeSelection(host);
            // Deleted only after the selection is open, so its return shows that leaving wrote it.
            File.Delete(profiles);
            EngineHost.Press("Back");
            Assert.True(File.Exists(profiles));
            host.Reach<StateGameMenuMain>(3);

            OpenModeSelection(host);
            File.Delete(profiles);
            EngineHost.Press("Saslong");
            // The profile is written even though the race mode follows at once.
            Assert.True(File.Exists(profiles));
            Assert.True(State.FetchOrCreate<ModePlay>().IsAttached());
        }
    }

    // Job 6: the top bar over the selection; Profile and Avatar open their screens as sub-menus, which the
    // menu mode does not resume on their own.
    [Fact]
    public void TopBarOpensProfileAndAvatarAsSubMenus()
    {
        using (GameHost host = new GameHost())
        {
            StateGameMenuModeSelection selection = OpenModeSelection(host);
            StateTopBar topBar = State.FetchOrCreate<StateTopBar>();
            // The top bar is a child of the selection.
            Assert.Same(selection, topBar.Parent);
            Assert.NotNull(Drawn("DefaultUser"));
            Assert.True(EngineHost.Press("Profile"));
            State profile = State.FetchOrCreate<StatePlayerProfile>();
            Assert.True(profile.IsAttached() && profile.IsSubState);
            Assert.False(Find(selection, "CanvasContent").IsVisible);
            Assert.True(EngineHost.Press("Avatar"));
            Assert.True(State.FetchOrCreate<StateGameAvatar>().IsAttached());
            // Avatar, pressed while the profile is open, takes its place.
            Assert.False(profile.IsAttached());
            EngineHost.Key(KeyCode.Escape);
            EngineHost.Key(KeyCode.Escape);
            // After two back keys the content is visible again, and the menu mode holds the
            // selection as its last menu state.
            Assert.True(Find(selection, "CanvasContent").IsVisible);
            Assert.Same(selection, State.FetchOrCreate<ModeMenu>().LastMenuState);
        }
    }
}
