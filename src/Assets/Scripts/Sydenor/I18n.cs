/*
 * Single translation manager for English, German and Czech. It exposes one named bundle per app
 * area as a static property, each created by Add on the shared instance. Init sends translation
 * errors to the app logger.
 */
using Sydenor.Translation;
using PeldaRia.Logging;

namespace Sydenor
{
    public sealed class I18n : I18nManager
    {
        /// <summary>
        /// Must stay above the bundle properties. Static initializers run in text order, so moving
        /// it below them would make Add run on a null Instance.
        /// </summary>
        public static readonly I18n Instance = new I18n("en", "de", "cs");

        public static I18nBundle General { get; } = Instance.Add("General");
        public static I18nBundle Backend { get; } = Instance.Add("Backend");
        public static I18nBundle Dashboard { get; } = Instance.Add("Dashboard");
        public static I18nBundle Route { get; } = Instance.Add("Route");
        public static I18nBundle Workout { get; } = Instance.Add("Workout");
        public static I18nBundle Settings { get; } = Instance.Add("Settings");
        public static I18nBundle Training { get; } = Instance.Add("Training");
        public static I18nBundle Other { get; } = Instance.Add("Other");
        
        I18n(params string[] langs)
            : base(langs)
        {
        }

        public static void Init()
        {
            var log = SydenorLogger.GetLogger();
            I18nUtils.LogError = (s) => log.Error(s);
        }
    }
}
