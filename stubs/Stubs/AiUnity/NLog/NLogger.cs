// Replacement for AiUnity.NLog.Core.NLogger (headless): a named logger that hands every message on to the
// NLog package's logger of the same name, so NLog's rules, targets and layouts decide where it goes.
using System;
using NLogLevel = NLog.LogLevel;

namespace AiUnity.NLog.Core
{
    public partial class NLogger
    {
        readonly global::NLog.Logger logger;

        internal NLogger(global::NLog.Logger logger)
        {
            this.logger = logger;
        }

        public bool IsDebugEnabled => logger.IsDebugEnabled;
        public bool IsInfoEnabled => logger.IsInfoEnabled;

        public void Debug(string message) => Write(NLogLevel.Debug, null, message, null);
        public void Debug(string message, params object[] args) => Write(NLogLevel.Debug, null, message, args);

        public void Info(string message) => Write(NLogLevel.Info, null, message, null);
        public void Info(string message, params object[] args) => Write(NLogLevel.Info, null, message, args);

        public void Warn(string message) => Write(NLogLevel.Warn, null, message, null);
        public void Warn(Exception exception, string message) => Write(NLogLevel.Warn, exception, message, null);

        public void Error(string message) => Write(NLogLevel.Error, null, message, null);
        public void Error(string message, Exception exception) => Write(NLogLevel.Error, exception, message, null);
        public void Error(Exception exception, string message) => Write(NLogLevel.Error, exception, message, null);

        public void Fatal(Exception exception, string message) => Write(NLogLevel.Fatal, exception, message, null);

        void Write(NLogLevel level, Exception exception, string message, object[] args)
        {
            if (!logger.IsEnabled(level))
                return;
            if (args != null && args.Length == 0)
                args = null;
            var logEvent = new global::NLog.LogEventInfo(level, logger.Name, null, message, args, exception);
            // Handing on our own type lets NLog skip this class when it works out the call site.
            logger.Log(typeof(NLogger), logEvent);
        }
    }
}
