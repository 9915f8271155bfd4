// Replacement for AiUnity.NLog.Core.LayoutRenderers (headless): the base classes of the project's ${...}
// renderers. They are the NLog package's renderers, so NLog's layouts create them by their [LayoutRenderer]
// name and set their parameters; each event is handed to the project's code as AiUnity's event.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Text;
using AiUnity.NLog.Core.Config;

namespace AiUnity.NLog.Core.LayoutRenderers
{
    public abstract partial class LayoutRenderer : global::NLog.LayoutRenderers.LayoutRenderer
    {
        protected abstract void Append(StringBuilder builder, LogEventInfo logEvent);

        protected sealed override void Append(StringBuilder builder, global::NLog.LogEventInfo logEvent) =>
            Append(builder, new LogEventInfo(logEvent));

        public string Render(LogEventInfo logEvent) => Render(logEvent.NLogEvent);

        protected override void InitializeLayoutRenderer()
        {
            base.InitializeLayoutRenderer();
            RequiredParameterAttribute.Check(this);
        }

        /// <summary>
        /// Takes the unnamed value of ${name:value} for NLog (which knows only its own attribute) and sets the
        /// property that the project's renderer marks with AiUnity's [DefaultParameter].
        /// </summary>
        [global::NLog.Config.DefaultParameter]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string DefaultParameterValue
        {
            get => DefaultParameterProperty()?.GetValue(this)?.ToString();
            set
            {
                var property = DefaultParameterProperty() ?? throw new global::NLog.NLogConfigurationException(
                    $"Layout renderer '{GetType().Name}' takes no unnamed parameter.");
                var converted = property.PropertyType == typeof(string) ? value
                    : TypeDescriptor.GetConverter(property.PropertyType).ConvertFromString(null, CultureInfo.InvariantCulture, value);
                property.SetValue(this, converted);
            }
        }

        PropertyInfo DefaultParameterProperty()
        {
            foreach (var property in GetType().GetProperties())
                if (property.IsDefined(typeof(DefaultParameterAttribute), true))
                    return property;
            return null;
        }
    }

    /// <summary>${callsite}: the class and method that logged, as NLog renders it from the captured stack.</summary>
    public partial class CallSiteLayoutRenderer : global::NLog.LayoutRenderers.CallSiteLayoutRenderer
    {
        public string Render(LogEventInfo logEvent) => Render(logEvent.NLogEvent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class LayoutRendererAttribute : Attribute
    {
        public LayoutRendererAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

namespace AiUnity.NLog.Core.LayoutRenderers.Wrappers
{
    /// <summary>A renderer that renders its inner layout (${name:inner=...}) and transforms the text.</summary>
    public abstract partial class WrapperLayoutRendererBase : global::NLog.LayoutRenderers.Wrappers.WrapperLayoutRendererBase
    {
        protected virtual string RenderInner(LogEventInfo logEvent) => base.RenderInner(logEvent.NLogEvent);

        protected sealed override string RenderInner(global::NLog.LogEventInfo logEvent) =>
            RenderInner(new LogEventInfo(logEvent));
    }
}
