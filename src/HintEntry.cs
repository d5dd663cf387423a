using Magic.Gui.Unity.Controls;
using Utilities;

/// <summary>
/// One tutorial hint of a menu bar state: its string key, the control it points at, and the hint
/// canvas cloned for it (null while it is not shown).
/// </summary>
public class HintEntry
{
	public string uiHintKey;

	public Control Target;

	public Control Canvas;

	/// <summary>
	/// Puts the translated hint into the labels of the canvas.
	/// </summary>
	/// <returns>True if a label changed.</returns>
	public bool UpdateLabel()
	{
		if (this.Canvas == null)
		{
			return false;
		}
		bool changed = false;
		string text = Localizer.Translate(this.uiHintKey);
		foreach (TextControl label in this.Canvas.GetAllControlsByType<TextControl>())
		{
			changed |= label.Text != text;
			label.Text = text;
		}
		return changed;
	}
}
