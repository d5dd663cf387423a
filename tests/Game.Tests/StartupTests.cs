/*
 * xUnit tests drive the game's startup and its state machine through a disposable GameHost, then
 * check the drawn screen, which states are attached and which files were written. Tests wait with
 * RunUntil and Reach, and step the engine with RunFrame, RunFrames, Key and Press. Some hosts take
 * a callback that is handed the data folder path; the tests use it to move a bundle folder or edit
 * a settings XML. The nested Recorder states log each lifecycle call as a string, so a test can
 * compare the exact order of those calls.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Nullables;
using UnityEngine;
using Utilities;
using Xunit;

public class StartupTests
{
    /// <summary>
    /// Matches the whole text exactly, not a substring, against every item currently on
    /// EngineHost.Screen.
    /// </summary>
    private static bool Drawn(string text)
    {
        return EngineHost.Screen.Any(item => item.Text == text);
    }

    // Job 1: splash with progress, the load requests answered, config/arguments/strings loaded, the application
    // and the menu mode attached, the init state closed once loading has finished.
    [Fact]
    public void StartShowsTheSplashLoadsAndEntersTheMenu()
    {
        using (GameHost host = new GameHost())
        {
            // The label check guards against null Text before calling Contains, and the failure
            // message dumps the screen text.
            Assert.True(host.RunUntil(() => EngineHost.Screen.Any(i => i.Texture == "SplashLoading")
                && EngineHost.Screen.Any(i => i.Kind == "Label" && i.Text != null && i.Text.Contains("B/"))), EngineHost.ScreenText());
            host.Reach<StateInitApplication>();
            Assert.NotNull(ConfigLoader.GetDocument<XmlUserConfig>());
            Assert.NotNull(State.FetchOrCreate<ApplicationArguments>().Edition);
            Assert.Equal("Feedback", Localizer.Translate("FeedbackSubject"));
            host.Reach<StateGameMenuMain>();
            Assert.True(State.FetchOrCreate<MagicApplication>().IsAttached());
            Assert.True(State.FetchOrCreate<ModeMenu>().IsAttached());
            // This is polled rather than checked once, because the init state is expected to
            // detach some time after the main menu is reached.
            Assert.True(host.RunUntil(() => !State.FetchOrCreate<StateInitApplication>().IsAttached()));
            Assert.Equal(LoadingPhase.FINISHED, ControlNode.Instance.LoadingPhase);
            Assert.False(State.FetchOrCreate<StateInitBackground>().IsAttached());
        }
    }

    // Job 2: a missing bundle shows the retry screen; Retry loads again and the start goes on once it is there.
    [Fact]
    public void MissingBundleRetryGoesOnOnceTheBundleIsThere()
    {
        // This is set inside the setup callback, so it holds the moved folder's path only after
        // the host has run that callback.
        string aside = null;
        // Moving the Fonts bundle folder out of Bundles makes its load fail, which should bring up
        // the retry screen.
        using (GameHost host = new GameHost(data => Directory.Move(Path.Combine(data, "Bundles", "Fonts"), aside = data + "-Fonts")))
        {
            host.Reach<StateInitRetry>();
            EngineHost.RunFrame();
            Assert.True(Drawn("Download failed") && Drawn("Retry") && Drawn("Cancel"), EngineHost.ScreenText());
            Assert.True(EngineHost.Press("Retry"));
            // The folder is still missing, so the first Retry fails again and lands back on the
            // retry state.
            host.Reach<StateInitRetry>();
            // The folder is restored under host.Data before the second Retry, so that load can
            // succeed.
            Directory.Move(aside, Path.Combine(host.Data, "Bundles", "Fonts"));
            EngineHost.RunFrame();
            Assert.True(EngineHost.Press("Retry"));
            host.Reach<StateGameMenuMain>();
            Assert.False(State.FetchOrCreate<StateInitRetry>().IsAttached());
        }
    }

    // Job 2: a bundle named in GsSimulateInvalidBundles fails; Cancel enables safe mode and reloads the application.
    [Fact]
    public void SimulatedInvalidBundleCancelEnablesSafeModeAndReloads()
    {
        using (GameHost host = new GameHost(data =>
        {
            string settings = Path.Combine(data, "Resources", "XmlLocalSettingsDialogApp.xml");
            // Replace only acts on that exact empty element; if the file differs, nothing changes
            // and no bundle is marked invalid.
            File.WriteAllText(settings, File.ReadAllText(settings).Replace("<GsSimulateInvalidBundles></GsSimulateInvalidBundles>", "<GsSimulateInvalidBundles>Gui</GsSimulateInvalidBundles>"));
        }))
        {
            host.Reach<StateInitRetry>();
            EngineHost.RunFrame();
            Assert.True(EngineHost.Press("Cancel"));
            // Two loads of the init scene mean the first start plus the reload that Cancel
            // triggers.
            Assert.True(host.RunUntil(() => EngineHost.LoadedLevels.Count(level => level == GameHost.InitScene) == 2));
            // The safe-mode flag is read back from the cached version file under host.Save, where
            // it was persisted.
            XmlCachedVersionInfo cached = (XmlCachedVersionInfo)XmlTools.LoadXml(Path.Combine(host.Save, "UpdateManager", "cachedversion.xml"), typeof(XmlCachedVersionInfo), true);
            Assert.True(cached.SafeMode);
            Assert.False(State.FetchOrCreate<StateInitRetry>().IsAttached());
            // The settings file still names Gui as invalid, so the reloaded start fails again and
            // returns to the retry state.
            host.Reach<StateInitRetry>();
        }
    }

    /// <summary>
    /// FetchOrCreate on a base type returns the shared instance of its most derived subclass:
    /// StateInitLoad gives a StateMobileGameInitLoad, and StateGameInitLoadBase gives that same
    /// object. Once its GameObject is destroyed, the next call creates a new instance.
    /// </summary>
    [Fact]
    public void RegistryGivesOneSharedInstanceOfTheMostDerivedClass()
    {
        using (new GameHost())
        {
            StateInitLoad start = State.FetchOrCreate<StateInitLoad>();
            Assert.IsType<StateMobileGameInitLoad>(start);
            Assert.Same(start, State.FetchOrCreate<StateGameInitLoadBase>());
            Object.DestroyImmediate(start.gameObject);
            Assert.NotSame(start, State.FetchOrCreate<StateInitLoad>());
        }
    }

    /// <summary>
    /// The Calls list records the order of hooks as they run, e.g. "enter", "child closed
    /// ChildState", "reenter ChildState".
    /// </summary>
    public abstract class Recorder : State
    {
        public readonly List<string> Calls = new List<string>();
        /// <summary>
        /// When false, an unhandled back key is left unhandled, so it can reach the parent.
        /// </summary>
        public bool SwallowBack;

        public override void OnEnter() { this.Calls.Add("enter"); }
        public override void OnEnter(ControlNode from) { this.Calls.Add("reenter " + from.GetType().Name); }
        public override void OnExit() { this.Calls.Add("exit"); base.OnExit(); }
        public override void OnChildClosed(ControlNode child) { this.Calls.Add("child closed " + child.GetType().Name); }
        /// <summary>
        /// The base class runs first. "back" is recorded only if the key is still unhandled, and
        /// SwallowBack then decides whether handling stops here.
        /// </summary>
        public override void ConsumeBackKey(ref bool handled)
        {
            base.ConsumeBackKey(ref handled);
            if (!handled)
            {
                this.Calls.Add("back");
                handled = this.SwallowBack;
            }
        }
        public override void HandleEvent(object eventData, ref bool handled)
        {
            base.HandleEvent(eventData, ref handled);
            // The event is recorded whatever the base set handled to.
            this.Calls.Add("event " + eventData);
        }
        protected override void OnReady() { this.Calls.Add("ready"); }
        protected override void OnError(LoadError failureReason) { this.Calls.Add("error " + failureReason.BundleName); }
    }

    public class ParentState : Recorder { }

    public class ChildState : Recorder { }

    public class OtherState : Recorder { }

    public class AdsLoad : StateGameInitLoadBase
    {
        public bool Ready;
        /// <summary>
        /// Records that OnReady ran, so the test can assert it without a Recorder.
        /// </summary>
        protected override void OnReady() { this.Ready = true; }
    }

    /// <summary>
    /// SwitchState only takes effect on the next frame. The parent then sees the old child closed
    /// and is re-entered with that child's type, and the new state keeps the old one as
    /// PreviousState.
    /// </summary>
    [Fact]
    public void SwitchIsDeferredAndCloseReentersTheParent()
    {
        using (new GameHost())
        {
            ParentState parent = State.FetchOrCreate<ParentState>();
            ControlNode.Instance.AddChild(parent);
            ChildState child = parent.PushState<ChildState>();
            Assert.Equal(new[] { "enter" }, child.Calls);
            child.SwitchState(State.FetchOrCreate<OtherState>());
            Assert.Same(parent, child.Parent);
            EngineHost.RunFrame();
            OtherState other = State.FetchOrCreate<OtherState>();
            Assert.Null(child.Parent);
            Assert.Same(parent, other.Parent);
            Assert.Same(child, other.PreviousState);
            Assert.Equal(new[] { "enter", "child closed ChildState", "reenter ChildState" }, parent.Calls);
            // After Close, the closed state logs only "exit"; it gets no reenter.
            other.Close();
            Assert.False(other.IsAttached());
            Assert.Equal(new[] { "enter", "exit" }, other.Calls);
        }
    }

    [Fact]
    public void BackKeyGoesToTheLastAttachedStateFirst()
    {
        using (new GameHost())
        {
            ParentState parent = State.FetchOrCreate<ParentState>();
            ControlNode.Instance.AddChild(parent);
            ChildState child = parent.PushState<ChildState>();
            child.SwallowBack = true;
            // Escape reaches the child, the last attached state, first. With SwallowBack set to
            // true, the parent never sees the key.
            EngineHost.Key(KeyCode.Escape);
            Assert.Contains("back", child.Calls);
            Assert.DoesNotContain("back", parent.Calls);
            child.SwallowBack = false;
            EngineHost.Key(KeyCode.Escape);
            Assert.Contains("back", parent.Calls);
        }
    }

    [Fact]
    public void FailedLoadGoesToOnErrorAndToEveryState()
    {
        using (GameHost host = new GameHost())
        {
            host.Reach<StateGameMenuMain>();
            // Waits for startup loading to finish and the init state to detach before the test
            // attaches its own states.
            Assert.True(host.RunUntil(() => !State.FetchOrCreate<StateInitApplication>().IsAttached()));
            ParentState parent = State.FetchOrCreate<ParentState>();
            ControlNode.Instance.AddChild(parent);
            ChildState child = parent.PushState<ChildState>();
            child.RequestBundle("Strings");
            // One bundle that exists and one that does not. The failure should call OnError, and
            // OnReady should never run.
            child.RequestBundle("NoSuchBundle");
            EngineHost.RunFrames(3);
            Assert.Contains("error NoSuchBundle", child.Calls);
            Assert.DoesNotContain("ready", child.Calls);
            // The load error also arrives at the parent as an event, whose text starts with the
            // failing bundle's name.
            Assert.Contains(parent.Calls, call => call.StartsWith("event LoadError: bundle 'NoSuchBundle'"));
            AdsLoad ads = State.FetchOrCreate<AdsLoad>();
            ads.RequestBundle("Ads_None");
            ads.RequestBundle("Strings");
            EngineHost.RunFrames(3);
            // For this subclass, the request pair that includes Ads_None still ends in OnReady.
            Assert.True(ads.Ready);
        }
    }
}
