// Replacement for AiUnity.NLog.Core.LogEventInfo (headless): a view of the NLog package's log event, as the
// project's targets and layout renderers read it.
using System;
using AiUnity.Common.Log;

namespace AiUnity.NLog.Core
{
    public partial class LogEventInfo
    {
        public LogEventInfo(global::NLog.LogEventInfo logEvent)
        {
            NLogEvent = logEvent ?? throw new ArgumentNullException(nameof(logEvent));
        }

        /// <summary>The NLog package's event behind this one.</summary>
        public global::NLog.LogEventInfo NLogEvent { get; }

        /// <summary>The message with its parameters filled in.</summary>
        public string Message => NLogEvent.FormattedMessage;

        public Exception Exception => NLogEvent.Exception;

        public LogLevels Level
        {
            get
            {
                switch (NLogEvent.Level.Ordinal)
                {
                    case 0: return LogLevels.Trace;
                    case 1: return LogLevels.Debug;
                    case 2: return LogLevels.Info;
                    case 3: return LogLevels.Warn;
                    case 4: return LogLevels.Error;
                    default: return LogLevels.Fatal;
                }
            }
        }
    }
}
