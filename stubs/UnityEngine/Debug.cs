// Stand-in for the Unity engine (UnityEngine), not the real engine: Debug (console output; errors to stderr).
using System;

namespace UnityEngine
{
    public sealed class Debug
    {
        /// <summary>kind: null for a plain log (stdout), "Warning" (stdout), else an error kind (stderr).</summary>
        static void Write(string kind, string message, string stackTrace)
        {
            if (!Engine.LogToConsole) return;
            if (kind == null)
            {
                Console.Out.WriteLine(message);
            }
            else if (kind == "Warning")
            {
                Console.Out.WriteLine("Warning: " + message);
            }
            else
            {
                Console.Error.WriteLine(kind + ": " + message);
                if (!string.IsNullOrEmpty(stackTrace)) Console.Error.WriteLine(stackTrace);
            }
        }

        static string Text(object message) { return message == null ? "Null" : message.ToString(); }

        public static void Log(object message) { Write(null, Text(message), null); }
        /// <summary>
        /// The context object is ignored in this stub, as in every overload here, unlike Unity,
        /// where the logged message is linked to that object in the editor console.
        /// </summary>
        public static void Log(object message, Object context) { Write(null, Text(message), null); }
        public static void LogWarning(object message) { Write("Warning", Text(message), null); }
        public static void LogWarning(object message, Object context) { Write("Warning", Text(message), null); }
        public static void LogError(object message) { Write("Error", Text(message), null); }
        public static void LogError(object message, Object context) { Write("Error", Text(message), null); }
        public static void LogException(Exception exception) { LogException(exception, null); }

        public static void LogException(Exception exception, Object context)
        {
            Write("Exception", exception.GetType().Name + ": " + exception.Message, exception.StackTrace);
        }

        /// <summary>Scene-view lines are not drawn.</summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
    }
}
