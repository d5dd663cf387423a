/// <summary>
/// The application settings of the local settings document.
/// </summary>
public class XmlLocalSettingsApp
{
    public bool GsEnableUpdateManager;

    public bool[] GsRuntimeFlags;

    /// <summary>
    /// The state of each group (a RuntimeGroup value).
    /// </summary>
    public int[] GsRuntimeGroups;

    /// <summary>
    /// The group of each runtime flag, by flag index.
    /// </summary>
    public int[] RuntimeFlagsGroup;
}
