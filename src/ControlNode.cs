using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A node of the application tree. The root (the Init scene's RootNode) drives the tree: each
/// frame every attached node gets UpdateOrdered in tree order, each GUI pass DrawScreen; states
/// are attached below it and closed again. Nodes are components; a state's GameObject hangs
/// below the root's, which outlives level loads.
/// </summary>
public class ControlNode : MagicBehaviour
{
    private static ControlNode root;

    private static readonly List<object> postedMessages = new List<object>();

    private readonly List<ControlNode> childList = new List<ControlNode>();

    private List<KeyValuePair<Action<ControlNode>, float>> lateActions = new List<KeyValuePair<Action<ControlNode>, float>>();

    private ControlNode parent;

    private LoadingPhase loadingPhase;

    private bool initialized;

    private bool started;

    private bool lateEnabled;

    /// <summary>
    /// Drawn after its siblings (in front), see State.SetZ.
    /// </summary>
    protected bool DrawInFront;

    /// <summary>
    /// The root node.
    /// </summary>
    public static ControlNode Instance
    {
        get { return root; }
    }

    public List<ControlNode> ChildList
    {
        get { return this.childList; }
    }

    /// <summary>
    /// The node this one is attached to, or null.
    /// </summary>
    public ControlNode Parent
    {
        get { return this.parent; }
    }

    /// <summary>
    /// The root's global loading phase.
    /// </summary>
    public LoadingPhase LoadingPhase
    {
        get { return root.loadingPhase; }
        protected set { root.loadingPhase = value; }
    }

    public bool IsLateEnabled
    {
        get { return this.lateEnabled; }
    }

    public void SetLateEnabled(bool enabled)
    {
        this.lateEnabled = enabled;
    }

    /// <summary>
    /// Makes this node the root. A second root (the Init scene loaded again while the first one
    /// lives on) removes itself; the current root closes all its children and starts over.
    /// </summary>
    public void AwakeControlNode()
    {
        if (root != null && root != this)
        {
            UnityEngine.Object.Destroy(this.gameObject);
            return;
        }
        root = this;
        UnityEngine.Object.DontDestroyOnLoad(this.gameObject);
        this.CloseAllChildren();
        this.lateActions.Clear();
        postedMessages.Clear();
        this.loadingPhase = LoadingPhase.NONE;
        this.OnRootAwake();
    }

    /// <summary>
    /// Called on the root when AwakeControlNode (re)starts it.
    /// </summary>
    protected virtual void OnRootAwake()
    {
    }

    public bool IsAttached()
    {
        for (ControlNode node = this; node != null; node = node.parent)
        {
            if (node == root)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Attaches child below this node (taking it from its former parent): the child is reset and
    /// entered at once, then this node hears of it.
    /// </summary>
    public void AddChild(ControlNode child)
    {
        if (child.parent == this)
        {
            return;
        }
        if (child.parent != null)
        {
            child.parent.CloseState(child);
        }
        Debug.Log("ControlNode: " + child.GetType().Name + " attached to " + this.GetType().Name);
        child.parent = this;
        this.childList.Add(child);
        child.started = false;
        child.lateEnabled = false;
        child.OnAttached();
        child.ResetState();
        child.OnEnter();
        this.OnChildAttached(child);
    }

    /// <summary>
    /// Closes child: it exits (closing its own children), leaves this node, and this node hears
    /// of it and is entered again.
    /// </summary>
    public void CloseState(ControlNode child)
    {
        if (child == null || child.parent != this)
        {
            return;
        }
        Debug.Log("ControlNode: " + child.GetType().Name + " closed");
        child.OnExit();
        this.childList.Remove(child);
        child.parent = null;
        this.OnChildClosed(child);
        this.OnEnter(child);
    }

    public void Close()
    {
        if (this.parent != null)
        {
            this.parent.CloseState(this);
        }
    }

    private void CloseAllChildren()
    {
        while (this.childList.Count > 0)
        {
            this.CloseState(this.childList[this.childList.Count - 1]);
        }
    }

    /// <summary>
    /// Runs action in the root's late pass once RootNode.AppTime has reached timestamp, for this
    /// node and each node below it.
    /// </summary>
    public void AddLateAction(Action<ControlNode> action, float timestamp)
    {
        foreach (KeyValuePair<Action<ControlNode>, float> pending in this.lateActions)
        {
            if (pending.Key == action)
            {
                return;
            }
        }
        this.lateActions.Add(new KeyValuePair<Action<ControlNode>, float>(action, timestamp));
    }

    /// <summary>
    /// Sends message to the tree (HandleEvent, until one marks it handled): deferred ones at the
    /// start of the root's next update, others now.
    /// </summary>
    public static void PostMessage(object message, bool deferred)
    {
        if (deferred)
        {
            postedMessages.Add(message);
            return;
        }
        bool handled = false;
        root.HandleEvent(message, ref handled);
    }

    /// <summary>
    /// Restarts the application: the Init scene is loaded again (see ScriptRestart).
    /// </summary>
    public void ReloadApplication()
    {
        new GameObject("ScriptRestart").AddComponent<ScriptRestart>();
    }

    #region Hooks

    /// <summary>
    /// Once, in the first GUI pass after the node is attached and the GUI skin exists.
    /// </summary>
    public virtual void Initialize()
    {
    }

    /// <summary>
    /// On each attach, before OnEnter: clears what one use of the node leaves behind.
    /// </summary>
    public virtual void ResetState()
    {
    }

    /// <summary>
    /// On each attach (and re-entry), right away.
    /// </summary>
    public virtual void OnEnter()
    {
    }

    /// <summary>
    /// When a child of this node has closed; from is that child.
    /// </summary>
    public virtual void OnEnter(ControlNode from)
    {
    }

    /// <summary>
    /// Before the first UpdateOrdered after each attach.
    /// </summary>
    public virtual void OnStart()
    {
    }

    /// <summary>
    /// Once loading has finished after the node was attached.
    /// </summary>
    protected virtual void OnLateEnable()
    {
    }

    /// <summary>
    /// On close; the base closes all children.
    /// </summary>
    public virtual void OnExit()
    {
        this.CloseAllChildren();
    }

    /// <summary>
    /// Each frame once loading has finished, after the late enabling; the base refreshes the
    /// children.
    /// </summary>
    public virtual void RefreshAfterLoad()
    {
        foreach (ControlNode child in this.childList.ToArray())
        {
            if (child.parent == this)
            {
                child.RefreshAfterLoad();
            }
        }
    }

    public virtual void OnChildAttached(ControlNode child)
    {
    }

    public virtual void OnChildClosed(ControlNode child)
    {
    }

    /// <summary>
    /// Each frame in tree order; the base updates the children.
    /// </summary>
    public virtual void UpdateOrdered()
    {
        foreach (ControlNode child in this.childList.ToArray())
        {
            if (child.parent == this)
            {
                child.UpdateNode();
            }
        }
    }

    /// <summary>
    /// Each GUI pass; the base draws the children, those set in front last.
    /// </summary>
    public virtual void DrawScreen()
    {
        ControlNode[] children = this.childList.ToArray();
        for (int pass = 0; pass < 2; pass++)
        {
            foreach (ControlNode child in children)
            {
                if (child.parent == this && child.DrawInFront == (pass == 1))
                {
                    child.DrawNode();
                }
            }
        }
    }

    /// <summary>
    /// An event or posted message; the base hands it to the children until one sets handled.
    /// </summary>
    public virtual void HandleEvent(object eventData, ref bool handled)
    {
        foreach (ControlNode child in this.childList.ToArray())
        {
            if (handled)
            {
                return;
            }
            if (child.parent == this)
            {
                child.HandleEvent(eventData, ref handled);
            }
        }
    }

    /// <summary>
    /// The back key; the base asks the children, the last attached first, until one sets handled.
    /// </summary>
    public virtual void ConsumeBackKey(ref bool handled)
    {
        for (int index = this.childList.Count - 1; index >= 0 && !handled; index--)
        {
            if (index < this.childList.Count)
            {
                this.childList[index].ConsumeBackKey(ref handled);
            }
        }
    }

    #endregion

    /// <summary>
    /// Before the node's attach hooks run.
    /// </summary>
    protected virtual void OnAttached()
    {
    }

    protected virtual void UpdateNode()
    {
        if (!this.started)
        {
            this.started = true;
            this.OnStart();
        }
        this.UpdateOrdered();
    }

    private void DrawNode()
    {
        if (!this.initialized && State.FetchOrCreate<MagicApplication>().GuiSkin != null)
        {
            this.initialized = true;
            this.Initialize();
        }
        this.DrawScreen();
    }

    /// <summary>
    /// The root's update: deferred messages, then the tree.
    /// </summary>
    protected void UpdateTree()
    {
        object[] messages = postedMessages.ToArray();
        postedMessages.Clear();
        foreach (object message in messages)
        {
            bool handled = false;
            this.HandleEvent(message, ref handled);
        }
        this.UpdateNode();
    }

    /// <summary>
    /// Late-enables every attached node that is not yet.
    /// </summary>
    protected void LateEnableTree()
    {
        foreach (ControlNode child in this.childList.ToArray())
        {
            if (child.parent != this)
            {
                continue;
            }
            if (!child.lateEnabled)
            {
                child.lateEnabled = true;
                child.OnLateEnable();
            }
            child.LateEnableTree();
        }
    }

    /// <summary>
    /// Runs the late actions that are due (those added meanwhile wait for the next pass), each for
    /// the node it was added to and every node below it.
    /// </summary>
    protected void RunLateActions(float now)
    {
        List<KeyValuePair<ControlNode, Action<ControlNode>>> due = new List<KeyValuePair<ControlNode, Action<ControlNode>>>();
        this.TakeDueLateActions(now, due);
        foreach (KeyValuePair<ControlNode, Action<ControlNode>> pending in due)
        {
            pending.Key.ForSubtree(pending.Value);
        }
    }

    private void TakeDueLateActions(float now, List<KeyValuePair<ControlNode, Action<ControlNode>>> due)
    {
        foreach (KeyValuePair<Action<ControlNode>, float> pending in this.lateActions.FindAll(p => p.Value <= now))
        {
            due.Add(new KeyValuePair<ControlNode, Action<ControlNode>>(this, pending.Key));
        }
        this.lateActions.RemoveAll(p => p.Value <= now);
        foreach (ControlNode child in this.childList)
        {
            child.TakeDueLateActions(now, due);
        }
    }

    private void ForSubtree(Action<ControlNode> action)
    {
        action(this);
        foreach (ControlNode child in this.childList.ToArray())
        {
            if (child.parent == this)
            {
                child.ForSubtree(action);
            }
        }
    }

    /// <summary>
    /// Whether a node is in the tree: Normal while it is not attached.
    /// </summary>
    public enum Mode
    {
        Normal,
        Attached
    }

    public Mode CurrentMode
    {
        get { return this.parent != null ? Mode.Attached : Mode.Normal; }
    }

    /// <summary>
    /// Opens state below this node, beside opener (a sub-menu of the opener).
    /// </summary>
    public void OpenState(State state, State opener)
    {
        this.AddChild(state);
    }
}
