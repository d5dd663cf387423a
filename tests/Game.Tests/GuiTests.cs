/*
 * These xUnit tests drive the game's GUI through the GameHost and EngineHost harness and check
 * what reaches the screen. Each test opens a GameHost in a using block and usually reaches the
 * main menu through StartAtMainMenu. It then presses controls by their drawn text, sends keys,
 * runs frames and inspects the results. Those results include the recorded draw list
 * EngineHost.Screen, opened URLs, the quit flag and which states are attached. The layout and
 * input tests pass AddBundles to the host so that extra bundle folders and a test MXML layout
 * exist in the data directory. The assertions compare State.FetchOrCreate results with states that
 * were pushed or reached, so they treat it as handing back the attached instance of each type.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;
using Utilities;
using Xunit;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

public class GuiTests
{
    /// <summary>
    /// Returns the last item in the recorded draw list whose text matches exactly, or null when
    /// nothing with that text was drawn.
    /// </summary>
    private static EngineHost.DrawItem Drawn(string text)
    {
        return EngineHost.Screen.LastOrDefault(item => item.Text == text);
    }

    /// <summary>
    /// Starts the game and runs until the main menu is drawn and the start has finished.
    /// </summary>
    internal static StateGameMenuMain StartAtMainMenu(GameHost host)
    {
        StateGameMenuMain menu = host.Reach<StateGameMenuMain>();
        // Both conditions are needed, because loading can reach FINISHED before the menu's buttons
        // are drawn. The screen dump is the failure message, so a timeout shows what was on
        // screen.
        Assert.True(host.RunUntil(() => ControlNode.Instance.LoadingPhase == LoadingPhase.FINISHED && Drawn("Credits") != null), EngineHost.ScreenText());
        return menu;
    }

    // Job 1: after the start the main menu is drawn with its buttons; ButtonCuche opens togc21:.
    [Fact]
    public void MainMenuIsDrawnAndCucheOpensTheCompanionApp()
    {
        using (GameHost host = new GameHost())
        {
            StartAtMainMenu(host);
            // Asking for the generic main menu yields the mobile subclass.
            Assert.IsType<StateGameMobileMenuMain>(State.FetchOrCreate<StateGameMenuMain>());
            Assert.Equal("Button", Drawn("Credits").Kind);
            Assert.True(EngineHost.Press("Cuche"), EngineHost.ScreenText());
            Assert.Equal("togc21:", EngineHost.OpenedUrls.Last());
        }
    }

    // Job 2: credits scroll up and return to the main menu; Back returns at once; web page; feedback mail.
    [Fact]
    public void CreditsScrollBackWebAndMail()
    {
        using (GameHost host = new GameHost())
        {
            StateGameMenuMain menu = StartAtMainMenu(host);
            Assert.True(EngineHost.Press("Credits"));
            StateMenuCredits credits = host.Reach<StateMenuCredits>();
            EngineHost.RunFrame();
            // The text's y is read after one frame so that the start position is laid out before
            // scrolling is measured.
            float start = credits.RootControl.GetControlById<Text>("Text").Bounds.y;
            EngineHost.RunFrames(30);
            // A smaller y means higher on screen, so after 30 frames the credits must have moved
            // up by more than 50 units.
            Assert.True(credits.RootControl.GetControlById<Text>("Text").Bounds.y < start - 50f);
            Assert.NotNull(Drawn("OC:21 Mobile  v3.2"));
            // The scroll ends on its own and hands back to the menu, within a bound of 900.
            Assert.True(host.RunUntil(() => menu.IsAttached(), 900));
            Assert.False(credits.IsAttached());

            // The next press needs the menu's Credits button drawn again before it can be found.
            Assert.True(host.RunUntil(() => Drawn("Credits") != null));
            EngineHost.Press("Credits");
            host.Reach<StateMenuCredits>();
            EngineHost.RunFrame();
            Assert.True(EngineHost.Press("Back"));
            host.Reach<StateGameMenuMain>(3);

            EngineHost.RunFrame();
            EngineHost.Press("Credits");
            host.Reach<StateMenuCredits>();
            EngineHost.RunFrame();
            Assert.True(EngineHost.Press("Website"));
            // The website goes to the in-app web view's URL list, not to EngineHost.OpenedUrls.
            Assert.Equal("http://localhost:8080/web/index.php?nav=home", WebView.OpenedUrls.Last());
            Assert.True(State.FetchOrCreate<WebViewPluginManager>().IsAttached());
            EngineHost.RunFrame();
            // While the web view is attached, the credits menu bar is hidden.
            Assert.False(credits.RootControl.GetControlById<Canvas>("CanvasMenuBar").IsVisible);
            EngineHost.Key(KeyCode.Escape);
            // Escape closes only the web view, and the credits screen stays attached underneath.
            Assert.False(State.FetchOrCreate<WebViewPluginManager>().IsAttached());
            Assert.True(credits.IsAttached());

            EngineHost.RunFrame();
            Assert.True(EngineHost.Press("Feedback"));
            string mail = EngineHost.OpenedUrls.Last();
            // Only the fixed start of the mail URL is compared, because the body goes on with
            // product details.
            Assert.StartsWith("mailto:service@support.example?subject=Feedback&body=Product", mail);
            Assert.Contains("ValmeBex%20OC", mail);
            // Spaces in the body must be percent-encoded as %20, never form-encoded as '+'.
            Assert.DoesNotContain("+", mail);
        }
    }

    // Job 3: the back key on the main menu asks; cancel stays in the game, confirm quits.
    [Fact]
    public void BackKeyAsksBeforeQuitting()
    {
        using (GameHost host = new GameHost())
        {
            StateGameMenuMain menu = StartAtMainMenu(host);
            // Escape on the main menu opens the exit question instead of quitting.
            EngineHost.Key(KeyCode.Escape);
            Assert.NotNull(Drawn("Do you want to quit the game?"));
            Assert.True(EngineHost.Press("Cancel"));
            // Cancel detaches the exit state and leaves the quit flag unset.
            Assert.False(State.FetchOrCreate<StateMenuExit>().IsAttached());
            Assert.True(menu.IsAttached());
            Assert.False(EngineHost.QuitRequested);
            // Escape is sent again, because the first dialog was closed by Cancel.
            EngineHost.Key(KeyCode.Escape);
            Assert.True(EngineHost.Press("OK"));
            Assert.True(EngineHost.QuitRequested);
        }
    }

    // Job 4: StateError and MyStateMessage show their text, OK closes them; the error swallows the back key.
    [Fact]
    public void ErrorAndMessageShowTheirTextAndCloseOnOk()
    {
        using (GameHost host = new GameHost())
        {
            StateGameMenuMain menu = StartAtMainMenu(host);
            // PushState returns the new state, so its text is set before the first frame draws it.
            menu.PushState<StateError>().Text.Text = "Connection failed";
            EngineHost.RunFrame();
            Assert.NotNull(Drawn("Connection failed"));
            // Controls below the error are drawn disabled.
            Assert.False(Drawn("Credits").Enabled);
            EngineHost.Key(KeyCode.Escape);
            // Escape neither closes the error nor opens the exit question.
            Assert.True(State.FetchOrCreate<StateError>().IsAttached());
            Assert.False(State.FetchOrCreate<StateMenuExit>().IsAttached());
            Assert.True(EngineHost.Press("OK"));
            Assert.False(State.FetchOrCreate<StateError>().IsAttached());

            menu.PushState<MyStateMessage>().Text.Text = "Ghost saved";
            EngineHost.RunFrame();
            Assert.NotNull(Drawn("Ghost saved"));
            // Unlike the confirm state, the message offers only OK.
            Assert.Null(Drawn("Cancel"));
            Assert.True(EngineHost.Press("OK"));
            Assert.False(State.FetchOrCreate<MyStateMessage>().IsAttached());
        }
    }

    // Job 5: queued notifications slide in and out one after another, then the popup closes; at most five wait.
    [Fact]
    public void NotificationsSlideInAndOutOneAfterAnother()
    {
        using (GameHost host = new GameHost())
        {
            StartAtMainMenu(host);
            StateNotificationPopup popup = State.FetchOrCreate<StateNotificationPopup>();
            foreach (string text in new[] { "First", "Second", "Third" })
            {
                // True means the notification was accepted into the popup's queue.
                Assert.True(popup.ShowNotification(text, null));
            }
            string[] texts = { "First", "Second", "Third" };
            List<KeyValuePair<string, float>> seen = new List<KeyValuePair<string, float>>();
            Assert.True(host.RunUntil(() =>
            {
                // Each frame records the y of the first notification text on screen. The loop ends
                // once the popup detaches, within a bound of 600.
                EngineHost.DrawItem item = EngineHost.Screen.FirstOrDefault(i => texts.Contains(i.Text));
                if (item != null)
                {
                    seen.Add(new KeyValuePair<string, float>(item.Text, item.Rect.y));
                }
                return !popup.IsAttached();
            }, 600));
            // The distinct order of appearance must equal the queue order, which shows they ran
            // one at a time.
            Assert.Equal(texts, seen.Select(s => s.Key).Distinct());
            foreach (string text in texts)
            {
                // Each one comes in from above the screen to its place (y 32) and goes out again.
                Assert.True(seen.First(s => s.Key == text).Value < 0f && seen.Last(s => s.Key == text).Value < 0f);
                // Exactly y 32 must be hit in some frame, not only passed through.
                Assert.Contains(new KeyValuePair<string, float>(text, 32f), seen);
            }

            // No frame runs between these calls, so six are accepted and the seventh returns
            // false. This caps how many the popup holds at once.
            for (int i = 0; i < 6; i++)
            {
                Assert.True(popup.ShowNotification("Note " + i, null));
            }
            Assert.False(popup.ShowNotification("Too many", null));
        }
    }

    // Job 6: while bundles load, the loading screen shows the progress and a hint and closes at FINISHED;
    // cancel reloads the application.
    [Fact]
    public void LoadingScreenShowsProgressAndHintClosesWhenFinishedAndCancelReloads()
    {
        // AddBundles runs with the data directory before the game starts, so the Extra bundles and
        // TestLayout exist.
        using (GameHost host = new GameHost(AddBundles))
        {
            StateGameMenuMain menu = StartAtMainMenu(host);
            ((XmlGameUserConfig)State.FetchOrCreate<UserConfigManager>().Config).TrackName = "Track01";
            // Each requested bundle holds one 1000-character file, so the loading has bytes to
            // count.
            menu.RequestBundle("Extra1");
            menu.RequestBundle("Extra2");
            StateLoading loading = menu.PushState<StateLoading>();
            // With RemoveParent false, the menu is expected to stay attached after the loading
            // screen closes.
            loading.RemoveParent = false;
            EngineHost.RunFrame();
            Assert.Contains(EngineHost.Screen, i => i.Text != null && i.Text.StartsWith("Loading"));
            Assert.Contains(EngineHost.Screen, i => i.Text != null && i.Text.Contains("B/"));
            // One of two hints is shown, so either text is accepted.
            Assert.Contains(EngineHost.Screen, i => i.Text == "Tilt the phone to steer." || i.Text == "Crouch on the straights to go faster.");
            // The loading image name is built from the TrackName set on the user config just
            // before.
            Assert.Contains(EngineHost.Screen, i => i.Texture == "Gui/Textures/LoadingTrack01.jpg");
            // The failure message carries the loading phase and the screen dump.
            Assert.True(host.RunUntil(() => !loading.IsAttached(), 30), ControlNode.Instance.LoadingPhase + EngineHost.ScreenText());
            Assert.Equal(LoadingPhase.FINISHED, ControlNode.Instance.LoadingPhase);
            Assert.True(menu.IsAttached());

            // This requests Extra3 through Extra8 for a second loading screen, which is then
            // cancelled.
            for (int i = 3; i < 9; i++)
            {
                menu.RequestBundle("Extra" + i);
            }
            menu.PushState<StateLoading>();
            EngineHost.RunFrame();
            Assert.True(EngineHost.Press("Cancel"), EngineHost.ScreenText());
            // The init scene was loaded once at startup, so a second load shows that Cancel
            // reloaded the application.
            Assert.True(host.RunUntil(() => EngineHost.LoadedLevels.Count(level => level == GameHost.InitScene) == 2), string.Join("\n", EngineHost.Log));
        }
    }

    /// <summary>
    /// Returns x, y, width and height, so bounds can be compared as one array.
    /// </summary>
    private static float[] Corners(Rect rect)
    {
        return new[] { rect.x, rect.y, rect.width, rect.height };
    }

    /// <summary>
    /// Creates Extra1 to Extra8, each with a 1000-character text file, and writes TestLayout.mxml
    /// into the Gui bundle.
    /// </summary>
    private static void AddBundles(string data)
    {
        for (int i = 1; i < 9; i++)
        {
            Directory.CreateDirectory(Path.Combine(data, "Bundles", "Extra" + i));
            File.WriteAllText(Path.Combine(data, "Bundles", "Extra" + i, "Extra.txt"), new string('x', 1000));
        }
        // The 480x320 layout holds an unknown Frame element and a second ButtonOk id on a root
        // Label. It also has an HSlider whose id matches a Label field, a digits-only text input,
        // a password input and a two-button radio group.
        File.WriteAllText(Path.Combine(data, "Bundles", "Gui", "Gui", "TestLayout.mxml"),
            "<mx:Application xmlns:mx='http://www.adobe.com/2006/mxml' width='480' height='320'>" +
            "<mx:Canvas id='CanvasContent' x='10' y='20' width='200' height='100'>" +
            "<mx:Button id='ButtonOk' x='5' y='5' width='60' height='20' label='@Resource(key=\"StateConfirm.ButtonOk\")'/>" +
            "<mx:Label id='LabelPlain' x='5' y='40' text='StateConfirm.ButtonOk'/>" +
            "<mx:Image id='Image' source=\"@Embed(source='Textures/LoadingBar.png', scaleGridLeft='4', scaleGridRight='190')\"/>" +
            "<mx:Frame id='Unknown'/></mx:Canvas>" +
            "<mx:Label id='ButtonOk' x='0' y='0' width='10' height='10'/>" +
            "<mx:HSlider id='Slider' x='300' y='20' minimum='1' maximum='5'/>" +
            "<mx:TextInput id='TextInputNumber' x='300' y='100' width='100' height='20' constrain='digits' maxChars='3'/>" +
            "<mx:TextInput id='TextInputPass' x='300' y='180' width='100' height='20' displayAsPassword='true'/>" +
            "<mx:RadioButton id='RadioA' x='300' y='140' width='60' height='20' groupName='g' selected='true' label='A'/>" +
            "<mx:RadioButton id='RadioB' x='370' y='140' width='60' height='20' groupName='g' label='B'/></mx:Application>");
    }

    /// <summary>
    /// Fields are bound by matching id and type. LabelMissing has no element with its id.
    /// </summary>
    public class LayoutBase : State
    {
        public Canvas CanvasContent;
        public Button ButtonOk;
        public Label LabelMissing;
    }

    /// <summary>
    /// CanvasContent hides the base field with new. Slider is declared as Label while its element
    /// is a slider, so its type does not match.
    /// </summary>
    public class LayoutState : LayoutBase
    {
        public new Canvas CanvasContent;
        public Label LabelPlain;
        public Label Slider;
    }

    // Binding: own, inherited and hidden fields by id and type; missing id or other type gives null.
    // Reader: one control per known element (unknown ones skipped), @Resource texts translated, plain kept,
    // default sizes; layout scaled to the screen, children move with their parent.
    [Fact]
    public void LayoutBindsFieldsReadsElementsAndScales()
    {
        using (GameHost host = new GameHost(AddBundles))
        {
            StartAtMainMenu(host);
            LayoutState state = State.FetchOrCreate<LayoutState>();
            ControlNode.Instance.AddChild(state);
            // ReadRoot reads TestLayout for the state, and SetGuiLayout binds the fields.
            state.SetGuiLayout(GuiReader.ReadRoot(state, "TestLayout"));
            Assert.NotNull(state.CanvasContent);
            // The hidden field and the base field both receive the same canvas.
            Assert.Same(state.CanvasContent, ((LayoutBase)state).CanvasContent);
            // ButtonOk binds to the Button inside the canvas, not the root Label with the same id,
            // because the field type decides.
            Assert.Same(state.CanvasContent, state.ButtonOk.Parent);
            Assert.Null(state.LabelMissing);
            Assert.Null(state.Slider);
            // The @Resource label is looked up and translated.
            Assert.Equal("OK", state.ButtonOk.Text);
            // Plain text is kept as written even when it looks like a resource key.
            Assert.Equal("StateConfirm.ButtonOk", state.LabelPlain.Text);
            Assert.Null(state.RootControl.GetControlById<Canvas>("Unknown"));
            Assert.Null(state.RootControl.GetControlById<Label>("Slider"));
            // Both controls with the duplicate id are returned in document order.
            Assert.Equal(new[] { "Button", "Label" }, state.RootControl.FindControls<Control>("ButtonOk").Select(c => c.GetType().Name));
            Assert.Equal(new[] { "LabelPlain", "ButtonOk" }, state.RootControl.GetAllControlsByType<Label>().Select(c => c.Id));

            // The canvas sits at (10,20) and the button at (5,5) inside it, so (15,25) at scale 2
            // gives (30,50). Its 60x20 size becomes 120x40.
            Assert.Equal(new[] { 30f, 50f, 120f, 40f }, Corners(state.ButtonOk.Bounds));
            // The slider has no size in the layout, so the 320x24 here is its default size after
            // scaling.
            Assert.Equal(new[] { 600f, 40f, 320f, 24f }, Corners(state.RootControl.GetControlById<Slider>("Slider").Bounds));
            state.CanvasContent.SetY(300f);
            // SetY moves the canvas, and the button follows: 300 plus 5 times 2 gives 310.
            Assert.Equal(310f, state.ButtonOk.Bounds.y);
            EngineHost.RunFrame();
            Assert.Equal(310f, Drawn("OK").Rect.y);
            state.CanvasContent.IsVisible = false;
            EngineHost.RunFrame();
            // Hiding the canvas also stops its children from being drawn.
            Assert.Null(Drawn("OK"));

            // Clone(true) copies the subviews as new instances with the same ids, in the same
            // order and with the same text.
            Control copy = state.CanvasContent.Clone(true);
            Assert.Equal(state.CanvasContent.GetSubviews().Select(c => c.Id), copy.GetSubviews().Select(c => c.Id));
            Assert.NotSame(state.ButtonOk, copy.GetSubviews()[0]);
            Assert.Equal("OK", ((Button)copy.GetSubviews()[0]).Text);
        }
    }

    // Clicks go through RootNode.GuiAction after the GUI pass, and not while a modal state is above the
    // button's state or buttons are disabled.
    [Fact]
    public void ButtonsDoNotClickUnderAModalStateOrWhileDisabled()
    {
        using (GameHost host = new GameHost())
        {
            StartAtMainMenu(host);
            int clicks = 0;
            State.FetchOrCreate<StateGameMenuMain>().RootControl.GetControlById<Button>("ButtonCredits").OnClick = b => clicks++;
            // While buttons are disabled, a press does not run OnClick.
            State.ButtonsDisabled = true;
            EngineHost.Press("Credits");
            State.ButtonsDisabled = false;
            Assert.Equal(0, clicks);
            // The confirm state is pushed above the menu and blocks its buttons until Cancel
            // closes it.
            State.FetchOrCreate<StateGameMenuMain>().PushState<StateConfirm>();
            EngineHost.RunFrame();
            EngineHost.Press("Credits");
            Assert.Equal(0, clicks);
            EngineHost.Press("Cancel");
            EngineHost.Press("Credits");
            Assert.Equal(1, clicks);
        }
    }

    // The existing controls take their input: typed text filtered by the constraint and cut at maxChars,
    // one radio button of a group selected, the slider's value under the pointer; a disabled password
    // field with no text yet draws as empty.
    [Fact]
    public void TextInputRadioButtonsAndSliderTakeInput()
    {
        using (GameHost host = new GameHost(AddBundles))
        {
            StartAtMainMenu(host);
            LayoutState state = State.FetchOrCreate<LayoutState>();
            ControlNode.Instance.AddChild(state);
            state.SetGuiLayout(GuiReader.ReadRoot(state, "TestLayout"));
            TextInput pass = state.RootControl.GetControlById<TextInput>("TextInputPass");
            // With null text and the field disabled, the password field draws as a Label with its
            // bounds and empty text.
            pass.Text = null;
            pass.Enabled = false;
            EngineHost.RunFrame();
            Assert.Contains(EngineHost.Screen, item => item.Kind == "Label" && item.Rect.Equals(pass.Bounds) && item.Text == "");
            TextInput input = state.RootControl.GetControlById<TextInput>("TextInputNumber");
            // The click focuses the field so that the typed keys go to it.
            EngineHost.Click(input.Bounds.x + 10f, input.Bounds.y + 10f);
            EngineHost.Type("a12345");
            // The digits constraint drops 'a', and maxChars 3 cuts "12345" to "123".
            Assert.Equal("123", input.Text);

            // The radio button is pressed by its label.
            Assert.True(EngineHost.Press("B"));
            Assert.True(state.RootControl.GetControlById<RadioButton>("RadioB").Selected);
            Assert.False(state.RootControl.GetControlById<RadioButton>("RadioA").Selected);

            Slider slider = state.RootControl.GetControlById<Slider>("Slider");
            float changed = 0f;
            slider.ValueChanged = s => changed = s.Value;
            // At three quarters of the width, with minimum 1 and maximum 5, the value is 1 + 0.75
            // × 4 = 4.
            EngineHost.Click(slider.Bounds.x + (slider.Bounds.width * 0.75f), slider.Bounds.y + 5f);
            Assert.Equal(4f, changed);
        }
    }

    [Fact]
    public void GuiHelperReadsEmbedBordersAndHexColours()
    {
        // scaleGridTop is not a number, so it must leave the top border unchanged.
        Dictionary<string, string> borders = new Dictionary<string, string> { { "scaleGridLeft", "4" }, { "scaleGridRight", "190" }, { "scaleGridTop", "x" } };
        RectOffset offset = new RectOffset(1, 1, 1, 1);
        // The borders are read against a 200x16 texture into the given offset.
        GuiHelper.GetBorder(borders, new Texture2D(200, 16), offset);
        Assert.Equal(4, offset.left);
        // The right border is the texture width minus scaleGridRight: 200 - 190 = 10.
        Assert.Equal(10, offset.right);
        Assert.Equal(1, offset.top);
        // Hex pairs are divided by 255, so 0x33 gives 0.2.
        Assert.Equal(new Color(1f, 0f, 0.2f, 1f), GuiHelper.ConvertHexTo("#FF0033"));
        // Eight digits are read as red, green, blue and alpha, so the trailing 00 gives alpha 0.
        Assert.Equal(new Color(0f, 0f, 1f, 0f), GuiHelper.ConvertHexTo("0x0000FF00"));
        // A text that is not hex yields white.
        Assert.Equal(Color.white, GuiHelper.ConvertHexTo("red"));
        // The key is taken from the @Resource form, and the bundle argument is ignored.
        Assert.Equal("A.B", GuiReader.GetResourceKey("@Resource(bundle='strings', key='A.B')"));
        // A plain string without @Resource gives null.
        Assert.Null(GuiReader.GetResourceKey("A.B"));
    }
}
