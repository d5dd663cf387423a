// The engine stand-in (UnityEngine): not the engine; only what src calls.
namespace UnityEngine
{
    /// <summary>Game time: each frame is 1/30 s, scaled by timeScale; the host advances it.</summary>
    public static class Time
    {
        internal const float FrameStep = 1f / 30f;
        private static float scale = 1f;

        public static float deltaTime { get; internal set; }

        public static float unscaledDeltaTime { get; internal set; }

        public static float time { get; internal set; }

        public static float unscaledTime { get; internal set; }

        /// <summary>Frames × 1/30 s since the host started the world (the stand-in has no wall clock of its own).</summary>
        public static float realtimeSinceStartup
        {
            get { return unscaledTime; }
        }

        public static int frameCount { get; internal set; }

        public static float timeScale
        {
            get { return scale; }
            set { scale = value < 0f ? 0f : value; }
        }

        internal static void Reset()
        {
            scale = 1f;
            deltaTime = 0f;
            unscaledDeltaTime = 0f;
            time = 0f;
            unscaledTime = 0f;
            frameCount = 0;
        }

        internal static void Advance()
        {
            frameCount++;
            unscaledDeltaTime = FrameStep;
            deltaTime = FrameStep * scale;
            unscaledTime += FrameStep;
            time += deltaTime;
        }
    }
}
