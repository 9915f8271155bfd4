/*
 * Exposes app configuration as static properties. Each property looks up the key that matches its
 * own name through CallerMemberName, so renaming a property changes the key it reads. Load layers
 * three sources into one ConfigReader: the Release text, then Debug, then sydenor.ini in the
 * persistent data folder, with later sources overriding earlier ones. Values are looked up on
 * every access, so Load must run first.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.Backend.Settings
{
    public static class AppConfig
    {
        private static string fileName = Path.Combine(Application.persistentDataPath, "sydenor.ini");
        private static ConfigReader conf = new ConfigReader();
        
        /// <summary>
        /// With no DataDir value the lookup returns null and Path.Combine throws
        /// ArgumentNullException.
        /// </summary>
        public static string DataDir => Path.Combine(Application.persistentDataPath, GetValue());

        /// <summary>
        /// Builds a new Uri on each access; a missing or malformed value makes the constructor
        /// throw.
        /// </summary>
        public static Uri ApiUrl => new Uri(GetValue());
        
        public static string CdnUrl => GetValue();

        public static string AvatarCdnUrl => GetValue();

        public static string MyWeb => GetValue();
        
        public static bool CheckSubscription => GetBoolValue();
        
        public static string UpdaterUrlDesktop => GetValue();
        
        public static string UpdaterUrlMac => GetValue();
        
        /// <summary>
        /// This key and the ones below have no Release default, so they read false, 0 or null
        /// unless sydenor.ini sets them.
        /// </summary>
        public static bool StorageNoCheckHash => GetBoolValue();
        
        public static bool StorageNiceJson => GetBoolValue();
        
        public static bool AlwaysRefreshFromApi => GetBoolValue();
        
        public static bool DebugDeviceAdapter => GetBoolValue();
        
        public static bool DebugBleAdapter => GetBoolValue();
        
        public static bool SimulatorAsReal => GetBoolValue();
        
        public static int SimulatorPower => GetIntValue();
        
        public static string BleControllablePriorities => GetValue();
        
        public static string BlePowerPriorities => GetValue();

        public static string BleCadencePriorities => GetValue();

        public static string BleHeartRatePriorities => GetValue();

        public static string BleSpeedPriorities => GetValue();

        public static UIScreen.PlatformType? EditorPlatformType => GetPlatformEnumValue();

        // the time server the online races are synchronized with: "host" (NTP's port 123) or "host:port"
        public static string NtpServer => GetValue();

        /// <summary>
        /// Being a method, its own name is the key; the caller's fallback is used when the value is
        /// missing or isn't an integer.
        /// </summary>
        public static int BleScanTimeoutSeconds(int defaultValue) => GetIntValue(defaultValue: defaultValue);

        public static void Load()
        {
            conf.ParseString(AppConfigIni.Release, "Release");
            conf.ParseString(AppConfigIni.Debug, "Debug");
            conf.ParseFile(fileName);
        }

        // for tests ONLY!
        internal static void LoadForTests(string str)
        {
            // The test string is parsed last, so it overrides. Nothing is cleared, so values from
            // earlier loads in the same process stay.
            Load();
            conf.ParseString(str, "Tests");
        }

        /// <summary>
        /// The key is null only if a caller passes null explicitly, because CallerMemberName fills
        /// it in otherwise.
        /// </summary>
        private static string GetValue([CallerMemberName] string key = null)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }
            return conf.GetValue(key);
        }

        /// <summary>
        /// Only the text true, in any letter case, counts; 1, yes or a missing key give false.
        /// </summary>
        private static bool GetBoolValue([CallerMemberName] string key = null)
        {
            return "true".Equals(GetValue(key), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Example: "30" gives 30, while "abc" or a missing key gives defaultValue, which is 0 for
        /// the properties.
        /// </summary>
        private static int GetIntValue([CallerMemberName] string key = null, int defaultValue = 0)
        {
            var s = GetValue(key);
            return int.TryParse(s, out var result) ? result : defaultValue;
        }

        /// <summary>
        /// Matches TVOS, Mobile or Desktop in any letter case; any other value or a missing key
        /// gives null.
        /// </summary>
        private static UIScreen.PlatformType? GetPlatformEnumValue([CallerMemberName] string key = null)
        {
            var valueStr = GetValue(key);
            if (UIScreen.PlatformType.TVOS.ToString().Equals(valueStr, StringComparison.OrdinalIgnoreCase))
            {
                return UIScreen.PlatformType.TVOS;
            }
            if (UIScreen.PlatformType.Mobile.ToString().Equals(valueStr, StringComparison.OrdinalIgnoreCase))
            {
                return UIScreen.PlatformType.Mobile;
            }
            if (UIScreen.PlatformType.Desktop.ToString().Equals(valueStr, StringComparison.OrdinalIgnoreCase))
            {
                return UIScreen.PlatformType.Desktop;
            }
            return null;
        }
    }
}
