using System;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;
using Utilities;
using Button = Magic.Gui.Unity.Controls.Button;
using Canvas = Magic.Gui.Unity.Controls.Canvas;
using Image = Magic.Gui.Unity.Controls.Image;

public class StateLoading : State
{
    public Button ButtonCancelLoading;
    public Canvas CanvasCancelLoading;

    public State FallbackState;
    public Action FallbackAction;

    public Image ImageBackground;
    public Image ImageLoading;
    public Label LabelPercentage;
    public Label LabelTitel;
    public bool PreLoadingInProgress = false;
    public bool RemoveParent;

    private static string labelLoading;
    private static string labelPreparing;

    private bool isLoadingFailed;

#region Properties

    public bool LoadingFailed
    {
        get
        {
            return isLoadingFailed;
        }
    }

#endregion

#region Methods

    public override void OnExit()
    {
        FallbackState = null;
        FallbackAction = null;
        
        CleanDown();

        labelLoading = string.Empty;
        labelPreparing = string.Empty;
        
        // Call the base dispose method which deletes all children
        base.OnExit();
    }

    /// <summary>
    /// Runs base.OnEnter first, so children are enabled before the layout is read in
    /// SetupLoadingScreen.
    /// </summary>
    public override void OnEnter()
    {
        // Call the base method which enables all children
        base.OnEnter();

        SetLateEnabled(true);

        IsModal = false;
        RemoveParent = true;
        isLoadingFailed = false;
        
        SetZ(true);

        SetupLoadingScreen();
    }

    public override void HandleEvent(object eventData, ref bool markInputAsHandled)
    {
        base.HandleEvent(eventData, ref markInputAsHandled);

        if (eventData is LoadError)
        {
            isLoadingFailed = true;

            // Captured before a fallback state is added, so the action still runs even if adding
            // the child changes FallbackAction.
            Action action = FallbackAction;

            if (FallbackState != null && RemoveParent == false)
            {
                AddChild(FallbackState);
            }
            else
            {
                // Without a fallback child, states that are not late-enabled are closed on the
                // next late pass instead of immediately.
                ControlNode.Instance.AddLateAction(conditionalDispose, RootNode.LatestTimestampToUpdate);
            }

            if (action != null)
            {
                action();
            }
        }
    }

    public override void ConsumeBackKey(ref bool usedGui)
    {
        usedGui = true;

        // Cancel via back key only counts while both the cancel canvas and its button are visible,
        // which is only while bundles are being loaded.
        if (CanvasCancelLoading != null &&
            CanvasCancelLoading.IsVisible &&
            ButtonCancelLoading != null &&
            ButtonCancelLoading.IsVisible)
        {
            cancelLoading();
        }
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();

        // After a load error the screen freezes; it neither advances phases nor redraws progress.
        if (isLoadingFailed)
        {
            return;
        }

        if (PreLoadingInProgress == false)
        {
            switch (ControlNode.Instance.LoadingPhase)
            {
                case LoadingPhase.BUNDLES:
                    break;
                case LoadingPhase.POSTACTIONS:
                    // In the post-actions phase the layout is built once if it was not built yet;
                    // CleanDown runs right after.
                    if (RootControl == null)
                    {
                        SetupLoadingScreen();
                        CleanDown();
                    }
                    break;
                case LoadingPhase.FINISHED:

                    // With RemoveParent set, finishing loading closes the parent state, which
                    // takes this screen down with it.
                    if (RemoveParent)
                    {
                        Parent.Close();
                    }
                    else
                    {
                        Close();
                    }
                    break;
                default:
                    break;
            }
        }

        if (RootControl != null)
        {
            UpdateProgressDisplay();
        }
    }

    /// <summary>
    /// Refreshes the progress display.
    /// </summary>
    protected virtual void RefreshProgress()
    {
        UpdateProgressDisplay();
    }

    /// <summary>
    /// Setups this loading state if it is needed.
    /// </summary>
    protected virtual void SetupLoadingScreen()
    {
        // Does nothing until attached, and never reads the layout twice.
        if(IsAttached() == false || RootControl != null)
        {
            return;
        }

        // Call the base method to get all children for the read resource
        GuiLayout childrenRoot = GuiReader.ReadRoot(this, "StateLoading");
        SetGuiLayout(childrenRoot);

        if (RootControl != null)
        {
            RootControl.LayoutChanged = RefreshProgress;
            RootControl.HandleControlNotClicked();
        }

        ButtonCancelLoading.OnClick = handleCancelButtonClick;
        
        SetZ(false);

        IsModal = true;

        UpdateProgressDisplay();
    }

    private void cancelLoading()
    {
        ControlNode.Instance.ReloadApplication();
    }

    /// <summary>
    /// Reschedules itself on every pass, so it keeps closing states that are not late-enabled for
    /// as long as the node lives; a state it closes is left alone after that.
    /// </summary>
    private void conditionalDispose(ControlNode control)
    {
        State state = control as State;

        if (state == null)
        {
            control.AddLateAction(conditionalDispose, RootNode.LatestTimestampToUpdate);
            return;
        }

        if (state.IsLateEnabled == false)
        {
            state.Close();
            return;
        }

        control.AddLateAction(conditionalDispose, RootNode.LatestTimestampToUpdate);
    }

    /// <summary>
    /// Updates the graphics.
    /// </summary>
    protected virtual void UpdateProgressDisplay()
    {
        // Labels are cached in statics and cleared in OnExit so the next loading screen localizes
        // them afresh.
        if (string.IsNullOrEmpty(labelLoading))
        {
            labelLoading = Localizer.Translate(LabelTitel.Text);
        }

        if (string.IsNullOrEmpty(labelPreparing))
        {
            labelPreparing = Localizer.Translate(LabelTitel.Text + ".Preparing");
        }

        // Cycles 0 to 3 once per second, giving the title zero to three trailing dots.
        int dots = Mathf.FloorToInt(Time.time) % 4;
        string labelText = ControlNode.Instance.LoadingPhase != LoadingPhase.POSTACTIONS
            ? labelLoading
            : labelPreparing;
        labelText = labelText.PadRight(dots + labelText.Length, '.');
        LabelTitel.Text = labelText;

        if (PreLoadingInProgress)
        {
            ImageLoading.IsVisible = false;
            return;
        }

        int bytesLoaded;
        int bytesTotal;
        int assetsLoaded;
        int assetsTotal;
        FetchOrCreate<AssetBundleManager>().GetManagerState(out bytesLoaded, out bytesTotal, out assetsLoaded, out assetsTotal);

        // While bundles are still loading, progress is bytes loaded over bytes total; otherwise
        // assets loaded over assets total, and with no asset total the bar is full. For example, 3
        // of 12 MB gives 0.25.
        var loadingBundles = bytesTotal > 0 && bytesLoaded < bytesTotal;
        var progress = !loadingBundles
                     ? (assetsTotal <= 0 ? 1f : Mathf.Clamp01((float)assetsLoaded / assetsTotal))
                     : Mathf.Clamp01((float)bytesLoaded / bytesTotal);

        LabelPercentage.IsVisible = loadingBundles;
        CanvasCancelLoading.IsVisible = loadingBundles;
        LabelPercentage.Text = !loadingBundles ? string.Empty : StateInitBackground.FormatProgress(bytesLoaded, bytesTotal);

        ImageLoading.SetWidth(ImageBackground.Bounds.width * progress);
        // The bar shows only for asset progress and only when it has a width; the percentage label
        // shows during bundle progress.
        ImageLoading.IsVisible = !loadingBundles && ImageLoading.Bounds.width > 0f;
    }

    private void handleCancelButtonClick(Button button)
    {
        cancelLoading();
    }

#endregion
}
