/// <summary>
/// Framework switches taken from the settings at start.
/// </summary>
public static class FrameworkConfig
{
    /// <summary>
    /// The first runtime flag (CrashFlags.aif), set by AppGlobals.InitCachedSettings.
    /// </summary>
    public static bool FirstRuntimeFlag;
}
