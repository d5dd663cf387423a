/// <summary>
/// Log categories; AppGlobals prefixes each log line with the category name.
/// </summary>
public enum LogCat
{
    DEFAULT,
    STREAMING,
    MENU,
    GUI,
    HUD,
    GAMEPLAY,
    PHYSICS
}
