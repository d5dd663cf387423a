// The engine stand-in (UnityEngine): not the engine; only what src calls.
namespace UnityEngine
{
    /// <summary>The screen's size, set by the host.</summary>
    public static class Screen
    {
        public static int width { get; internal set; }

        public static int height { get; internal set; }

        public static ScreenOrientation orientation { get; set; }
    }

    public enum ScreenOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5,
    }
}
