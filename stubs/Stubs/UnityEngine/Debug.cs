// Stand-in for UnityEngine's Debug (headless): writes log lines to standard error and hands them to
// Application.logMessageReceived, as Unity's console does.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static partial class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null", "");
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null", "");
        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null", "");
        public static void LogException(Exception exception) => Write(LogType.Exception, exception?.GetType().Name + ": " + exception?.Message, exception?.StackTrace ?? "");

        /// <summary>Pauses the editor in Unity; there is no editor here, so it only logs.</summary>
        public static void Break() => Write(LogType.Log, "Debug.Break()", "");

        static void Write(LogType type, string message, string stackTrace)
        {
            string prefix = type == LogType.Log ? "" : type + ": ";
            Console.Error.WriteLine(prefix + message + (stackTrace.Length > 0 ? Environment.NewLine + stackTrace : ""));
            Application.RaiseLogMessage(message, stackTrace, type);
        }
    }
}
