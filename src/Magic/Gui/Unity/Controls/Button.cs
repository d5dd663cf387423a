namespace Magic.Gui.Unity.Controls
{
  using global::Magic.Gui.Unity.Controls;
  using global::Magic.Gui.Unity.Reader;
  using System;
  using System.Collections.Generic;
  using System.Xml;
  using UnityEngine;

  /// <summary>
  /// This object makes button control.
  /// </summary>
  public class Button : TextControl
  {
    /// <summary>
    /// The maximum idle seconds to be allowed for double click operation.
    /// </summary>
    private const float DoubleClickInterval = 2.0f;

    /// <summary>
    /// Action to invoke on click event.
    /// </summary>
    public Action<Button> OnClick;

    /// <summary>
    /// Action to invoke on double click event.
    /// </summary>
    public Action<Button> OnDoubleClick;

    /// <summary>
    /// If this is true, click event will repeat while the button is held.
    /// </summary>
    protected bool AutoRepeat;

    /// <summary>
    /// Style used to draw the text outline.
    /// </summary>
    protected GUIStyle OutlineStyle;

    /// <summary>
    /// Name of the game object whose audio source is played on click.
    /// </summary>
    protected string ClickSoundName;

    /// <summary>
    /// Style used while the button is disabled.
    /// </summary>
    protected GUIStyle DisabledStyle;

    /// <summary>
    /// Color of the text outline.
    /// </summary>
    protected Color OutlineColor;

    /// <summary>
    /// True if the text is drawn with an outline.
    /// </summary>
    protected bool HasOutline;

    /// <summary>
    /// Time to be memoized the execution of last click action.
    /// </summary>
    private float _mouseUpTime;

    /// <summary>
    /// Repeat rate of the button.
    /// </summary>
    public float RepeatRate = 1f;

    /// <summary>
    /// True if the button allows input.
    /// </summary>
    public bool AllowsInput = true;

    /// <summary>
    /// If false, clicks on the button are ignored.
    /// </summary>
    public bool ClickEnabled = true;

    /// <summary>
    /// The button acts when it is released (as all IMGUI buttons do), not when pressed.
    /// </summary>
    public bool InputOnRelease = true;

    /// <summary>
    /// Placeholder for memoize the applicable button textures.
    /// </summary>
    private string loadedTextureNames = string.Empty;

    /// <summary>
    /// Initializes a new instance of the <see cref="Button"/> class.
    /// </summary>
    /// <param name="state">State to check the button action.</param>
    /// <param name="xmlNodeReferenced">XML node to read preference.</param>
    protected Button(State state, XmlNode xmlNodeReferenced)
      : base(state, xmlNodeReferenced, "button")
    {
      if (xmlNodeReferenced == null)
      {
        return;
      }
    }

    /// <summary>
    /// Copy constructor to make a copy of given input instance.
    /// </summary>
    /// <param name="referencedObject">Instance of self to make a copy.</param>
    public Button(Button referencedObject)
      : base(referencedObject)
    {
    }

    /// <summary>
    /// Gets the name of the style used by the button.
    /// </summary>
    /// <returns>Name of the style.</returns>
    protected override string GetStyleName()
    {
      return "bold";
    }

    /// <summary>
    /// The get preferred size.
    /// </summary>
    /// <returns>
    /// The <see cref="Vector2"/>.
    /// </returns>
    public override Vector2 GetPreferredSize()
    {
      return this.Style.CalcSize(new GUIContent(this.Text));
    }

    /// <summary>
    /// Reads the attributes of the XML declaration.
    /// </summary>
    public override void ReadAttributes()
    {
      base.ReadAttributes();

      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "autoRepeat", out this.AutoRepeat, false);
      
      //// Events
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "clickSound", out this.ClickSoundName, string.Empty);

      string textAlign;
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "textAlign", out textAlign, "center");
      this.Style.alignment = textAlign == "left" ? TextAnchor.MiddleLeft :
        textAlign == "center" ? TextAnchor.MiddleCenter : TextAnchor.MiddleRight;

      //// Texture of skin
      string normalTextureFileName;
      string onNormalTextureFileName;
      string activeTextureFileName;
      string disabledTextureFileName;
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "upSkin", out normalTextureFileName, string.Empty);
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "overSkin", out onNormalTextureFileName, string.Empty);
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "downSkin", out activeTextureFileName, string.Empty);
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "disabledSkin", out disabledTextureFileName, string.Empty);

      //// Colors      
      string rollOverColor;
      string selectedColor;
      string disabledColor;
      string borderColor;
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "textRollOverColor", out rollOverColor, string.Empty);
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "textSelectedColor", out selectedColor, string.Empty);
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "disabledColor", out disabledColor, string.Empty);
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "textBorderColor", out borderColor, string.Empty);

      ////// Check textures, analyse the headers...
      Dictionary<string, string> borderOffsets = new Dictionary<string, string>();
      Texture2D normalTexture = GuiHelper.GetTextureImage(this.AdaptedState, normalTextureFileName, borderOffsets, true);
      Texture2D onNormalTexture = GuiHelper.GetTextureImage(this.AdaptedState, onNormalTextureFileName, true);
      Texture2D activeTexture = GuiHelper.GetTextureImage(this.AdaptedState, activeTextureFileName, true);
      Texture2D disabledTexture = GuiHelper.GetTextureImage(this.AdaptedState, disabledTextureFileName, true);
      this.Style.normal.background = normalTexture        ?? this.Style.normal.background;
      // Hover and pressed states fall back to the normal texture when their own is missing.
      this.Style.hover.background = onNormalTexture       ?? normalTexture ?? this.Style.hover.background;
      this.Style.active.background = activeTexture        ?? normalTexture ?? this.Style.active.background;
      GuiHelper.GetBorder(borderOffsets, normalTexture, this.Style.border);

      ////// Apply the colors
      this.Style.hover.textColor = 
        string.IsNullOrEmpty(rollOverColor) ? 
        this.Style.normal.textColor : 
        GuiHelper.ConvertHexTo(rollOverColor);
      this.Style.active.textColor =
        string.IsNullOrEmpty(selectedColor) ?
        this.Style.normal.textColor :
        GuiHelper.ConvertHexTo(selectedColor);

      if (!string.IsNullOrEmpty(borderColor))
      {
        this.HasOutline = true;
        this.OutlineColor = GuiHelper.ConvertHexTo(borderColor);
      }

      //// Paddings
      float? paddingLeft;
      float? paddingRight;
      float? paddingTop;
      float? paddingBottom;
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "paddingLeft", out paddingLeft);
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "paddingRight", out paddingRight);
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "paddingTop", out paddingTop);
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "paddingBottom", out paddingBottom);
      this.PaddingLeft = !paddingLeft.HasValue ? this.PaddingLeft : paddingLeft.Value;
      this.PaddingRight = !paddingRight.HasValue ? this.PaddingRight : paddingRight.Value;
      this.PaddingTop = !paddingTop.HasValue ? this.PaddingTop : paddingTop.Value;
      this.PaddingBottom = !paddingBottom.HasValue ? this.PaddingBottom : paddingBottom.Value;
      // Horizontal padding is fixed here; PaddingLeft and PaddingRight are stored but not written
      // into the style.
      this.Style.padding.left = -4;
      this.Style.padding.right = 0;
      this.Style.padding.top = (int)this.PaddingTop;
      this.Style.padding.bottom = (int)this.PaddingBottom;

      ////// Disabled texture used by the button
      if (disabledTexture != null)
      {
        // The disabled style copies the current style, so it must be created after colors and
        // padding are set.
        this.DisabledStyle = new GUIStyle(this.Style);
        this.DisabledStyle.normal.background = disabledTexture;
        this.DisabledStyle.hover.background = disabledTexture;
        if (!string.IsNullOrEmpty(disabledColor))
        {
          this.DisabledStyle.normal.textColor = this.DisabledStyle.hover.textColor = 
            GuiHelper.ConvertHexTo(disabledColor);
        }
      }

      // Applies a default size of 65 by 22 where the XML gives none.
      this.SetNewRect(65, 22);
    }

    /// <summary>
    /// This is the interface of drawing.
    /// It draws current status of control.
    /// </summary>
    public override void Render()
    {
      base.Render();
      this.DrawControl();
    }

    /// <summary>
    /// Applies the style font, also to the disabled style.
    /// </summary>
    /// <param name="width">Screen width.</param>
    /// <param name="height">Screen height.</param>
    /// <param name="rescale">True if the layout is scaled.</param>
    protected override void ApplyStyleFont(int width, int height, bool rescale)
    {
      base.ApplyStyleFont(width, height, rescale);

      if (this.DisabledStyle != null)
      {
        this.DisabledStyle.font = this.Style.font;
      }
    }

    /// <summary>
    /// A string representation of Button.
    /// </summary>
    /// <returns>Human readable class description.</returns>
    public override string ToString()
    {
      return base.ToString() + (!this.AutoRepeat ? string.Empty : " autorepeat ");
    }

    /// <summary>
    /// Handles a click, detecting double clicks.
    /// </summary>
    public void HandleClick()
    {
      if (!this.IsClickable())
      {
        return;
      }

      // A second click within DoubleClickInterval seconds becomes a double click only when
      // OnDoubleClick is set; otherwise every click is a single click.
      if (this._mouseUpTime > 0)
      {
        //// If the button was clicked shortly before then it's double click...
        float sinceLastClick = global::Utilities.AppGlobals.RealtimeSinceStartup() - this._mouseUpTime;

        if (sinceLastClick < DoubleClickInterval && this.OnDoubleClick != null)
        {
          this.HandleDoubleClick();
          // Resetting the time stops a third quick click from counting as another double click.
          this._mouseUpTime = 0;
          return;
        }
      }

      // Recording the time before scheduling lets the next click be measured against this one.
      this._mouseUpTime = global::Utilities.AppGlobals.RealtimeSinceStartup();
      // The click is deferred through RootNode.GuiAction, so only the last action scheduled in a
      // frame runs.
      RootNode.GuiAction = this.TriggerClickAction;
    }

    /// <summary>
    /// Schedules the double click action.
    /// </summary>
    public void HandleDoubleClick()
    {
      if (!this.IsClickable())
      {
        return;
      }

      RootNode.GuiAction = this.TriggerDoubleClickAction;
    }

    /// <summary>
    /// Creates instance of Button.
    /// </summary>
    /// <param name="state">State to check the button action.</param>
    /// <param name="xmlNode">XML node to read preference.</param>
    /// <returns>Newly built self instance.</returns>
    public static Control CreateFromXml(State state, XmlNode xmlNode)
    {
      if (xmlNode == null || xmlNode.Name != "mx:Button")
      {
        return null;
      }

      return new Button(state, xmlNode);
    }

    /// <summary>
    /// Draws the text with an outline.
    /// </summary>
    /// <param name="style">Style of the button text.</param>
    protected void DrawOutline(GUIStyle style)
    {
      if (!this.HasOutline)
      {
        return;
      }

      // The style is rebuilt on every draw from the given style, with backgrounds removed so only
      // text is drawn.
      this.OutlineStyle = new GUIStyle(style);
      this.OutlineStyle.normal.textColor = this.OutlineColor;
      this.OutlineStyle.normal.background = null;
      this.OutlineStyle.hover.background = null;
      this.OutlineStyle.active.background = null;
      Rect r = new Rect(this.Bounds);

      // Eight copies are drawn at one-pixel offsets around the bounds in outline color, then the
      // text is drawn at the original position in its normal color on top.
      r.x -= 1;
      GUI.Label(r, this.Text, this.OutlineStyle);

      r.y -= 1;
      GUI.Label(r, this.Text, this.OutlineStyle);

      r.x += 1;
      GUI.Label(r, this.Text, this.OutlineStyle);

      r.x += 1;
      GUI.Label(r, this.Text, this.OutlineStyle);

      r.y += 1;
      GUI.Label(r, this.Text, this.OutlineStyle);

      r.y += 1;
      GUI.Label(r, this.Text, this.OutlineStyle);

      r.x -= 1;
      GUI.Label(r, this.Text, this.OutlineStyle);

      r.x -= 1;
      GUI.Label(r, this.Text, this.OutlineStyle);

      r.x += 1;
      r.y -= 1;
      this.OutlineStyle.normal.textColor = style.normal.textColor;
      GUI.Label(r, this.Text, this.OutlineStyle);
    }

    /// <summary>
    /// A method to distinguish whether the click event should be fired..
    /// </summary>
    /// <returns>True if the click event should be fired.</returns>
    public bool IsClickable()
    {
      // All conditions must hold; the global State flags block every button at once.
      return this.OnClick != null &&
        this.Enabled &&
        this.IsActive() &&
        !this.AdaptedState.IsDisabledByModalState &&
        !State.ButtonsDeactivated &&
        !State.ButtonsDisabled;
    }

    /// <summary>
    /// Draws the button and handles its click.
    /// </summary>
    protected virtual void DrawControl()
    {
      bool enabled = true;
      // A disabled button with a disabled style draws only that style and returns; without one it
      // still draws but without its tooltip.
      if (!this.Enabled || this.AdaptedState.IsDisabledByModalState || State.ButtonsDisabled)
      {
        if (this.DisabledStyle != null)
        {
          GUI.enabled = true;
          GUI.Box(this.Bounds, this.Text, this.DisabledStyle);
          return;
        }

        enabled = false;
      }
            
      if (this._mouseDisabled)
      {
        GUI.enabled = true;
        GUI.Label(this.Bounds, this.Text, this.Style);
        this.DrawOutline(this.Style);
        return;
      }

      // The global flag also greys out the IMGUI button itself.
      GUI.enabled = GUI.enabled && !State.ButtonsDisabled;
      GUI.SetNextControlName(this.Id);
      bool result = !this.AutoRepeat ?
        GUI.Button(this.Bounds, new GUIContent(this.Text, !enabled ? string.Empty : this.GetToolTip()), this.Adapt(this.Style)) :
        GUI.RepeatButton(this.Bounds, new GUIContent(this.Text, !enabled ? string.Empty : this.GetToolTip()), this.Adapt(this.Style));
      // ClickEnabled drops the click after the button was drawn, so the button still looks and
      // behaves pressable.
      result &= this.ClickEnabled;
      this.DrawOutline(this.Style);

      // With ButtonsDeactivated the press is ignored and no sound plays.
      if (result && !State.ButtonsDeactivated)
      {
        this.HandleClick();
        if (!string.IsNullOrEmpty(this.ClickSoundName))
        {
          // The sound plays only if a scene object with this name has an AudioSource with a clip.
          GameObject soundObject = GameObject.Find(this.ClickSoundName);
          if (soundObject != null)
          {
            if (soundObject.GetComponent<AudioSource>() != null)
            {
              if (soundObject.GetComponent<AudioSource>().clip != null)
              {
                soundObject.GetComponent<AudioSource>().PlayOneShot(soundObject.GetComponent<AudioSource>().clip);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Sets the given texture as background of all button states.
    /// </summary>
    /// <param name="texture">Texture to show.</param>
    public virtual void SetBackground(Texture2D texture)
    {
      this.Style.normal.background = texture;
      this.Style.hover.background = texture;
      this.Style.active.background = texture;
    }

    /// <summary>
    /// Loads and applies the textures of all button states.
    /// </summary>
    /// <param name="textureName">Prefix type of the texture to apply.</param>
    /// <param name="extension">Suffix type of the texture to apply.</param>
    public virtual void SetTextures(string textureName, string extension)
    {
      string textureNames = textureName + extension;
      // The same name pair is not reloaded; the first call always loads because the stored name
      // starts empty.
      if (this.loadedTextureNames.Equals(textureNames))
      {
        return;
      }
      
      this.loadedTextureNames = textureNames;
      
      string texturePath = "Textures/";
      // Builds names like "Textures/name.ext", "Textures/nameOver.ext", "Textures/nameDown.ext"
      // and "Textures/nameDisabled.ext".
      string normal = texturePath + textureName + "." + extension;
      string onNormal = texturePath + textureName + "Over." + extension;
      string active = texturePath + textureName + "Down." + extension;
      string onDisabled = texturePath + textureName + "Disabled." + extension;
      Texture2D normalTexture = GuiHelper.GetTextureImage(this.AdaptedState, normal, true);
      Texture2D onNormalTexture = GuiHelper.GetTextureImage(this.AdaptedState, onNormal, false);
      Texture2D activeTexture = GuiHelper.GetTextureImage(this.AdaptedState, active, true);                  
      Texture2D onDisabledTexture = GuiHelper.GetTextureImage(this.AdaptedState, onDisabled, false);
      this.Style.normal.background = normalTexture       ?? this.Style.normal.background;
      this.Style.hover.background = onNormalTexture      ?? normalTexture ?? this.Style.hover.background;
      this.Style.active.background = activeTexture       ?? normalTexture ?? this.Style.active.background;

      if (onDisabledTexture != null)
      {
        // A disabled style is created only when a disabled texture exists, so buttons without one
        // keep drawing normally when disabled.
        if (this.DisabledStyle == null)
        {
          this.DisabledStyle = new GUIStyle(this.Style);
        }

        this.DisabledStyle.normal.background = onDisabledTexture;
        this.DisabledStyle.hover.background = onDisabledTexture;       
      }
    }

    /// <summary>
    /// Invokes the double click action.
    /// </summary>
    private void TriggerDoubleClickAction()
    {
      this.OnDoubleClick(this);
    }

    /// <summary>
    /// Invokes the click action.
    /// </summary>
    private void TriggerClickAction()
    {
      this.OnClick(this);
    }
  }
}
