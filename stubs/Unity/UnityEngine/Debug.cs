// Stand-in for UnityEngine.Debug (engine core): log messages go to the console (warnings and errors to
// standard error); the Draw calls draw nothing.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        static readonly object s_Lock = new object();

        static void Write(string level, object message, Object context)
        {
            string text = message?.ToString() ?? "Null";
            // Unlike Unity, which uses the context only to point at the object, this stub adds the
            // context's name to the printed line.
            string line = context is null ? $"[{level}] {text}" : $"[{level}] {text} ({context.name})";
            lock (s_Lock)
            {
                if (level == "Log") Console.Out.WriteLine(line);
                else Console.Error.WriteLine(line);
            }
        }

        public static void Log(object message) => Write("Log", message, null);
        public static void Log(object message, Object context) => Write("Log", message, context);
        public static void LogWarning(object message) => Write("Warning", message, null);
        public static void LogWarning(object message, Object context) => Write("Warning", message, context);
        public static void LogError(object message) => Write("Error", message, null);
        public static void LogError(object message, Object context) => Write("Error", message, context);
        public static void LogException(Exception exception) => Write("Exception", exception, null);
        public static void LogException(Exception exception, Object context) => Write("Exception", exception, context);

        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
    }
}
