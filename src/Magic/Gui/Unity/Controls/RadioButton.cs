/*
 * Makes a button behave as a radio button that is read from an "mx:RadioButton" XML node. Buttons
 * that share a group name under the same layout root exclude each other: selecting one walks the
 * control tree and clears the rest. Whether a button stands alone is worked out again on every
 * font and layout pass. Drawing swaps in a separate selected style. A click can hand its handler
 * to the root node as a deferred GuiAction rather than calling it at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace Magic.Gui.Unity.Controls {

  public class RadioButton : Button {

    public string GroupName;

    /// <summary>
    /// This flag is recomputed in ApplyStyleFont. Until that has run it stays false, so a grouped
    /// button behaves as grouped.
    /// </summary>
    public bool IsSoleInGroup;
    private bool selected;
    /// <summary>
    /// This style is built in ReadAttributes or SetTextures. It is used in place of Style whenever
    /// the button is selected.
    /// </summary>
    private UnityEngine.GUIStyle selectedStyle;

    /// <summary>
    /// This constructor is private, so XML-based creation goes through CreateFromXml.
    /// </summary>
    private RadioButton(State state, XmlNode node) : base(state, node) {

    }
    public RadioButton(RadioButton other) : base(other) { }

    public bool Selected {
      get {
        return selected;
      }
      set {
        // The equality guard stops recursion. DeselectOthers sets other buttons to false, and a
        // change to false never triggers another walk.
        if (selected != value) {
          selected = value;
          if (selected && !IsSoleInGroup) {
            // Turning one button on walks the tree from the layout root (RootParent) and clears
            // every other selected button in the same group.
            this.DeselectOthers(this.RootParent);
          }
        }
      }
    }

    public override void ReadAttributes() {
      base.ReadAttributes();
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "groupName", out GroupName, string.Empty);
      // The XML value is written to the backing field rather than the property. Loading a
      // preselected button therefore does not clear the others in its group.
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "selected", out selected, false);
      string selectedSkin;
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "selectedSkin", out selectedSkin, string.Empty);
      string selectedColor;
      GuiReader.AssignIfHasAttribute(this.XmlNodeReferenced, "selectedColor", out selectedColor, string.Empty);
      Texture2D selectedTexture = GuiHelper.GetTextureImage(this.AdaptedState, selectedSkin, true);
      // The selected look starts as a copy of Style, with the active background used for both
      // normal and hover. A pressed-looking skin stays shown while the button is selected.
      GUIStyle style = new GUIStyle(this.Style);
      style.normal.background = this.Style.active.background;
      style.hover.background = this.Style.active.background;
      this.selectedStyle = style;
      if (selectedTexture != null) {
        this.selectedStyle.normal.background = selectedTexture;
        this.selectedStyle.hover.background = selectedTexture;
        // The text colour override is applied only when a selected skin texture was found. Without
        // a texture, selectedColor is ignored.
        if (!string.IsNullOrEmpty(selectedColor)) {
          Color color = GuiHelper.ConvertHexTo(selectedColor);
          this.selectedStyle.hover.textColor = color;
          this.selectedStyle.normal.textColor = color;
        }
      }
    }

    public override void ReloadStyle() {
      base.ReloadStyle();
      // The font size is synced after the base reload so that the selected style scales together
      // with the normal one.
      this.selectedStyle.fontSize = this.Style.fontSize;
    }

    protected override void DrawControl() {
      bool enabled = true;
      // A disabled button that has a DisabledStyle draws as a static box and skips click handling.
      // Without one it carries on, but with its tooltip blanked.
      if (!this.Enabled || this.AdaptedState.IsDisabledByModalState || State.ButtonsDisabled) {
        if (this.DisabledStyle != null) {
          UnityEngine.GUI.enabled = true;
          UnityEngine.GUI.Box(this.Bounds, this.Text, this.DisabledStyle);
          return;
        }
        enabled = false;
      }
      // When the mouse is disabled, the button draws as a label only and cannot be clicked or
      // toggled.
      if (this._mouseDisabled) {
        UnityEngine.GUI.enabled = true;
        UnityEngine.GUI.Label(this.Bounds, this.Text, this.Style);
        this.DrawOutline(this.Style);
        return;
      }
      UnityEngine.GUI.enabled = UnityEngine.GUI.enabled && !State.ButtonsDisabled;
      UnityEngine.GUI.SetNextControlName(this.Id);
      bool clicked = UnityEngine.GUI.Button(this.Bounds, new UnityEngine.GUIContent(this.Text, !enabled ? string.Empty : this.GetToolTip()), !Selected ? this.Adapt(this.Style) : this.selectedStyle);
      this.DrawOutline(this.Style);
      if (clicked && !State.ButtonsDeactivated) {
        // A click only toggles an unselected button or a sole one; clicking an already selected
        // group member does nothing unless the pointer is held on it while an action is pending.
        bool toggle = (clicked && !Selected) || IsSoleInGroup;
        if (toggle || RootNode.GuiAction != null && this.IsClicked) {
          Selected = !Selected;
          if (this.OnClick != null) {
            // The handler is not run inside OnGUI. It is queued on the root node as GuiAction,
            // which the root node runs later.
            RootNode.GuiAction = new System.Action(this.InvokeClick);
          }
          if (!string.IsNullOrEmpty(this.ClickSoundName)) {
            GameObject soundObject = GameObject.Find(this.ClickSoundName);
            if (soundObject != null && soundObject.GetComponent<AudioSource>() != null && soundObject.GetComponent<AudioSource>().clip != null) {
              soundObject.GetComponent<AudioSource>().PlayOneShot(soundObject.GetComponent<AudioSource>().clip);
            }
          }
        }
      }
    }

    protected override void ApplyStyleFont(int width, int height, bool rescale) {
      base.ApplyStyleFont(width, height, rescale);
      // Group membership is settled at layout time: an empty group name, or no other button with
      // the same name under the layout root, makes this button sole.
      IsSoleInGroup = string.IsNullOrEmpty(GroupName) || !this.HasGroupMember(this, this.RootParent);
    }

    public override void SetTextures(string name, string extension) {
      base.SetTextures(name, extension);
      this.selectedStyle = new GUIStyle(this.Style);
      string folder = "Textures/";
      string path = folder + name + "Selected." + extension;
      Texture2D selectedTexture = GuiHelper.GetTextureImage(this.AdaptedState, path, false);
      // If no "<name>Selected.<extension>" texture exists under Textures/, the active background
      // is used instead. For example, name "tab" and extension "png" look up
      // "Textures/tabSelected.png".
      this.selectedStyle.normal.background = selectedTexture ?? this.Style.active.background;
      this.selectedStyle.hover.background = selectedTexture ?? this.Style.active.background;
    }

    public override string ToString() {
      return base.ToString() + " groupName " + GroupName;
    }

    public static Control CreateFromXml(State state, XmlNode node) {
      // Any node that is null or named other than "mx:RadioButton" yields null, so the caller can
      // try another control factory.
      return node == null || !(node.Name == "mx:RadioButton") ? null : new RadioButton(state, node);
    }

    private bool HasGroupMember(RadioButton anchor, Control control) {
      RadioButton radioButton;
      // The search is depth-first and returns true at the first other RadioButton with an equal
      // GroupName. For example, two buttons named "size" under different panels of the same root
      // count as one group.
      return (radioButton = control as RadioButton) != null && (radioButton != anchor && radioButton.GroupName == anchor.GroupName) || control.GetSubviews().Any(child => this.HasGroupMember(anchor, child));
    }

    private void DeselectOthers(Control parent) {
      // Sole or ungrouped buttons skip the walk entirely.
      if (parent != null && !string.IsNullOrEmpty(GroupName) && !IsSoleInGroup) {
        foreach (Control child in parent.GetSubviews()) {
          RadioButton radioButton = child as RadioButton;
          if (radioButton != null && radioButton != this && (radioButton.Selected && radioButton.GroupName == GroupName)) {
            radioButton.Selected = false;
          }
          // The walk recurses into every child, not only into radio buttons, so group members
          // nested in containers at any depth are reached.
          this.DeselectOthers(child);
        }
      }
    }

    private void InvokeClick() {
      this.OnClick.Invoke(this);
    }
  }

}
