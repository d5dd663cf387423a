// The engine stand-in (UnityEngine): not the engine; only what src calls.
namespace UnityEngine
{
    /// <summary>The download cache; the stand-in downloads nothing, so it caches nothing.</summary>
    public static class Caching
    {
        /// <summary>Marks the cached copy of url at version as used; false: there is none.</summary>
        public static bool MarkAsUsed(string url, int version)
        {
            return false;
        }
    }
}
