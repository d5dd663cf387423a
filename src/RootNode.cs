using System;
using UnityEngine;

/// <summary>
/// The root ControlNode, the one component of the Init scene. It keeps the application's clocks,
/// screen scale and input, starts the application (settings, the splash while the start states
/// run, and the start state) and drives the tree: Update, the global loading phase, the late pass, and the GUI pass after which
/// GuiAction runs once.
/// </summary>
public class RootNode : ControlNode
{
    /// <summary>
    /// The screen height the GUI is designed for.
    /// </summary>
    public const float DesignHeight = 320f;

    /// <summary>
    /// Seconds since the application started.
    /// </summary>
    public static float AppTime;

    /// <summary>
    /// Seconds the application has had the focus.
    /// </summary>
    public static float AppTimeFocused;

    public static float RealtimeSinceStartup;

    /// <summary>
    /// The AppTime the tree was last updated to; a late action at this timestamp runs in the
    /// current (or next) late pass.
    /// </summary>
    public static float LatestTimestampToUpdate;

    /// <summary>
    /// Screen pixels per design unit.
    /// </summary>
    public static float ScreenScale = 1f;

    /// <summary>
    /// The screen width in design units.
    /// </summary>
    public static float ScreenWidthScaled;

    /// <summary>
    /// The pointer in GUI points (origin top left).
    /// </summary>
    public static Vector2 MousePosition;

    public static Touch[] TouchInputs = new Touch[0];

    /// <summary>
    /// Set by a control during the GUI pass; run once after it, then cleared.
    /// </summary>
    public static Action GuiAction;

    private bool startPending;

    private bool hasFocus = true;

    private LoadingPhase loggedPhase;

    public override void Awake()
    {
        base.Awake();
        this.AwakeControlNode();
    }

    protected override void OnRootAwake()
    {
        AppTime = 0f;
        AppTimeFocused = 0f;
        GuiAction = null;
        this.loggedPhase = LoadingPhase.NONE;
        this.startPending = true;
    }

    public void OnApplicationFocus(bool focus)
    {
        this.hasFocus = focus;
    }

    public void Update()
    {
        if (ControlNode.Instance != this)
        {
            return;
        }
        this.UpdateClocksAndInput();
        if (this.startPending)
        {
            this.startPending = false;
            global::Utilities.AppGlobals.InitCachedSettings();
            global::Utilities.AppGlobals.ParseSrcValueQuery();
            this.AddChild(State.FetchOrCreate<StateInitBackground>());
            this.AddChild(State.FetchOrCreate<StateInitLoad>());
        }
        // While the web view is open, the native view takes the back key (WebViewPluginManager).
        if (Input.GetKeyDown(KeyCode.Escape) && !State.FetchOrCreate<WebViewPluginManager>().IsAttached())
        {
            bool handled = false;
            this.ConsumeBackKey(ref handled);
        }
        this.UpdateTree();
        this.UpdateLoadingPhase();
        this.CloseSplashAfterStart();
    }

    public void LateUpdate()
    {
        if (ControlNode.Instance == this)
        {
            this.RunLateActions(LatestTimestampToUpdate);
        }
    }

    public void OnGUI()
    {
        if (ControlNode.Instance != this)
        {
            return;
        }
        this.DrawScreen();
        if (GuiAction != null)
        {
            Action action = GuiAction;
            GuiAction = null;
            action();
        }
    }

    private void UpdateClocksAndInput()
    {
        AppTime += Time.unscaledDeltaTime;
        if (this.hasFocus)
        {
            AppTimeFocused += Time.unscaledDeltaTime;
        }
        RealtimeSinceStartup = Time.realtimeSinceStartup;
        LatestTimestampToUpdate = AppTime;
        ScreenScale = Screen.height / DesignHeight;
        ScreenWidthScaled = Screen.width / ScreenScale;
        MousePosition = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
        TouchInputs = Input.touches;
    }

    /// <summary>
    /// The splash stays while the start states (StateInitLoad, then StateInitApplication) run.
    /// </summary>
    private void CloseSplashAfterStart()
    {
        StateInitBackground splash = State.FetchOrCreate<StateInitBackground>();
        if (splash.Parent == this && !State.FetchOrCreate<StateInitLoad>().IsAttached() && !State.FetchOrCreate<StateInitApplication>().IsAttached())
        {
            this.CloseState(splash);
        }
    }

    /// <summary>
    /// BUNDLES while the AssetBundleManager has requests; then one frame of POSTACTIONS (the late
    /// actions of a failed load run there); then the nodes attached meanwhile are late-enabled and
    /// the phase is FINISHED.
    /// </summary>
    private void UpdateLoadingPhase()
    {
        if (State.FetchOrCreate<AssetBundleManager>().IsBusy())
        {
            this.LoadingPhase = LoadingPhase.BUNDLES;
        }
        else if (this.LoadingPhase == LoadingPhase.BUNDLES)
        {
            this.LoadingPhase = LoadingPhase.POSTACTIONS;
        }
        else
        {
            this.LateEnableTree();
            this.LoadingPhase = LoadingPhase.FINISHED;
            this.RefreshAfterLoad();
        }
        if (this.LoadingPhase != this.loggedPhase)
        {
            this.loggedPhase = this.LoadingPhase;
            Debug.Log("RootNode: loading phase " + this.LoadingPhase);
        }
    }
}
