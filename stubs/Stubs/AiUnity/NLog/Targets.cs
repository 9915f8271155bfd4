// Replacement for AiUnity.NLog.Core.Targets (headless): the base classes of the project's targets. They are the
// NLog package's targets, so NLog's configuration creates them by their [Target] name, sets their parameters
// and sends them the events its rules route; each event is handed to the project's Write as AiUnity's event.
using System;
using AiUnity.NLog.Core.Config;
using AiUnity.NLog.Core.Internal;
using AiUnity.NLog.Core.Layouts;

namespace AiUnity.NLog.Core.Targets
{
    public abstract partial class Target : global::NLog.Targets.Target, global::NLog.Config.IUsesStackTrace
    {
        protected abstract void Write(LogEventInfo logEvent);

        protected sealed override void Write(global::NLog.LogEventInfo logEvent) => Write(new LogEventInfo(logEvent));

        protected override void InitializeTarget()
        {
            base.InitializeTarget();
            RequiredParameterAttribute.Check(this);
        }

        // Lets NLog capture the stack trace (for ${callsite}) when the project's target asks for it.
        global::NLog.Config.StackTraceUsage global::NLog.Config.IUsesStackTrace.StackTraceUsage =>
            this is IUsesStackTrace uses && uses.StackTraceUsage == StackTraceUsage.WithSource
                ? global::NLog.Config.StackTraceUsage.WithSource
                : global::NLog.Config.StackTraceUsage.None;
    }

    public abstract partial class TargetWithLayout : Target
    {
        /// <summary>Set from the configuration's layout="..." (a string converts to a layout).</summary>
        public virtual Layout Layout { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class TargetAttribute : Attribute
    {
        public TargetAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

namespace AiUnity.NLog.Core.Internal
{
    /// <summary>A target that needs the stack trace captured with each event.</summary>
    public partial interface IUsesStackTrace
    {
        StackTraceUsage StackTraceUsage { get; }
    }
}
