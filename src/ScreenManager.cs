using UnityEngine;

/// <summary>
/// The screen size the game draws at, in pixels.
/// </summary>
public static class ScreenManager
{
    public static int Width
    {
        get { return Screen.width; }
    }

    public static int Height
    {
        get { return Screen.height; }
    }

    /// <summary>
    /// The width the GUI draws at, in pixels (the IMGUI screens are not scaled).
    /// </summary>
    public static int WidthScaled
    {
        get { return Screen.width; }
    }
}
