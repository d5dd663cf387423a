/*
 * Runs a menu bar screen that opens submenu states one at a time and shows first-run hints next to
 * its controls. Submenus live on a stack. Push, replace and switch requests arriving through
 * HandleEvent change that stack, and UpdateSubMenu asks the parent to open the new top while
 * hiding the content canvas and hints. Popping back to an empty stack shows the content again.
 * Hints come from localized keys grouped by level, are filtered by a per-state record in the user
 * config, and are cloned from CanvasUiHint and positioned on each root layout change; closing the
 * last hint of a level advances the stored level and saves the config.
 */
using System;
using System.Collections.Generic;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Racing;
using Utilities;

public class StateMenuBar : State
{
    public Button ButtonToggleMenu;

    public Canvas CanvasContent;

    public Canvas CanvasMenuBar;

    public Canvas CanvasSubMenu;

    public Canvas CanvasUiHint;

    public Image ImageUp;

    /// <summary>
    /// Persisted record for this state from the user config: the hint level reached and the keys of
    /// hints already closed at that level.
    /// </summary>
    private UiHintPair displayedUiHints;

    /// <summary>
    /// Hints found in the localized strings, keyed by level number. It is null until the first root
    /// layout update builds it, and again after OnExit.
    /// </summary>
    private Dictionary<int, List<HintEntry>> _uiHintDatastore;

    /// <summary>
    /// Hints of the current level that are still open. CloseHint removes entries, and an empty list
    /// means the level is finished; null means no store has been built or the level has no hints.
    /// </summary>
    private List<HintEntry> uiHintsToDisplay;

    protected MenuAnimator toggleAnimator;

    protected List<MenuAnimator> animators;

    protected Action pendingSaveAction;

    /// <summary>
    /// When true, OnRootControlUpdated never builds the hint store, so no hints appear.
    /// </summary>
    protected bool hintsDisabled;

    /// <summary>
    /// Submenu states, with the open one on top. Changes go through UpdateSubMenu or popMenu, so
    /// the content canvas is hidden while the stack holds a state and shown again when it empties.
    /// </summary>
    private Stack<State> states = new Stack<State>();

    protected State CurrentState
    {
        get { return this.states.Count <= 0 ? null : this.states.Peek(); }
    }

    public override void OnEnter(ControlNode closedChild)
    {
        base.OnEnter(closedChild);
        // The action stored by OpenSaveGameThen runs once the save state has saved and closed,
        // and is cleared so that it never runs twice.
        if (closedChild is StateSaveGame && this.pendingSaveAction != null)
        {
            this.pendingSaveAction();
            this.pendingSaveAction = null;
        }
    }

    public override void OnExit()
    {
        if (this._uiHintDatastore != null)
        {
            this._uiHintDatastore.Clear();
        }
        this._uiHintDatastore = null;
        this.animators = null;
        this.states.Clear();
        base.OnExit();
    }

    public override void HandleEvent(object message, ref bool stopPropagation)
    {
        base.HandleEvent(message, ref stopPropagation);

        // A SubMenu message drops the whole stack and opens its state alone, unlike the push and
        // replace requests below.
        if (message is SubMenu)
        {
            var subMenu = message as SubMenu;
            this.SwitchToState(subMenu.subMenu);
        }
        else if (message is CultureResolver.languageChange && this._uiHintDatastore != null)
        {
            // After a language change every stored hint rebuilds its label, and the content canvas
            // is reinitialized each time a label reports a change.
            foreach (int level in this._uiHintDatastore.Keys)
            {
                var hints = this._uiHintDatastore[level];
                foreach (HintEntry uiHint in hints)
                {
                    if (uiHint.UpdateLabel())
                    {
                        this.CanvasContent.Initialize();
                    }
                }
            }
        }
        else if (message is ControlInfoPopup)
        {
            this.OnRefreshRequested();

            // The popup message is consumed only while the menu bar is visible; otherwise it keeps
            // travelling to other handlers.
            if (this.CanvasMenuBar != null && this.CanvasMenuBar.IsVisible)
            {
                stopPropagation = true;
            }
        }
        else if (message is IStateReplaceRequest)
        {
            var replaceRequest = message as IStateReplaceRequest;
            // Requests without a state are ignored and left to propagate.
            if (replaceRequest.PrimaryState != null)
            {
                this.ReplaceState(replaceRequest.PrimaryState);
                stopPropagation = true;
            }
        }
        else if (message is IStatePushRequest)
        {
            var pushRequest = message as IStatePushRequest;
            if (pushRequest.SecondaryState != null)
            {
                this.PushState(pushRequest.SecondaryState);
                stopPropagation = true;
            }
        }
    }

    public override void ConsumeBackKey(ref bool handled)
    {
        // While any animator is mid-transition the back key is left unhandled, so it passes on
        // instead of refreshing the menu.
        if (this.IsAnimating())
        {
            return;
        }

        this.OnRefreshRequested();

        // handled stays false when the menu bar is hidden, letting the key reach other handlers.
        if (this.CanvasMenuBar != null && this.CanvasMenuBar.IsVisible)
        {
            handled = true;
        }
    }

    public override void UpdateOrdered()
    {
        if (this.animators != null)
        {
            // Animators are stepped before the base update, with false here and with true from
            // OnRootControlUpdated on layout changes.
            foreach (MenuAnimator ma in this.animators)
            {
                if (ma != null)
                {
                    ma.Update(false);
                }
            }
        }

        base.UpdateOrdered();
    }

    public MenuAnimator AddMenuAnimator(Button button, Canvas canvas, Control image = null, Action onClick = null, Action<float> onProgress = null)
    {
        // Both controls are required. On failure the assert fires and null is returned, so a
        // caller that stores the result, as InitializeMenu does for toggleAnimator, ends up
        // holding null.
        if (button == null || canvas == null)
        {
            AppGlobals.AssertFail("StateMenuBar: can't add menuanimator, button or canvas is null");
            return null;
        }

        // Created lazily and set back to null by OnExit, so animators must be re-added after
        // re-entering the state.
        if (this.animators == null)
        {
            this.animators = new List<MenuAnimator>();
        }

        MenuAnimator animator = new MenuAnimator(button, canvas, image, onClick, onProgress);
        this.animators.Add(animator);
        return animator;
    }

    protected virtual void PushState(State subMenu)
    {
        // Pushing the state already on top does nothing. An open top (mode not Normal) is closed
        // first but stays on the stack beneath the new state, so TryCloseState can return to it.
        if (this.states.Count > 0)
        {
            State topState = this.states.Peek();
            if (topState == subMenu)
            {
                return;
            }
            else if (topState.CurrentMode != ControlNode.Mode.Normal)
            {
                this.Parent.CloseState(topState);
            }
        }

        this.states.Push(subMenu);
        this.UpdateSubMenu();
    }

    protected virtual void OnAnimationProgress(float time)
    {
    }

    protected void HandleToggleClick()
    {
        // A click on the toggle button counts as acknowledging its hint, which may finish the hint
        // level.
        this.DismissHintFor(this.ButtonToggleMenu);
    }

    protected virtual void ReplaceState(State subMenu)
    {
        // Unlike PushState, this discards the previous top: popMenu closes it if it is open, then
        // the new state takes its place at the same depth.
        if (this.states.Count > 0 && subMenu == this.states.Peek())
        {
            // Trying to switch to the current state
            return;
        }

        this.popMenu();
        this.states.Push(subMenu);

        this.UpdateSubMenu();
    }

    protected virtual void SwitchToState(State newState)
    {
        if (this.states.Count > 0 && newState == this.states.Peek())
        {
            // Trying to go back to the current state
            return;
        }

        // Every state on the stack is popped and closed, so the new state becomes the only entry.
        this.resetSubMenus();
        this.states.Push(newState);
        this.UpdateSubMenu();
    }

    protected virtual void OnRefreshRequested()
    {
    }

    protected virtual void DismissAllHints()
    {
        if (this.uiHintsToDisplay == null)
        {
            return;
        }

        // CloseHint removes each hint from the list, so taking index 0 until the list is empty
        // visits every hint. Closing the last one advances the stored level and saves the config.
        while (this.uiHintsToDisplay.Count > 0)
        {
            this.CloseHint(this.uiHintsToDisplay[0]);
        }
    }

    protected virtual void DismissHintFor(Control target)
    {
        if (this.uiHintsToDisplay == null)
        {
            return;
        }

        // A target with no hint gives null from FindHintFor, and CloseHint ignores null.
        this.CloseHint(this.FindHintFor(target));
    }

    protected HintEntry FindHintFor(Control target)
    {
        // Compares targets by reference and returns the first match or null. Callers check
        // uiHintsToDisplay for null first.
        return this.uiHintsToDisplay.Find(delegate (HintEntry hint) { return hint.Target == target; });
    }

    protected MenuAnimator GetAnimator(int index)
    {
        if (index >= 0 && index < this.animators.Count)
        {
            return this.animators[index];
        }

        return null;
    }

    protected virtual void InitializeMenu()
    {
        if (this.ButtonToggleMenu != null && this.CanvasSubMenu != null)
        {
            this.toggleAnimator = this.AddMenuAnimator(
                this.ButtonToggleMenu, this.CanvasSubMenu, this.ImageUp,
                new Action(this.HandleToggleClick), new Action<float>(this.OnAnimationProgress)
                );
        }

        // Layout changes on the root drive animator updates, hint building and hint positioning
        // through OnRootControlUpdated.
        this.RootControl.LayoutChanged = this.OnRootControlUpdated;

        if (this.CanvasUiHint != null)
        {
            // CanvasUiHint is only a template that UpdateUiHints clones for each hint, so the
            // template itself stays hidden.
            this.CanvasUiHint.IsVisible = false;
        }

        this.RootControl.Initialize();
    }

    protected virtual void OnRootControlUpdated()
    {
        if (this.animators != null)
        {
            foreach (MenuAnimator ma in this.animators)
            {
                // Unlike UpdateOrdered, this loop does not skip null entries, and AddMenuAnimator
                // never adds null.
                ma.Update(true);
            }
        }

        // The hint store is built only once per state, on the first root update, and only while
        // hints are enabled; OnExit sets it back to null so the next update rebuilds it.
        if (!this.hintsDisabled && this._uiHintDatastore == null)
        {
            this.UpdateUiHints();
        }

        this.ShowHints();
    }

    protected virtual bool TryCloseState()
    {
        // An empty stack returns false and changes nothing.
        if (!this.popMenu())
        {
            return false;
        }

        // The new top is reopened if PushState had closed it. With nothing left, the hints that
        // were hidden while a submenu was open are shown again.
        if (this.states.Count > 0)
        {
            this.UpdateSubMenu();
        }
        else
        {
            this.SetHintsVisibility(true);
        }

        return true;
    }

    protected virtual void OpenSaveGameThen(Action afterSave)
    {
        // OnEnter runs this later, when the save state closes back to this one.
        this.pendingSaveAction = afterSave;
        this.PushState<StateSaveGame>().SaveAndClose();
    }

    protected virtual void SetHintVisible(HintEntry hint, bool show)
    {
        if (hint != null && hint.Canvas != null)
        {
            hint.Canvas.IsVisible = show;
        }
    }

    public void SetHintsVisibility(bool visible)
    {
        if (this.uiHintsToDisplay == null)
        {
            return;
        }

        // Showing is refused while a submenu is on top, so hints do not appear over an open
        // submenu; a request to hide is not refused here.
        if (visible && this.states.Count > 0 && this.states.Peek() != null)
        {
            return;
        }

        foreach (HintEntry uiHint in this.uiHintsToDisplay)
        {
            if (uiHint.Canvas != null)
            {
                this.SetHintVisible(uiHint, visible);
            }
        }
    }

    protected virtual void PopThenInvoke(Action runOperation, bool popMenu = true)
    {
        // The close result is not checked, so runOperation still runs when the stack was already
        // empty.
        if (popMenu)
        {
            this.TryCloseState();
        }

        if (runOperation != null)
        {
            runOperation();
        }
    }

    private void UpdateSubMenu()
    {
        if (this.states.Count == 0)
        {
            if (this.CanvasContent != null)
            {
                this.CanvasContent.IsVisible = true;
            }

            return;
        }

        var top = this.states.Peek();
        // Only a top whose mode is Normal is opened, since PushState and popMenu treat any other
        // mode as already open. With no parent, nothing is opened and visibility is left
        // unchanged.
        if (this.Parent != null && top != null && top.CurrentMode == ControlNode.Mode.Normal)
        {
            top.IsSubState = true;
            this.Parent.OpenState(top, this);

            this.SetHintsVisibility(false);
            if (this.CanvasContent != null)
            {
                this.CanvasContent.IsVisible = false;
            }
        }
    }

    private void CloseHint(HintEntry hint)
    {
        if (hint != null)
        {
            this.SetHintVisible(hint, false);
            this.uiHintsToDisplay.Remove(hint);
            // The key is recorded once, so the closed hint stays closed across a restart.
            if (!this.displayedUiHints.SeenHints.Contains(hint.uiHintKey))
            {
                this.displayedUiHints.SeenHints.Add(hint.uiHintKey);
            }

            // When the level's last open hint closes, the level advances and the seen list is
            // cleared for the new level. Only at this point is the config saved.
            if (this.uiHintsToDisplay.Count == 0)
            {
                this.displayedUiHints.Level++;
                this.displayedUiHints.SeenHints.Clear();
                State.FetchOrCreate<UserConfigManager>().save();
            }
        }
    }

    private void UpdateUiHints()
    {
        this.InitializeHints();

        if (this.CanvasUiHint == null || this._uiHintDatastore.Count == 0)
        {
            return;
        }

        // Looks up this state's record in the user config. A missing record starts at level 1 and
        // is added to the config, but it is only written out when a level finishes.
        XmlUserConfig config = State.FetchOrCreate<UserConfigManager>().Config;
        this.displayedUiHints = config.UiHints.Find(this.IsCorrectRecord);

        if (this.displayedUiHints == null)
        {
            this.displayedUiHints = new UiHintPair();
            this.displayedUiHints.Level = 1;
            this.displayedUiHints.State = this.name;
            config.UiHints.Add(this.displayedUiHints);
        }

        this.uiHintsToDisplay = new List<HintEntry>();
        // TryGetValue assigns its out field even when the level is absent, which leaves
        // uiHintsToDisplay null, and the other hint methods read null as no hints. The list is the
        // one held by the store, so the removals below also change the store.
        if (this._uiHintDatastore.TryGetValue(this.displayedUiHints.Level, out this.uiHintsToDisplay))
        {
            // Hints closed before a restart are done; kept, they would hold the level back.
            this.uiHintsToDisplay.RemoveAll(delegate (HintEntry hint) { return this.displayedUiHints.SeenHints.Contains(hint.uiHintKey); });
            foreach (HintEntry uiHint in this.uiHintsToDisplay)
            {
                // Hints whose target is missing, hidden or inactive get no canvas but stay in the
                // list. ShowHints skips them, yet they still count toward finishing the level.
                if (uiHint.Target == null || !uiHint.Target.IsVisible || !uiHint.Target.IsActive())
                {
                    continue;
                }

                string seenHint = this.displayedUiHints.SeenHints.Find(delegate (string key) { return key.Equals(uiHint.uiHintKey); });
                if (!string.IsNullOrEmpty(seenHint))
                {
                    // This hint was displayed already
                    continue;
                }

                // Each shown hint gets its own clone of the template, added beside the template
                // under the same parent.
                Control hintCanvas = this.CanvasUiHint.Clone(true);
                this.CanvasUiHint.Parent.Add(hintCanvas);

                // The cloned hint canvas takes the target's id plus "UiHint".
                hintCanvas.Id = uiHint.Target.Id + "UiHint";

                uiHint.Canvas = hintCanvas;
                uiHint.UpdateLabel();

                this.SetHintVisible(uiHint, true);
            }
        }
    }

    private bool IsAnimating()
    {
        if (this.animators == null)
        {
            return false;
        }

        foreach (MenuAnimator ma in this.animators)
        {
            if (ma != null && ma.IsTransitioning())
            {
                return true;
            }
        }

        return false;
    }

    private void InitializeHints()
    {
        this._uiHintDatastore = new Dictionary<int, List<HintEntry>>();

        // The prefix is the title of the menu bar's root parent; with no menu bar it stays empty.
        string prefix = string.Empty;

        if (this.CanvasMenuBar != null)
        {
            prefix = this.CanvasMenuBar.RootParent.Title;
        }

        List<KeyValuePair<string, string>> hints = Localizer.Search("^" + prefix + ".UiHintLevel.\\d+.\\w+");
        foreach (KeyValuePair<string, string> keyvalue in hints)
        {
            // A key such as Menu.UiHintLevel.2.ButtonShop splits into four parts, giving level 2
            // and target id ButtonShop. Keys with any other number of parts are skipped, so a
            // prefix that contains a dot yields no hints.
            string[] parts = keyvalue.Key.Split('.');
            if (parts.Length == 4)
            {
                string id = parts[3];
                int level = int.Parse(parts[2]);
                List<HintEntry> levelHints;
                if (!this._uiHintDatastore.TryGetValue(level, out levelHints))
                {
                    levelHints = new List<HintEntry>();
                    this._uiHintDatastore.Add(level, levelHints);
                }

                HintEntry newHint = new HintEntry();
                newHint.uiHintKey = keyvalue.Key;
                newHint.Target = this.RootControl.GetControlById<Control>(id);
                newHint.Canvas = null;
                // A missing target only logs a warning. The entry is still stored with a null
                // target and is skipped when hints are built and shown.
                if (newHint.Target == null)
                {
                    AppGlobals.TraceWarningMessage("Target " + id + " for hint not found in this state", null);
                }

                levelHints.Add(newHint);
            }
        }

        if (this._uiHintDatastore.Count > 0 && this.CanvasUiHint == null)
        {
            AppGlobals.TraceWarningMessage("State " + this + " has hints defined but the Canvas is missing", null);
        }
    }

    private bool popMenu()
    {
        if (this.states.Count == 0)
        {
            // No state left
            return false;
        }

        State elementRemoved = this.states.Pop();

        // Only open states are closed through the parent; a state that was never opened is simply
        // dropped.
        if (elementRemoved.CurrentMode != ControlNode.Mode.Normal)
        {
            this.Parent.CloseState(elementRemoved);
        }

        if (this.states.Count == 0 && this.CanvasContent != null)
        {
            this.CanvasContent.IsVisible = true;
        }

        return true;
    }

    private void resetSubMenus()
    {
        // Pops Count times and closes each open state. Unlike popMenu it does not show the content
        // canvas, because SwitchToState pushes again right after.
        for (int i = this.states.Count - 1; i >= 0; i--)
        {
            State state = this.states.Pop();
            if (state.CurrentMode != ControlNode.Mode.Normal && this.Parent != null)
            {
                this.Parent.CloseState(state);
            }
        }
    }

    private void ShowHints()
    {
        if (this.uiHintsToDisplay == null)
        {
            return;
        }

        foreach (HintEntry uiHint in this.uiHintsToDisplay)
        {
            if (uiHint.Canvas == null || !uiHint.Canvas.IsVisible || uiHint.Target == null || !uiHint.Target.IsVisible)
            {
                continue;
            }

            // The hint canvas must contain both anchors under these ids. The anchor that is not
            // chosen is hidden.
            Canvas anchor = uiHint.Canvas.GetControlById<Canvas>("CanvasHint");
            Canvas anchorRTL = uiHint.Canvas.GetControlById<Canvas>("CanvasHintRtl");

            Control target = uiHint.Target;
            Canvas anchorUsed = anchor;

            // Positions the hint at the target's right edge and lifts it by its own height so it
            // sits just above the target. If the left-to-right anchor would cross the
            // screen width, the right-to-left anchor is used instead and placed so its right edge
            // meets the target's left edge. For example, a target at x 900, width 100, with a
            // 150-wide anchor on a 1100-wide screen gives 1000 + 150 > 1100, so the right-to-left
            // anchor goes to x 750.
            anchorRTL.IsVisible = false;
            anchor.IsVisible = true;
            float newPosX = target.Bounds.x + target.Bounds.width;
            bool hintIsOffscreen = newPosX + anchorUsed.Bounds.width > UnityEngine.Screen.width;
            if (hintIsOffscreen)
            {
                anchor.IsVisible = false;
                anchorRTL.IsVisible = true;
                anchorUsed = anchorRTL;
                newPosX = target.Bounds.x - anchorUsed.Bounds.width;
            }

            anchorUsed.SetX(newPosX);
            anchorUsed.SetY(target.Bounds.y - anchorUsed.Bounds.height);
        }
    }

    private bool IsCorrectRecord(UiHintPair item)
    {
        // Records are matched by this state's name, the same value UpdateUiHints stores in new
        // records.
        return item.State == name;
    }

    /// <summary>
    /// Message handled in HandleEvent; its state replaces the whole submenu stack.
    /// </summary>
    public class SubMenu
    {
        public State subMenu;
    }

    public class MenuBarMarker
    {
    }
}
