// Stand-in for Unity's Debug: logs to the console (and to Application.logMessageReceived); drawing calls do nothing.
using System;

namespace UnityEngine {
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static partial class Debug {
        static readonly object s_lock = new object();
        /// <summary>
        /// Always true in this stub, unlike Unity, where it is false in release builds.
        /// </summary>
        public static bool isDebugBuild => true;

        public static void Log(object message) { Write(LogType.Log, message, null); }
        public static void Log(object message, Object context) { Write(LogType.Log, message, context); }
        public static void LogWarning(object message) { Write(LogType.Warning, message, null); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message, context); }
        public static void LogError(object message) { Write(LogType.Error, message, null); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message, context); }
        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args), null); }
        public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args), null); }
        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args), null); }
        public static void LogException(Exception exception) { LogException(exception, null); }
        public static void LogException(Exception exception, Object context) {
            lock (s_lock) EngineHost.LoggedExceptions.Add(exception);
            Write(LogType.Exception, exception, context);
        }
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed", null); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message, null); }
        public static void Assert(bool condition, object message, Object context) { if (!condition) Write(LogType.Assert, message, context); }

        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        public static void Break() { }

        static void Write(LogType type, object message, Object context) {
            string text = message is Exception e ? e.ToString() : (message?.ToString() ?? "Null");
            lock (s_lock) {   // Unity lets any thread log
                if (type != LogType.Log && type != LogType.Warning) EngineHost.LoggedErrors.Add(text);
                if (EngineHost.LogToConsole) {
                    string prefix = type == LogType.Log ? "" : "[" + type + "] ";
                    (type == LogType.Log ? Console.Out : Console.Error).WriteLine(prefix + text);
                }
            }
            // Listeners run on whichever thread logged, unlike Unity's logMessageReceived, which
            // is raised on the main thread only.
            Application.RaiseLog(text, message is Exception ex ? ex.StackTrace ?? "" : "", type);
        }
    }
}
