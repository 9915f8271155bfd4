using System;

namespace Sydenor.Translation
{
    // Shared hooks of the translation module; the app sets LogError to its logger (I18n.Init).
    public static partial class I18nUtils
    {
        public static Action<string> LogError { get; set; } = (message) => Console.Error.WriteLine(message);
    }
}
