namespace Utilities
{
  using System.Linq;
  using System.Reflection;
  using System.Xml;
  using Magic.Gui.Unity.Controls;
  using UnityEngine;
  using Canvas = Magic.Gui.Unity.Controls.Canvas;

  /// <summary>
  /// The root of a layout read by GuiReader (the mx:Application element): its width and height are the
  /// design size, which is stretched over the screen.
  /// </summary>
  public class GuiLayout : Canvas
  {
    /// <summary>
    /// The design size of the layout, in design units.
    /// </summary>
    public Rect DesignDisplayRect;

    private int laidOutWidth;

    private int laidOutHeight;

    public GuiLayout(State state, XmlNode node, string title)
      : base(state, node)
    {
      this.Title = title;
      this.Scale = new Vector2(1f, 1f);
    }

    /// <summary>
    /// The name of the layout.
    /// </summary>
    public string Title { get; private set; }

    /// <summary>
    /// Screen units per design unit, horizontally and vertically.
    /// </summary>
    public Vector2 Scale { get; private set; }

    public override void ReadAttributes()
    {
      base.ReadAttributes();
      float width, height;
      Magic.Gui.Unity.Reader.GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "width", out width, Screen.width);
      Magic.Gui.Unity.Reader.GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "height", out height, Screen.height);
      this.DesignDisplayRect = new Rect(0f, 0f, width, height);
    }

    /// <summary>
    /// Sets each public field of the state whose name is the id of a control of the layout, and whose
    /// type the control has, to that control (inherited and hidden fields too); other control fields
    /// become null.
    /// </summary>
    public void Bind(State state)
    {
      foreach (FieldInfo field in AppGlobals.GetAllFields(state.GetType()))
      {
        if (field.IsPublic && typeof(Control).IsAssignableFrom(field.FieldType))
        {
          field.SetValue(state, this.FindControls<Control>(field.Name).FirstOrDefault(field.FieldType.IsInstanceOfType));
        }
      }
    }

    /// <summary>
    /// Draws the layout (IMGUI, from the GUI pass); it is laid out again first when the screen size
    /// changed. While a modal state blocks the owner, the controls draw disabled, so that they take no
    /// input from the dialog drawn over them.
    /// </summary>
    public void Draw()
    {
      if (Screen.width != this.laidOutWidth || Screen.height != this.laidOutHeight)
      {
        this.Initialize();
      }

      this.DrawTree(!this.AdaptedState.IsDisabledByModalState);
      GUI.enabled = true;
    }

    protected override void ApplyLayout(float dx, float dy)
    {
      this.laidOutWidth = Screen.width;
      this.laidOutHeight = Screen.height;
      this.Scale = new Vector2(Screen.width / this.DesignDisplayRect.width, Screen.height / this.DesignDisplayRect.height);
      base.ApplyLayout(dx, dy);
    }
  }
}
