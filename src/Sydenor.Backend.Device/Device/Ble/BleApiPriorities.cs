/*
 * Builds the preferred order of BLE service GUIDs for each kind of device data: cadence,
 * controllable, heart rate, power and speed. The static constructor fills each list from its
 * AppConfig string when one is set, parsing it through FromConfig and FromName, and otherwise uses
 * the matching Default array. After all five are set, it writes the lists that came from config to
 * the debug log. GetDefaultPrioritiesForType maps a source type to its default array and is also
 * FromConfig's fallback when a configured string yields no known service.
 */
using System;
using System.Linq;
using AiUnity.Common.Extensions;
using AiUnity.NLog.Core;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Settings;
using Sydenor.UI.Device;
using PeldaRia.Logging;

namespace Sydenor.Backend.Device.Ble {
    public static partial class BleApiPriorities {
        /// <summary>
        /// Within each array the order is the preference, from first to last. The same array
        /// instance is handed out by the matching property and by GetDefaultPrioritiesForType
        /// whenever config does not replace it.
        /// </summary>
        public static readonly Guid[] DefaultCadencePriorities     = { BleApi.Services.FitnessMachine, BleApi.Services.CycleOps, BleApi.Services.Csc, BleApi.Services.CyclingPower, BleApi.Services.TacxFec };
        public static readonly Guid[] DefaultControllablePriorities = { BleApi.Services.CycleOps, BleApi.Services.TacxFec, BleApi.Services.FitnessMachine, BleApi.Services.CyclingPower };
        public static readonly Guid[] DefaultHeartRatePriorities   = { BleApi.Services.HeartRate, BleApi.Services.FitnessMachine };
        public static readonly Guid[] DefaultPowerPriorities       = { BleApi.Services.CyclingPower, BleApi.Services.FitnessMachine, BleApi.Services.CycleOps, BleApi.Services.TacxFec };
        public static readonly Guid[] DefaultSpeedPriorities       = { BleApi.Services.FitnessMachine, BleApi.Services.CycleOps, BleApi.Services.TacxFec, BleApi.Services.Csc, BleApi.Services.CyclingPower };

        private static readonly NLogger log = SydenorLogger.GetLogger();

        /// <summary>
        /// Static field initializers run before this body, so the Default arrays and log already
        /// exist when FromConfig warns or falls back.
        /// </summary>
        static BleApiPriorities() {
            // A configured string that yields no known service still ends up with the default
            // array, through FromConfig's fallback.
            CadencePriorities     = AppConfig.BleCadencePriorities.IsNullOrEmpty() ? DefaultCadencePriorities : FromConfig(AppConfig.BleCadencePriorities, DeviceSourceType.Cadence);
            ControllablePriorities = AppConfig.BleControllablePriorities.IsNullOrEmpty() ? DefaultControllablePriorities : FromConfig(AppConfig.BleControllablePriorities, DeviceSourceType.Controllable);
            HeartRatePriorities   = AppConfig.BleHeartRatePriorities.IsNullOrEmpty() ? DefaultHeartRatePriorities : FromConfig(AppConfig.BleHeartRatePriorities, DeviceSourceType.HeartRate);
            PowerPriorities       = AppConfig.BlePowerPriorities.IsNullOrEmpty() ? DefaultPowerPriorities : FromConfig(AppConfig.BlePowerPriorities, DeviceSourceType.Power);
            SpeedPriorities       = AppConfig.BleSpeedPriorities.IsNullOrEmpty() ? DefaultSpeedPriorities : FromConfig(AppConfig.BleSpeedPriorities, DeviceSourceType.Speed);

            LogPriorities();
        }

        /// <summary>
        /// Debug output needs both the logger's debug level and the AppConfig.DebugBleAdapter
        /// switch.
        /// </summary>
        private static bool Debug => log.IsDebugEnabled && AppConfig.DebugBleAdapter;

        public static Guid[] CadencePriorities { get; }
        public static Guid[] ControllablePriorities { get; }
        public static Guid[] HeartRatePriorities { get; }
        public static Guid[] PowerPriorities { get; }
        public static Guid[] SpeedPriorities { get; }

        /// <summary>
        /// Matching ignores surrounding spaces and case, so " TACX " gives TacxFec. Both "power"
        /// and "wahoo" map to CyclingPower, and GymConnect and EliteTrainers can be named although
        /// no default list holds them. An unknown name returns null, and service must not be null
        /// because Trim is called on it.
        /// </summary>
        public static Guid? FromName(string service) {
            switch (service.Trim().ToLower()) {
                case "ftms": return BleApi.Services.FitnessMachine;
                case "cycleops": return BleApi.Services.CycleOps;
                case "gymconnect": return BleApi.Services.GymConnect;
                case "elite": return BleApi.Services.EliteTrainers;
                case "tacx": return BleApi.Services.TacxFec;
                case "hrm": return BleApi.Services.HeartRate;
                case "csc": return BleApi.Services.Csc;
                case "power": case "wahoo": return BleApi.Services.CyclingPower;
                default: return null;
            }
        }

        // config: service names in priority order, separated by commas (e.g. "tacx, ftms, power"); names FromName
        // doesn't know are skipped, and with none left the defaults of the type stand
        private static Guid[] FromConfig(string config, DeviceSourceType type) {
            // For example, "tacx;ftms, bogus, tacx" splits on ',' and ';' into "tacx", "ftms", "
            // bogus" and " tacx". These map to TacxFec, FitnessMachine, null (logged as 'bogus')
            // and TacxFec, so after nulls and the duplicate are dropped the result is TacxFec then
            // FitnessMachine. An entry of only spaces is not removed by the split and is warned
            // about with an empty name.
            var priorities = config.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(name => {
                    var service = FromName(name);
                    if (service == null) {
                        log.Warn($"Unknown BLE service '{name.Trim()}' in {type} priorities");
                    }
                    return service;
                })
                .Where(service => service.HasValue)
                .Select(service => service.Value)
                .Distinct()
                .ToArray();

            return priorities.Length > 0 ? priorities : GetDefaultPrioritiesForType(type);
        }

        /// <summary>
        /// Any DeviceSourceType other than these five throws; the static constructor only passes
        /// these five through FromConfig.
        /// </summary>
        public static Guid[] GetDefaultPrioritiesForType(DeviceSourceType type) {
            switch (type) {
                case DeviceSourceType.Power: return DefaultPowerPriorities;
                case DeviceSourceType.Speed: return DefaultSpeedPriorities;
                case DeviceSourceType.HeartRate: return DefaultHeartRatePriorities;
                case DeviceSourceType.Cadence: return DefaultCadencePriorities;
                case DeviceSourceType.Controllable: return DefaultControllablePriorities;
                default: throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Runs once, at the end of the static constructor, and prints one GUID per line. A type is
        /// logged whenever its config string is non-empty, even if that string fell back to the
        /// defaults; types using the defaults without config are not logged.
        /// </summary>
        private static void LogPriorities() {
            if (Debug) {
                if (!AppConfig.BleControllablePriorities.IsNullOrEmpty()) {
                    log.Debug($"Controllable priorities:\n{string.Join("\n", ControllablePriorities.Select(guid => guid.ToLogString()))}");
                }

                if (!AppConfig.BlePowerPriorities.IsNullOrEmpty()) {
                    log.Debug($"Power priorities:\n{string.Join("\n", PowerPriorities.Select(guid => guid.ToLogString()))}");
                }

                if (!AppConfig.BleCadencePriorities.IsNullOrEmpty()) {
                    log.Debug($"Cadence priorities:\n{string.Join("\n", CadencePriorities.Select(guid => guid.ToLogString()))}");
                }

                if (!AppConfig.BleSpeedPriorities.IsNullOrEmpty()) {
                    log.Debug($"Speed priorities:\n{string.Join("\n", SpeedPriorities.Select(guid => guid.ToLogString()))}");
                }

                if (!AppConfig.BleHeartRatePriorities.IsNullOrEmpty()) {
                    log.Debug($"Heart Rate priorities:\n{string.Join("\n", HeartRatePriorities.Select(guid => guid.ToLogString()))}");
                }
            }
        }
    }
}
