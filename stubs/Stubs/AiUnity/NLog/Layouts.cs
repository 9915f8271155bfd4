// Replacement for AiUnity.NLog.Core.Layouts (headless): layouts with ${...} renderers, parsed and rendered by
// the NLog package (with the project's own renderers registered in it).
namespace AiUnity.NLog.Core.Layouts
{
    public abstract partial class Layout
    {
        public abstract string Render(LogEventInfo logEvent);

        public static implicit operator Layout(string text) => text == null ? null : new SimpleLayout(text);
    }

    public partial class SimpleLayout : Layout
    {
        readonly global::NLog.Layouts.Layout layout;

        public SimpleLayout(string text)
        {
            NLogManager.RegisterExtensions();
            Text = text;
            layout = global::NLog.Layouts.Layout.FromString(text);
        }

        public string Text { get; }

        public override string Render(LogEventInfo logEvent) => layout.Render(logEvent.NLogEvent);

        public override string ToString() => Text;
    }
}
