// Stand-in for the Unity engine's Debug log: messages go to Application.logMessageReceived, a kept list and, when echoing, the console.
using System;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>
        /// Always true in this stub, unlike Unity, which gives false in a player build that is not
        /// a development build.
        /// </summary>
        public static bool isDebugBuild => true;

        internal static void Write(LogType type, object message, Exception e = null)
        {
            string text = e != null ? e.GetType().Name + ": " + e.Message : message?.ToString() ?? "Null";
            string stack = e?.ToString() ?? "";
            Stubs.Log.Add(type, text, stack);
        }

        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogWarningFormat(Object context, string format, params object[] args) => LogWarningFormat(format, args);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogException(Exception exception) => Write(LogType.Exception, null, exception);
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, null, exception);
        /// <summary>
        /// Draws nothing in this stub, unlike Unity, which draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f, bool depthTest = true) { }

        public static void Assert(bool condition, object message = null)
        {
            if (!condition) Write(LogType.Assert, message ?? "Assertion failed");
        }
    }
}
