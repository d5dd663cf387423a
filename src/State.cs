using System;
using System.Collections.Generic;
using UnityEngine;
using Utilities;

/// <summary>
/// A state of the application: a ControlNode obtained from the registry, one shared instance per
/// most-derived class, attached, switched and closed in the tree, and able to request loads.
/// </summary>
public class State : ControlNode
{
    private static readonly Dictionary<Type, Type> leafTypes = new Dictionary<Type, Type>();

    private static readonly Dictionary<Type, State> instances = new Dictionary<Type, State>();

    private readonly List<string> pendingLoads = new List<string>();

    private State pendingSwitch;

    private bool inputBlocked;

    private StateTimer timer;

    public bool IsModal { get; set; }

    /// <summary>
    /// The state that switched to this one.
    /// </summary>
    public State PreviousState { get; private set; }

    /// <summary>
    /// The shared instance of the most-derived class of T, created (on a GameObject below the
    /// root's) the first time or after it was destroyed; it is not attached.
    /// </summary>
    public static T FetchOrCreate<T>() where T : State
    {
        Type leafType;
        if (!leafTypes.TryGetValue(typeof(T), out leafType))
        {
            leafType = AppGlobals.GetLeafType(typeof(T));
            leafTypes[typeof(T)] = leafType;
        }
        State state;
        if (!instances.TryGetValue(leafType, out state) || state == null)
        {
            GameObject gameObject = new GameObject(leafType.Name);
            if (ControlNode.Instance != null)
            {
                gameObject.transform.parent = ControlNode.Instance.transform;
            }
            else
            {
                UnityEngine.Object.DontDestroyOnLoad(gameObject);
            }
            state = (State)gameObject.AddComponent(leafType);
            instances[leafType] = state;
        }
        return (T)state;
    }

    /// <summary>
    /// Attaches the shared T below this state (entered at once) and returns it.
    /// </summary>
    public T PushState<T>() where T : State
    {
        T state = State.FetchOrCreate<T>();
        this.AddChild(state);
        return state;
    }

    /// <summary>
    /// Replaces this state by next at the start of this state's next update; next remembers this
    /// one as PreviousState. Switching to itself re-enters it (ResetState, OnEnter) and keeps its
    /// children.
    /// </summary>
    public void SwitchState(State next)
    {
        this.pendingSwitch = next;
    }

    /// <summary>
    /// Draws this state in front of its siblings, or back in their order.
    /// </summary>
    public void SetZ(bool front)
    {
        this.DrawInFront = front;
    }

    /// <summary>
    /// A modal state attached after this one (not below it) blocks this state's input.
    /// </summary>
    public bool IsDisabledByModalState
    {
        get
        {
            if (this.inputBlocked)
            {
                return true;
            }
            State modal = null;
            State.FindLastModal(ControlNode.Instance, ref modal);
            if (modal == null || modal == this)
            {
                return false;
            }
            for (ControlNode node = this.Parent; node != null; node = node.Parent)
            {
                if (node == modal)
                {
                    return false;
                }
            }
            return this.IsAttached();
        }
    }

    private static void FindLastModal(ControlNode node, ref State modal)
    {
        foreach (ControlNode child in node.ChildList)
        {
            State state = child as State;
            if (state != null && state.IsModal)
            {
                modal = state;
            }
            State.FindLastModal(child, ref modal);
        }
    }

    #region GUI layout

    /// <summary>
    /// While set, clicks on buttons are ignored (the buttons still look pressable).
    /// </summary>
    public static bool ButtonsDeactivated;

    /// <summary>
    /// While set, every button draws disabled and takes no click.
    /// </summary>
    public static bool ButtonsDisabled;

    /// <summary>
    /// The root of this state's GUI layout, drawn with the state; null without one.
    /// </summary>
    public GuiLayout RootControl { get; private set; }

    /// <summary>
    /// Makes layout this state's GUI: the state's public control fields are bound to the layout's
    /// controls of the same id, and the layout is laid out.
    /// </summary>
    public void SetGuiLayout(GuiLayout layout)
    {
        this.RootControl = layout;
        if (layout != null)
        {
            layout.Bind(this);
            layout.Initialize();
        }
    }

    /// <summary>
    /// Frees the assets nothing uses any more.
    /// </summary>
    public void CleanDown()
    {
        Resources.UnloadUnusedAssets();
        GC.Collect();
    }

    /// <summary>
    /// Draws this state's layout, then its children (in front of it).
    /// </summary>
    public override void DrawScreen()
    {
        if (this.RootControl != null)
        {
            this.RootControl.Draw();
        }
        base.DrawScreen();
    }

    /// <summary>
    /// Closing a state drops its layout; the next entry reads it again.
    /// </summary>
    public override void OnExit()
    {
        base.OnExit();
        this.RootControl = null;
        this.IsSubState = false;
    }

    #endregion

    #region Loading

    /// <summary>
    /// Requests the bundle id for this state. When all its requests are answered, OnReady runs; a
    /// failed one goes to OnAssetLoadFailed.
    /// </summary>
    public void RequestBundle(string id)
    {
        if (!this.pendingLoads.Contains(id))
        {
            this.pendingLoads.Add(id);
        }
        State.FetchOrCreate<AssetBundleManager>().Request(this, id);
    }

    /// <summary>
    /// Goes on without the failed bundle, as if it had loaded.
    /// </summary>
    public void IgnoreFailedBundle(string bundleName)
    {
        this.OnBundleLoaded(bundleName);
    }

    internal void OnBundleLoaded(string bundleName)
    {
        if (this.pendingLoads.Remove(bundleName) && this.pendingLoads.Count == 0)
        {
            this.OnReady();
        }
    }

    internal void OnBundleFailed(string bundleName)
    {
        if (this.pendingLoads.Contains(bundleName))
        {
            this.OnAssetLoadFailed(bundleName);
        }
    }

    /// <summary>
    /// All requested bundles are loaded.
    /// </summary>
    protected virtual void OnReady()
    {
    }

    /// <summary>
    /// A requested bundle failed; the base drops this state's other requests, calls OnError and
    /// sends the LoadError to the whole tree as an event.
    /// </summary>
    protected virtual void OnAssetLoadFailed(string bundleName)
    {
        this.pendingLoads.Clear();
        LoadError error = new LoadError(bundleName);
        this.OnError(error);
        bool handled = false;
        ControlNode.Instance.HandleEvent(error, ref handled);
    }

    protected virtual void OnError(LoadError failureReason)
    {
        AppGlobals.LogError(failureReason.ToString());
    }

    #endregion

    #region Scenes

    /// <summary>
    /// Loads the scene: beside what is there when additive, else in place of it.
    /// </summary>
    public void LoadScene(string scene, bool additive)
    {
        if (additive)
        {
            Application.LoadLevelAdditive(scene);
        }
        else
        {
            Application.LoadLevel(scene);
        }
    }

    /// <summary>
    /// Loads the scene beside what is there, then calls onLoaded from the next frame on until it
    /// returns true.
    /// </summary>
    public void LoadAssetScene(string scene, SceneInitializer onLoaded)
    {
        this.LoadScene(scene, true);
        this.StartCoroutine(this.InitializeScene(onLoaded));
    }

    private System.Collections.IEnumerator InitializeScene(SceneInitializer onLoaded)
    {
        do
        {
            yield return null;
        }
        while (!onLoaded());
    }

    /// <summary>
    /// Stops what the state runs and drops its layout.
    /// </summary>
    public void DestroyAll()
    {
        this.StopAllCoroutines();
        this.RootControl = null;
    }

    #endregion

    /// <summary>
    /// On each attach, before the other attach hooks: fetches the managers the state works with.
    /// </summary>
    public virtual void ResolveServices()
    {
    }

    protected override void OnAttached()
    {
        base.OnAttached();
        this.pendingSwitch = null;
        this.ResolveServices();
    }

    protected override void UpdateNode()
    {
        if (this.pendingSwitch == null)
        {
            base.UpdateNode();
            return;
        }
        State next = this.pendingSwitch;
        this.pendingSwitch = null;
        if (next == this)
        {
            this.ResetState();
            this.OnEnter();
            return;
        }
        ControlNode parent = this.Parent;
        if (parent != null)
        {
            parent.CloseState(this);
            next.PreviousState = this;
            parent.AddChild(next);
        }
    }

    /// <summary>
    /// Set on a state opened as a sub-menu of a menu bar.
    /// </summary>
    public bool IsSubState { get; set; }

    /// <summary>
    /// Runs actions of this state after a delay.
    /// </summary>
    public StateTimer Timer
    {
        get { return this.timer ?? (this.timer = new StateTimer(this)); }
    }

    /// <summary>
    /// Blocks (true) or unblocks this state's input, e.g. during a transition.
    /// </summary>
    public void SetInputBlocked(bool blocked)
    {
        this.inputBlocked = blocked;
    }

    /// <summary>
    /// The state is open and in front: attached, with no modal state over it.
    /// </summary>
    public bool IsInForeground()
    {
        return this.IsAttached() && !this.IsDisabledByModalState;
    }

    /// <summary>
    /// Set while the press that ended a wait is still down, so that it does not act again.
    /// </summary>
    public bool IsGuiActionKeyBlocked { get; set; }

    /// <summary>
    /// The back key is down.
    /// </summary>
    public bool IsBackKeyHeld()
    {
        return Input.GetKey(KeyCode.Escape);
    }

    /// <summary>
    /// The state takes the back key even when it is not in front.
    /// </summary>
    public bool AlwaysReceiveKeyEscEvent { get; set; }

    /// <summary>
    /// A key that reached the state while its input was blocked.
    /// </summary>
    public virtual void HandleBlockedKey(ref bool discard)
    {
    }

    /// <summary>
    /// The state was hidden behind another one.
    /// </summary>
    public virtual void OnHidden()
    {
    }
}
