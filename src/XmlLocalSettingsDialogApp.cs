/// <summary>
/// The local settings document (data/Resources/XmlLocalSettingsDialogApp.xml): debug switches, the
/// bundles to fail on purpose, and the application settings.
/// </summary>
public class XmlLocalSettingsDialogApp
{
    public XmlLocalSettingsApp Settings;

    public bool GsGuiDebugBorder;

    public bool GsGuiDebugText;

    public bool GsGuiHide;

    public bool GsHudDebugBorder;

    /// <summary>
    /// Bundle names (separated by any non-word character) whose loading fails.
    /// </summary>
    public string GsSimulateInvalidBundles;
}
