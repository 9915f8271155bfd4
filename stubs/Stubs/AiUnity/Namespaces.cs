// Replacement for AiUnity (headless): namespaces that src/ imports but of which it uses nothing; each holds an
// internal marker only so that the `using` compiles.
namespace AiUnity.Common.Log.Enum
{
    internal static class NamespaceMarker { }
}

namespace AiUnity.Common.InternalLog
{
    internal static class NamespaceMarker { }
}

namespace AiUnity.Common.Attributes.Obfuscation
{
    internal static class NamespaceMarker { }
}

namespace AiUnity.NLog.Core.Gui
{
    internal static class NamespaceMarker { }
}
