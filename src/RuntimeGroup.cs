/// <summary>
/// The state of a runtime flag group (XmlLocalSettingsApp.GsRuntimeGroups): its flags forced on or
/// off; any other value leaves them as stored.
/// </summary>
public enum RuntimeGroup
{
    aFb = 1,
    aFC = 2
}
