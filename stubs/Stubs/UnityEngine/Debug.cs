// Stand-in for UnityEngine's Debug (headless): writes log lines to standard error, as Unity's player log does.
using System;

namespace UnityEngine
{
    public static partial class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message?.ToString() ?? "Null");
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + (message?.ToString() ?? "Null"));
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + (message?.ToString() ?? "Null"));
        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);

        /// <summary>Pauses the editor in Unity; there is no editor here, so it only logs.</summary>
        public static void Break() => Log("Debug.Break()");
    }
}
