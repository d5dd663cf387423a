// The engine stand-in (UnityEngine): not the engine; only what src calls.
using System;

namespace UnityEngine
{
    /// <summary>The log: each line goes to EngineHost.Log (and to stdout when EngineHost.EchoLog is set).</summary>
    public static class Debug
    {
        public static void Log(object message)
        {
            EngineHost.AddLog(message == null ? "Null" : message.ToString());
        }

        public static void Log(object message, Object context)
        {
            Log(message);
        }

        public static void LogWarning(object message)
        {
            EngineHost.AddLog("Warning: " + message);
        }

        public static void LogWarning(object message, Object context)
        {
            LogWarning(message);
        }

        public static void LogError(object message)
        {
            EngineHost.AddLog("Error: " + message);
        }

        public static void LogError(object message, Object context)
        {
            LogError(message);
        }

        public static void LogException(Exception exception)
        {
            EngineHost.AddLog("Exception: " + exception);
        }
    }
}
