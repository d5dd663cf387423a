namespace Magic.Gui.Unity.Controls
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Xml;
  using global::Magic.Gui.Unity.Reader;
  using UnityEngine;
  using Utilities;

  /// <summary>
  /// Base of every GUI control read from an MXML layout: position and size in design units, laid out
  /// into screen units (Bounds), visibility, tint, rotation, children, and the IMGUI drawing hook.
  /// </summary>
  public class Control
  {
    /// <summary>
    /// The laid-out rect in screen units (origin top left, y down).
    /// </summary>
    public Rect Bounds;

    /// <summary>
    /// Tint and alpha applied to GUI.color while the control draws.
    /// </summary>
    public Color Color = Color.white;

    /// <summary>
    /// Free slot for the user of the control.
    /// </summary>
    public object Tag;

    /// <summary>
    /// Set by a scroller while the control lies outside its viewport: it is not drawn, whether it is
    /// visible or not.
    /// </summary>
    public bool IsCulled;

    /// <summary>
    /// Runs right after each layout pass started on this control (set on the layout root).
    /// </summary>
    public Action LayoutChanged;

    /// <summary>
    /// When true the control draws only as a label and takes no input (MXML mouseEnabled="false").
    /// </summary>
    protected bool _mouseDisabled;

    private readonly List<Control> children = new List<Control>();

    private Rect designRect;

    private Vector2 layoutPosition;

    private bool hasWidth;

    private bool hasHeight;

    private bool enabled = true;

    private string toolTip = string.Empty;

    private float rotation;

    private bool rotateAroundCenter;

    private bool pressIgnored;

    protected Control(State state, XmlNode node)
    {
      this.AdaptedState = state;
      this.XmlNodeReferenced = node;
      this.IsVisible = true;
    }

    /// <summary>
    /// Copy constructor: copies the settings, not the parent or the children.
    /// </summary>
    /// <param name="other">Control to copy.</param>
    public Control(Control other)
    {
      this.AdaptedState = other.AdaptedState;
      this.XmlNodeReferenced = other.XmlNodeReferenced;
      this.Id = other.Id;
      this.IsVisible = other.IsVisible;
      this.Bounds = other.Bounds;
      this.Color = other.Color;
      this.Tag = other.Tag;
      this._mouseDisabled = other._mouseDisabled;
      this.designRect = other.designRect;
      this.layoutPosition = other.layoutPosition;
      this.hasWidth = other.hasWidth;
      this.hasHeight = other.hasHeight;
      this.enabled = other.enabled;
      this.toolTip = other.toolTip;
      this.rotation = other.rotation;
      this.rotateAroundCenter = other.rotateAroundCenter;
    }

    public XmlNode XmlNodeReferenced { get; private set; }

    /// <summary>
    /// The state that owns the layout of this control.
    /// </summary>
    public State AdaptedState { get; private set; }

    public string Id { get; set; }

    public bool IsVisible { get; set; }

    public Control Parent { get; private set; }

    public bool Enabled
    {
      get { return this.enabled; }
      set { this.SetEnabled(value); }
    }

    /// <summary>
    /// The layout at the top of the tree, or null while the control is not in one.
    /// </summary>
    public GuiLayout RootParent
    {
      get
      {
        Control top = this;
        while (top.Parent != null)
        {
          top = top.Parent;
        }

        return top as GuiLayout;
      }
    }

    /// <summary>
    /// True when the screen has the design size of the layout, so nothing is scaled.
    /// </summary>
    public bool IsFullDesign
    {
      get { return this.LayoutScale == new Vector2(1f, 1f); }
    }

    /// <summary>
    /// True if the control can take a click or a drag now.
    /// </summary>
    public bool Clickable
    {
      get
      {
        return this.Enabled && this.IsActive() && !this._mouseDisabled && !this.AdaptedState.IsDisabledByModalState &&
          !State.ButtonsDeactivated && !State.ButtonsDisabled;
      }
    }

    /// <summary>
    /// True while the pointer is held down inside the control; a press that was already held when the
    /// layout was shown (HandleControlNotClicked) does not count until it is released.
    /// </summary>
    public bool IsClicked
    {
      get
      {
        return !this.pressIgnored && this.IsActive() && Input.GetMouseButton(0) &&
          this.Bounds.Contains(RootNode.MousePosition);
      }
    }

    /// <summary>
    /// Scale from design units to screen units.
    /// </summary>
    protected Vector2 LayoutScale
    {
      get
      {
        GuiLayout root = this.RootParent;
        return root != null ? root.Scale : new Vector2(1f, 1f);
      }
    }

    /// <summary>
    /// Refreshes every layout of the states under the root (texts and styles), after a language change.
    /// </summary>
    /// <param name="root">Root of the state tree.</param>
    public static void RefreshLayouts(ControlNode root)
    {
      State state = root as State;
      if (state != null && state.RootControl != null)
      {
        foreach (TextControl control in state.RootControl.GetAllControlsByType<TextControl>())
        {
          control.ReloadStyle();
        }

        state.RootControl.Initialize();
      }

      foreach (ControlNode child in root.ChildList.ToArray())
      {
        RefreshLayouts(child);
      }
    }

    /// <summary>
    /// Reads id, position, size, visibility, enabling, tooltip and mouseEnabled from the layout node.
    /// </summary>
    public virtual void ReadAttributes()
    {
      if (this.XmlNodeReferenced == null)
      {
        return;
      }

      string id;
      float? x, y, width, height;
      bool visible, mouseEnabled;
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "id", out id, string.Empty);
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "x", out x);
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "y", out y);
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "width", out width);
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "height", out height);
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "visible", out visible, true);
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "enabled", out this.enabled, true);
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "mouseEnabled", out mouseEnabled, true);
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "toolTip", out this.toolTip, string.Empty);
      this.Id = id;
      this.IsVisible = visible;
      this._mouseDisabled = !mouseEnabled;
      this.designRect = new Rect(x ?? 0f, y ?? 0f, width ?? this.designRect.width, height ?? this.designRect.height);
      this.hasWidth |= width.HasValue;
      this.hasHeight |= height.HasValue;
      this.layoutPosition = new Vector2(this.designRect.x, this.designRect.y);
    }

    /// <summary>
    /// Gives the control a size in design units where the layout gave none.
    /// </summary>
    public void SetNewRect(int width, int height)
    {
      if (!this.hasWidth)
      {
        this.designRect.width = width;
        this.hasWidth = true;
      }

      if (!this.hasHeight)
      {
        this.designRect.height = height;
        this.hasHeight = true;
      }
    }

    public virtual void SetEnabled(bool isEnabled)
    {
      this.enabled = isEnabled;
    }

    /// <summary>
    /// True if the control and all its parents are visible.
    /// </summary>
    public bool IsActive()
    {
      for (Control control = this; control != null; control = control.Parent)
      {
        if (!control.IsVisible)
        {
          return false;
        }
      }

      return true;
    }

    public string GetToolTip()
    {
      return this.toolTip;
    }

    /// <summary>
    /// The style scaled to the layout: the font grows with the screen height.
    /// </summary>
    public GUIStyle Adapt(GUIStyle style)
    {
      float scale = this.LayoutScale.y;
      if (style == null || style.fontSize <= 0 || scale == 1f)
      {
        return style;
      }

      GUIStyle scaled = new GUIStyle(style);
      scaled.fontSize = Mathf.RoundToInt(style.fontSize * scale);
      return scaled;
    }

    /// <summary>
    /// Rotates the control by degrees while drawing, around its centre or its top-left corner.
    /// </summary>
    public void SetRotation(float degrees, bool aroundCenter)
    {
      this.rotation = degrees;
      this.rotateAroundCenter = aroundCenter;
    }

    /// <summary>
    /// Moves the control so that its left edge is at x screen units; its children move with it.
    /// </summary>
    public void SetX(float x)
    {
      this.designRect.x = (x - this.ParentOrigin().x) / this.LayoutScale.x;
      this.Relayout();
    }

    /// <summary>
    /// Moves the control so that its top edge is at y screen units; its children move with it.
    /// </summary>
    public void SetY(float y)
    {
      this.designRect.y = (y - this.ParentOrigin().y) / this.LayoutScale.y;
      this.Relayout();
    }

    public void SetWidth(float width)
    {
      this.designRect.width = width / this.LayoutScale.x;
      this.hasWidth = true;
      this.Relayout();
    }

    /// <summary>
    /// Sets the height, in design units or else in screen units; the children follow.
    /// </summary>
    public void SetHeight(float height, bool designUnits)
    {
      this.designRect.height = designUnits ? height : height / this.LayoutScale.y;
      this.hasHeight = true;
      this.Relayout();
    }

    /// <summary>
    /// Puts the control back at the position the layout gives it inside its parent.
    /// </summary>
    public void AlignToParent()
    {
      this.designRect.x = this.layoutPosition.x;
      this.designRect.y = this.layoutPosition.y;
      this.Relayout();
    }

    public List<Control> GetSubviews()
    {
      return this.children;
    }

    public void Add(Control child)
    {
      if (child.Parent != null)
      {
        child.Destroy();
      }

      child.Parent = this;
      this.children.Add(child);
      if (this.RootParent != null)
      {
        child.Relayout();
      }
    }

    /// <summary>
    /// Takes the control out of its parent.
    /// </summary>
    public void Destroy()
    {
      if (this.Parent != null)
      {
        this.Parent.children.Remove(this);
        this.Parent = null;
      }
    }

    /// <summary>
    /// A copy of the control (a new instance through its copy constructor), with copies of all its
    /// children when deep.
    /// </summary>
    public Control Clone(bool deep)
    {
      Control copy = (Control)Activator.CreateInstance(this.GetType(), this);
      if (deep)
      {
        foreach (Control child in this.children)
        {
          copy.Add(child.Clone(true));
        }
      }

      return copy;
    }

    /// <summary>
    /// The first control below this one with the id, if it is a T; otherwise null.
    /// </summary>
    public T GetControlById<T>(string id) where T : Control
    {
      return this.Descendants().FirstOrDefault(control => control.Id == id) as T;
    }

    /// <summary>
    /// Every control below this one with the id that is a T, in layout order.
    /// </summary>
    public IEnumerable<T> FindControls<T>(string id) where T : Control
    {
      return this.Descendants().Where(control => control.Id == id).OfType<T>();
    }

    /// <summary>
    /// This control if it is a T, then every control below it that is a T, in layout order.
    /// </summary>
    public LinkedList<T> GetAllControlsByType<T>() where T : Control
    {
      return new LinkedList<T>(new[] { this }.Concat(this.Descendants()).OfType<T>());
    }

    /// <summary>
    /// Lays the control and its children out, after the style hooks, then runs LayoutChanged.
    /// </summary>
    public void Initialize()
    {
      this.ApplyStyleFontTree(Screen.width, Screen.height, !this.IsFullDesign);
      this.Relayout();
      if (this.LayoutChanged != null)
      {
        this.LayoutChanged();
      }
    }

    /// <summary>
    /// Draws the control (hook for subclasses, which call the base first): releases an ignored press
    /// and hands key presses to a focused control.
    /// </summary>
    public virtual void Render()
    {
      this.ResetDragState();
      Event current = Event.current;
      if (current != null && current.type == EventType.KeyDown && this.IsFocusable() && this.HasKeyboardFocus())
      {
        this.HandleKeyPress(current.keyCode);
      }
    }

    public virtual void ResetDragState()
    {
      if (!Input.GetMouseButton(0))
      {
        this.pressIgnored = false;
      }
    }

    /// <summary>
    /// The size in design units that the control takes where the layout gives none.
    /// </summary>
    public virtual Vector2 GetPreferredSize()
    {
      return new Vector2(this.designRect.width, this.designRect.height);
    }

    public override string ToString()
    {
      return this.GetType().Name + " " + this.Id + " " + this.Bounds;
    }

    /// <summary>
    /// Makes a press that is held now count for no control of this tree until it is released, so the
    /// click that opened a layout does not also act in it.
    /// </summary>
    public void HandleControlNotClicked()
    {
      bool held = Input.GetMouseButton(0);
      this.pressIgnored = held;
      foreach (Control control in this.Descendants())
      {
        control.pressIgnored = held;
      }
    }

    /// <summary>
    /// True while this control has the keyboard focus.
    /// </summary>
    public bool HasKeyboardFocus()
    {
      return !string.IsNullOrEmpty(this.Id) && GUI.GetNameOfFocusedControl() == this.Id;
    }

    /// <summary>
    /// Moves the keyboard focus to the previous (up) or next (down) focusable control of the layout.
    /// </summary>
    public void ExecuteArrowKeyOperation(KeyCode key)
    {
      Control top = (Control)this.RootParent ?? this;
      List<Control> focusable = top.Descendants().Where(control => control == this || control.IsFocusable()).ToList();
      int index = focusable.IndexOf(this) + (key == KeyCode.UpArrow ? -1 : key == KeyCode.DownArrow ? 1 : 0);
      if (index < 0 || index >= focusable.Count || focusable[index] == this)
      {
        return;
      }

      this.OnFocusLost();
      focusable[index].RequestFocus();
    }

    /// <summary>
    /// Draws the control and its children if it is visible, with its tint and rotation; GUI.enabled is
    /// set to enabled before each control draws (false lets no control of the tree take input).
    /// </summary>
    internal void DrawTree(bool enabled)
    {
      if (!this.IsVisible || this.IsCulled)
      {
        return;
      }

      Color color = GUI.color;
      Matrix4x4 matrix = GUI.matrix;
      GUI.color = this.Color;
      if (this.rotation != 0f)
      {
        Vector2 pivot = new Vector2(this.Bounds.x, this.Bounds.y);
        if (this.rotateAroundCenter)
        {
          pivot += new Vector2(this.Bounds.width / 2f, this.Bounds.height / 2f);
        }

        GUIUtility.RotateAroundPivot(this.rotation, pivot);
      }

      GUI.enabled = enabled;
      this.Render();
      foreach (Control child in this.children.ToArray())
      {
        child.DrawTree(enabled);
      }

      GUI.matrix = matrix;
      GUI.color = color;
    }

    /// <summary>
    /// Lays the control out at the parent origin (screen units): its rect in design units is scaled to
    /// the screen, then the children follow. Controls that are not given a size keep the preferred size.
    /// </summary>
    protected virtual void ApplyLayout(float dx, float dy)
    {
      Vector2 scale = this.LayoutScale;
      if (!this.hasWidth || !this.hasHeight)
      {
        Vector2 preferred = this.GetPreferredSize();
        this.designRect.width = this.hasWidth ? this.designRect.width : preferred.x;
        this.designRect.height = this.hasHeight ? this.designRect.height : preferred.y;
      }

      this.Bounds = new Rect(
        dx + (this.designRect.x * scale.x),
        dy + (this.designRect.y * scale.y),
        this.designRect.width * scale.x,
        this.designRect.height * scale.y);
      foreach (Control child in this.children)
      {
        child.ApplyLayout(this.Bounds.x, this.Bounds.y);
      }
    }

    /// <summary>
    /// Per-layout hook, run on the whole tree before each layout pass (screen size, rescaled); the
    /// controls resolve their fonts and cross references here.
    /// </summary>
    protected virtual void ApplyStyleFont(int width, int height, bool rescale)
    {
    }

    protected virtual void HandleKeyPress(KeyCode key)
    {
      this.ExecuteArrowKeyOperation(key);
    }

    protected virtual bool IsFocusable()
    {
      return this.Enabled && this.IsActive() && !this._mouseDisabled && !string.IsNullOrEmpty(this.Id);
    }

    protected virtual void RequestFocus()
    {
      GUI.FocusControl(this.Id);
    }

    protected virtual void OnFocusLost()
    {
      if (this.HasKeyboardFocus())
      {
        GUI.FocusControl(null);
      }
    }

    /// <summary>
    /// Lays this control (and its children) out again where its parent is.
    /// </summary>
    protected void Relayout()
    {
      Vector2 origin = this.ParentOrigin();
      this.ApplyLayout(origin.x, origin.y);
    }

    private Vector2 ParentOrigin()
    {
      return this.Parent != null ? new Vector2(this.Parent.Bounds.x, this.Parent.Bounds.y) : Vector2.zero;
    }

    private void ApplyStyleFontTree(int width, int height, bool rescale)
    {
      this.ApplyStyleFont(width, height, rescale);
      foreach (Control child in this.children)
      {
        child.ApplyStyleFontTree(width, height, rescale);
      }
    }

    private IEnumerable<Control> Descendants()
    {
      foreach (Control child in this.children)
      {
        yield return child;
        foreach (Control grandChild in child.Descendants())
        {
          yield return grandChild;
        }
      }
    }
  }
}
