// Replacement for AiUnity.Common.Log (headless): the log levels as flags, as AiUnity's targets test them.
namespace AiUnity.Common.Log
{
    [System.Flags]
    public enum LogLevels
    {
        Trace = 1,
        Debug = 2,
        Info = 4,
        Warn = 8,
        Error = 16,
        Assert = 32,
        Fatal = 64,
    }
}
