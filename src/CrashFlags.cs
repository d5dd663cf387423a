/// <summary>
/// The runtime flags of the settings (XmlLocalSettingsApp.GsRuntimeFlags), by index.
/// </summary>
public enum CrashFlags
{
    aif,
    aiM,
    aiF,
    FEATURE_RACETEST
}
