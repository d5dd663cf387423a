namespace Magic.Gui.Unity.Controls
{
  using global::Magic.Gui.Unity.Controls;
  using global::Magic.Gui.Unity.Reader;
  using System;
  using System.Collections.Generic;
  using System.Text.RegularExpressions;
  using System.Xml;
  using UnityEngine;
  
  /// <summary>
  /// TextInput.
  /// </summary>
  public class TextInput : TextControl
  {
    /// <summary>
    /// Mask characters shown in place of a password.
    /// </summary>
    private static string PasswordMask = "***************************************";

    /// <summary>
    /// Callback to invoke when editing has ended and the input lost keyboard focus.
    /// </summary>
    public Action<TextInput> OnEditEnded;

    /// <summary>
    /// Callback to invoke when focus event was occured.
    /// </summary>
    public Action<bool> OnFocusChanged;

    /// <summary>
    /// Name of the constraint used to filter typed characters.
    /// </summary>
    public string ConstraintType;

    /// <summary>
    /// True if the text is displayed as a password.
    /// </summary>
    public bool IsPassword;

    /// <summary>
    /// Maximum characters to check the input result.
    /// </summary>
    public int MaxChars;

    /// <summary>
    /// Minimum characters to check the input result.
    /// </summary>
    public int MinChars;

    /// <summary>
    /// Button triggered by the enter key.
    /// </summary>
    private Button _enterButton;

    /// <summary>
    /// Id of the button triggered by the enter key.
    /// </summary>
    private string _enterButtonId;

    /// <summary>
    /// Cursor color used while drawing the field.
    /// </summary>
    private Color? _cursorColor;

    /// <summary>
    /// Keyboard control id that had focus while the text was changed.
    /// </summary>
    private int? _guiFocusId;

    /// <summary>
    /// Keyboard control id used for key events.
    /// </summary>
    private int _keyboardControlId;

    /// <summary>
    /// Cursor position to restore when focus is requested.
    /// </summary>
    private int _cursorIndex;

    /// <summary>
    /// Selection position to restore when focus is requested.
    /// </summary>
    private int _selectIndex;

    /// <summary>
    /// True if focus should be given to the field on next draw.
    /// </summary>
    private bool _setFocus;

    /// <summary>
    /// Selection color used while drawing the field.
    /// </summary>
    private Color? _selectionColor;

    /// <summary>
    /// Text color used while the input is disabled.
    /// </summary>
    private Color _disabledTextColor;

    /// <summary>
    /// True while the field has focus.
    /// </summary>
    private bool _hasFocus;

    /// <summary>
    /// Text editor of the focused field.
    /// </summary>
    private TextEditor _textEditor;

    /// <summary>
    /// Text returned by the text field on last draw.
    /// </summary>
    private string _fieldText;

    /// <summary>
    /// Initializes a new instance of the <see cref="TextInput"/> class.
    /// </summary>
    /// <param name="state">State to check the input result.</param>
    /// <param name="xmlNodeReferenced">XML data to read.</param>
    private TextInput(State state, XmlNode xmlNodeReferenced)
      : base(state, xmlNodeReferenced, "textfield")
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
    public TextInput(TextInput referencedObject)
      : base(referencedObject)
    {
    }

    /// <summary>
    /// Gets the text color used while the input is disabled.
    /// </summary>
    /// <returns>Color of the text.</returns>
    public Color GetDisabledColor()
    {
      return this._disabledTextColor;
    }
    
    /// <summary>
    /// Enables or disables the input and applies the matching text color.
    /// </summary>
    /// <param name="isEnabled">True to enable the input.</param>
    public override void SetEnabled(bool isEnabled)
    {
      base.SetEnabled(isEnabled);
      // Disabled fields use the color from GetDisabledColor, which is disabledColor when given.
      this.TextColor(!isEnabled ? this.GetDisabledColor() : this.EnabledTextColor);
    }

    /// <summary>
    /// Gets whether the control is focusable.
    /// </summary>
    /// <returns>Always false.</returns>
    protected override bool IsFocusable()
    {
      return false;
    }

    /// <summary>
    /// Requests keyboard focus for the field on next draw.
    /// </summary>
    protected override void RequestFocus()
    {
      base.RequestFocus();
      this._setFocus = true;
    }

    /// <summary>
    /// Informs the text editor that focus was lost.
    /// </summary>
    protected override void OnFocusLost()
    {
      base.OnFocusLost();
      if (this._textEditor != null)
      {
        this._textEditor.OnLostFocus();
      }
    }

    /// <summary>
    /// Reads the attributes of the XML declaration.
    /// </summary>
    public override void ReadAttributes()
    {
      base.ReadAttributes();

      if (this.XmlNodeReferenced == null)
      {
        return;
      }
      
      // The id is taken while attributes are read and later used to query key events for this
      // field.
      this._keyboardControlId = GUIUtility.GetControlID(FocusType.Keyboard);
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "displayAsPassword", out this.IsPassword, false);
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "enterState", out this._enterButtonId, string.Empty);
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "minChars", out this.MinChars, 0);
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "maxChars", out this.MaxChars, int.MaxValue);
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "constrain", out this.ConstraintType, string.Empty);

      //// Colors      
      string selectedColor;
      string cursorColor;
      string selectionColor;
      string disabledColor;
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "selectedColor", out selectedColor, string.Empty);
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "cursorColor", out cursorColor, string.Empty);
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "selectionColor", out selectionColor, string.Empty);
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "disabledColor", out disabledColor, string.Empty);

      // Any anchor is moved to the vertical middle and keeps its side: left, center or right.
      this.Style.alignment = (int)this.Style.alignment % 3 == 0 ? TextAnchor.MiddleLeft :
        (int)this.Style.alignment % 3 == 1 ? TextAnchor.MiddleCenter : TextAnchor.MiddleRight;

      //// Padding
      float? paddingLeft;
      float? paddingRight;     
      if (!string.IsNullOrEmpty(selectedColor))
      {
        this.Style.onNormal.textColor = this.Style.focused.textColor = this.Style.hover.textColor = GuiHelper.ConvertHexTo(selectedColor);
      }

      if (!string.IsNullOrEmpty(cursorColor))
      {
        this._cursorColor = GuiHelper.ConvertHexTo(cursorColor);
      }

      if (!string.IsNullOrEmpty(selectionColor))
      {
        this._selectionColor = GuiHelper.ConvertHexTo(selectionColor);
      }

      // The disabled color defaults to the current text color and is replaced only if
      // disabledColor is given.
      this._disabledTextColor = this.GetTextColor();
      if (!string.IsNullOrEmpty(disabledColor))
      {
        this._disabledTextColor = GuiHelper.ConvertHexTo(disabledColor);
      }

      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "paddingLeft", out paddingLeft);
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "paddingRight", out paddingRight);
      this.Style.padding.left = (int)(!paddingLeft.HasValue ? this.Style.padding.left : paddingLeft.Value);
      this.Style.padding.right = (int)(!paddingRight.HasValue ? this.Style.padding.right : paddingRight.Value);

      ////// Check textures, analyse the headers...
      Dictionary<string, string> borderOffsets = new Dictionary<string, string>();
      string border;
      string focus;
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "borderSkin", out border, string.Empty);
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "focusSkin", out focus, string.Empty);
      Texture2D borderTexture = GuiHelper.GetTextureImage(this.AdaptedState, border, borderOffsets, true);
      Texture2D focusSkin = GuiHelper.GetTextureImage(this.AdaptedState, focus, borderOffsets, true);
      this.Style.normal.background = borderTexture     ?? this.Style.normal.background;
      this.Style.hover.background = focusSkin           ?? this.Style.hover.background;
      this.Style.focused.background = focusSkin         ?? this.Style.focused.background;
      this.Style.onNormal.background = focusSkin        ?? this.Style.onNormal.background;
      if (borderTexture != null)
      {
        GuiHelper.GetBorder(borderOffsets, borderTexture, this.Style.border);
      }
      // Applies a default size of 160 by 22 where the XML gives none.
      this.SetNewRect(160, 22);
    }

    /// <summary>
    /// Removes the last typed character if the constraint does not allow it.
    /// </summary>
    private void CheckConstrainTypingText()
    {
      if (string.IsNullOrEmpty(this.Text))
      {
        return;
      }

      // Only the last character is checked for the nickname, email and zip constraints, so text
      // pasted in one step is judged by its final character alone.
      char lastTypedChar = this.Text[this.Text.Length - 1];
      if (this.ConstraintType == "digits")
      {
        // Digits mode instead strips every non-digit from the whole text.
        this.Text = Regex.Replace(this.Text, "\\D", string.Empty);
      }
      else if (this.ConstraintType == "nickname")
      {
        bool isAllowed =
          (lastTypedChar >= '0' && lastTypedChar <= '9') ||
          (lastTypedChar >= 'a' && lastTypedChar <= 'z') ||
          (lastTypedChar >= 'A' && lastTypedChar <= 'Z') ||
          lastTypedChar == '_';
        if (!isAllowed)
        {
          this.Text = this.Text.Substring(0, this.Text.Length - 1);
        }
      }
      else if (this.ConstraintType == "email")
      {
        bool isAllowed =
          (lastTypedChar >= '0' && lastTypedChar <= '9') ||
          (lastTypedChar >= 'a' && lastTypedChar <= 'z') ||
          (lastTypedChar >= 'A' && lastTypedChar <= 'Z') ||
          lastTypedChar == '-' ||
          lastTypedChar == '_' ||
          lastTypedChar == '@' ||
          lastTypedChar == '.';

        if (!isAllowed)
        {
          this.Text = this.Text.Substring(0, this.Text.Length - 1);
        }
      }
      else if (this.ConstraintType == "zip")
      {
        bool isAllowed =
                  (lastTypedChar >= '0' && lastTypedChar <= '9') ||
                  (lastTypedChar >= 'a' && lastTypedChar <= 'z') ||
                  (lastTypedChar >= 'A' && lastTypedChar <= 'Z') ||
                  lastTypedChar == '-' ||
                  lastTypedChar == ' ';

        if (!isAllowed)
        {
          this.Text = this.Text.Substring(0, this.Text.Length - 1);
        }
      }
      else
      {
        // Without a known constraint, only line breaks are removed so the field stays single-line.
        this.Text = this.Text.Replace("\n", string.Empty);
      }
    }

    /// <summary>
    /// Invokes the click action of the enter button.
    /// </summary>
    private void TriggerEnterClick()
    {
      this._enterButton.OnClick(this._enterButton);
    }

    /// <summary>
    /// Applies the style and resolves the enter button from its id.
    /// </summary>
    /// <param name="width">Screen width.</param>
    /// <param name="height">Screen height.</param>
    /// <param name="rescale">True if the layout is scaled.</param>
    protected override void ApplyStyleFont(int width, int height, bool rescale)
    {
      base.ApplyStyleFont(width, height, rescale);

      //// Assign the reference of another programmed element
      if (this._enterButton == null && !string.IsNullOrEmpty(this._enterButtonId))
      {
        this._enterButton = this.RootParent.GetControlById<Button>(this._enterButtonId);
        if (this._enterButton == null)
        {
          global::Utilities.AppGlobals.LogErrorCategory(LogCat.GUI, string.Format("Failed to set '{0}' as button enter for input '{1}'", this._enterButtonId, this.Id), null);
        }

        this._enterButtonId = string.Empty;
      }
    }

    /// <summary>
    /// A string representation of Control.
    /// </summary>
    /// <returns>Human readable class description.</returns>
    public override string ToString()
    {
      // _enterButtonId is emptied once the button is resolved, so the enter part appears only
      // before that.
      return base.ToString() + " password " + 
        this.IsPassword.ToString().ToLower() + 
        (this._enterButtonId.Length == 0 ? string.Empty : " enter " + this._enterButtonId);
    }

    /// <summary>
    /// Set the text returned by the field.
    /// </summary>
    /// <param name="text">String result of typed text.</param>
    public void SetText(string text)
    {
      this._fieldText = text;
    }

    /// <summary>
    /// Creates instance of TextInput.
    /// </summary>
    /// <param name="state">State to check the input result.</param>
    /// <param name="xmlNode">XML data to read.</param>
    /// <returns>Newly built self instance.</returns>
    public static Control CreateFromXml(State state, XmlNode xmlNode)
    {
      if (xmlNode == null || xmlNode.Name != "mx:TextInput")
      {
        return null;
      }

      return new TextInput(state, xmlNode);
    }

    /// <summary>
    /// Tests the validity of the result.
    /// </summary>
    /// <returns>True if the result is valid.</returns>
    public bool IsValidLength()
    {
      // Null text is never valid; both bounds are inclusive, e.g. MinChars 3 and MaxChars 8 accept
      // lengths 3 to 8.
      return this.Text != null &&
        this.Text.Length >= this.MinChars && 
        !(this.Text.Length > this.MaxChars);
    }

    /// <summary>
    /// Sets the button object for on-enter action.
    /// </summary>
    /// <param name="button">Button to set for on-enter action.</param>
    public void SetEnterButton(Button button)
    {
      // A null argument leaves the current enter button in place.
      if (button != null)
      {
        this._enterButton = button;
      }
    }

    /// <summary>
    /// Draws self on screen and main draw interface of TextInput.
    /// </summary>
    public override void Render()
    {
      base.Render();

      //// Mouse disabled?
      if (this._mouseDisabled || !this.Enabled || this.AdaptedState.IsDisabledByModalState)
      {
        GUI.enabled = true;
        GUI.Label(this.Bounds, this.GetShownText(this.IsPassword, this.Text), this.Style);
        return;
      }

      Color? cachedCursorColor = null;
      Color? cachedSelectionColor = null;
      if (this._cursorColor.HasValue || this._selectionColor.HasValue)
      {
        cachedCursorColor = State.FetchOrCreate<MagicApplication>().GuiSkin.settings.cursorColor;
        cachedSelectionColor = State.FetchOrCreate<MagicApplication>().GuiSkin.settings.selectionColor;
        GUI.skin.settings.cursorColor = this._cursorColor.HasValue ?
          this._cursorColor.Value : GUI.skin.settings.cursorColor;
        GUI.skin.settings.selectionColor = this._selectionColor.HasValue ?
          this._selectionColor.Value : GUI.skin.settings.selectionColor;
      }

      ////// Adjust the content      
      if (this.Text == null)
      {
        // GUI.TextField cannot take a null string, so an unset text is drawn as empty.
        this.Text = string.Empty;
      }

      GUI.SetNextControlName(this.Id);
      // The field returns the edited string every frame; comparing it with Text below is how a
      // change is detected, so Text must not be null here.
      this._fieldText = !this.IsPassword ? 
        GUI.TextField(this.Bounds, this.Text, this.Adapt(this.Style)) :
        GUI.PasswordField(this.Bounds, this.Text, '*', this.Adapt(this.Style));

      // Focus is applied after the field was drawn because FocusControl needs the named control,
      // and the editor state object is only reliable once the field owns keyboard focus.
      if (this._setFocus)
      {
        this._setFocus = false;
        GUI.FocusControl(this.Id);
        // The editor is kept so OnFocusLost can tell it that focus went away.
        this._textEditor = (TextEditor)GUIUtility.GetStateObject(typeof(TextEditor), GUIUtility.keyboardControl);
        this._textEditor.SelectNone();
        this._textEditor.pos = this._cursorIndex;
        this._textEditor.selectPos = this._selectIndex;
      }

      // Focus changes are reported only on transitions, not every frame the field stays focused or
      // unfocused.
      if (this.OnFocusChanged != null)
      {
        if (GUI.GetNameOfFocusedControl() == this.Id && !this._hasFocus)
        {
          this._hasFocus = true;
          this.OnFocusChanged(this._hasFocus);          
        }
        else if (GUI.GetNameOfFocusedControl() != this.Id && this._hasFocus)
        {
          this._hasFocus = false;
          this.OnFocusChanged(this._hasFocus);          
        }
      }

      if (this._fieldText != this.Text)
      {
        // Cursor and selection move to the end of the new text so that a later focus request
        // restores them there.
        this._cursorIndex = this._fieldText.Length;
        this._selectIndex = this._fieldText.Length;
        this.Text = this._fieldText;
        // Remembers the keyboard control that was focused when editing began; it stays set until
        // focus moves away and OnEditEnded fires.
        if (this._guiFocusId == null)
        {
          this._guiFocusId = GUIUtility.keyboardControl;
        }

        // The constraint runs before the length cut, so a removed character does not count against
        // MaxChars.
        this.CheckConstrainTypingText();

        //// there may have been restrictions
        if (this.Text != null && this.Text.Length > this.MaxChars)
        {
          this.Text = this.Text.Substring(0, this.MaxChars);
        }
      }
      else if (this._guiFocusId != null)
      {
        // Only reached while an edit is open and the text did not change this frame; edit end is
        // reported once, when keyboard focus leaves the remembered control.
        if (GUIUtility.keyboardControl != this._guiFocusId || this._guiFocusId == null)
        {
          this._guiFocusId = null;
          if (this.OnEditEnded != null)
          {
            this.OnEditEnded(this);
          }
        }
      }

      //// Reset parameters
      if (cachedCursorColor.HasValue && cachedSelectionColor.HasValue)
      {
        GUI.skin.settings.cursorColor = cachedCursorColor.Value;
        GUI.skin.settings.selectionColor = cachedSelectionColor.Value;
      }

      // Enter fires the linked button only if it is enabled, active (IsActive) and has a click
      // action.
      if (this._enterButton != null && this._enterButton.Enabled && this._enterButton.IsActive() &&
        this._enterButton.OnClick != null)
      {
        // Requires KeyUp of Return while this field still holds the focus recorded at edit start,
        // so Enter pressed in another field does not trigger it.
        if (GUIUtility.keyboardControl == this._guiFocusId &&
          this._guiFocusId != null && Event.current.type == EventType.KeyUp &&
          Event.current.keyCode == KeyCode.Return)
        {
          // The click is deferred through RootNode.GuiAction rather than invoked inside the draw
          // pass.
          RootNode.GuiAction = this.TriggerEnterClick;          
        }
      }

      if(this.HasKeyboardFocus())
      {
        Event e = Event.current;
        if (e != null)
        {
          EventType typeForControl = e.GetTypeForControl(this._keyboardControlId);
          // Up and Down key releases are consumed here so the field does not also react to them.
          if (typeForControl == EventType.KeyUp && (e.keyCode == KeyCode.UpArrow ||
            e.keyCode == KeyCode.DownArrow))
          {
            Event.current.Use();
            this.ExecuteArrowKeyOperation(e.keyCode);
          }
        }
      }
    }

    /// <summary>
    /// Gets the replacement text based on the attribute set.
    /// </summary>
    /// <param name="isPassword">TRUE to hide given string.</param>
    /// <param name="text">String to hide.</param>
    /// <returns>STRING after being converted.</returns>
    private string GetShownText(bool isPassword, string text)
    {
      // The mask has a fixed length, so a password longer than it shows at most that many
      // asterisks; a 5-character password shows five, an unset one none.
      return !isPassword ? text : PasswordMask.Substring(0, Math.Min(text == null ? 0 : text.Length, PasswordMask.Length));
    }
  }
}
