/*
 * Layout renderer registered as onexception. It renders its wrapped inner layout only when the
 * event carries an exception and yields an empty string otherwise. The inner text passes through
 * unchanged.
 */
using AiUnity.NLog.Core;
using AiUnity.NLog.Core.Config;
using AiUnity.NLog.Core.LayoutRenderers;
using AiUnity.NLog.Core.LayoutRenderers.Wrappers;

namespace PeldaRia.Logging
{
    [LayoutRenderer("onexception"), ThreadAgnostic]
    public sealed class OnExceptionLayoutRendererWrapper : WrapperLayoutRendererBase
    {
        /// <inheritdoc />
        protected override string RenderInner(LogEventInfo logEvent)
        {
            return logEvent.Exception != null ? base.RenderInner(logEvent) : string.Empty;
        }

        /// <inheritdoc />
        protected override string Transform(string text)
        {
            return text;
        }
    }
}
