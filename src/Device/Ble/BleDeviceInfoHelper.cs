/*
 * Derives a BLE DeviceInfo from a scan advertisement by matching its advertised service UUIDs
 * against the ScanPriorities service lists. ExtractResistanceSupport decides whether resistance
 * control is offered, and ExtractAttributes lists the sensor kinds. CreateFromAdvInfo passes both
 * results into the DeviceInfo builder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeldaRia.Logging;
using Sydenor.Backend.Device.Ble.Scan;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Device.Ble
{
    public static class BleDeviceInfoHelper
    {
        private static readonly AiUnity.NLog.Core.NLogger log = SydenorLogger.GetLogger();
        /// <summary>
        /// Computed once at type initialization, unlike the adapter's per-access Debug property, so
        /// later config changes do not reach it.
        /// </summary>
        private static readonly bool debug = log.IsDebugEnabled && AppConfig.DebugDeviceAdapter;

        /// <summary>
        /// advInfo must be non-null here. The two Extract methods tolerate null, but the builder
        /// call reads advInfo.Peripheral directly.
        /// </summary>
        public static DeviceInfo CreateFromAdvInfo(BleAdvertisementInfo advInfo)
        {
            var controllable = ExtractResistanceSupport(advInfo);
            var attributes = ExtractAttributes(advInfo);

            var builder = new DeviceInfo.DeviceInfoBuilder(ConnectionInterface.BLE, advInfo.Peripheral)
                .ResistanceControl(controllable)
                .AddAttributes(attributes);

            if (debug)
            {
                log.Debug(string.Format("DeviceInfo CreateFromAdvInfo {0},{1}", advInfo.Peripheral, advInfo) +
                          string.Format("\n => controllable: {0}, {1}", controllable, string.Join(",", attributes)));
            }

            return builder.Build();
        }

        /// <summary>
        /// Adds each category at most once, in the fixed order heart rate, power, cadence, speed,
        /// when any of its UUIDs is advertised. An advertisement with power and cadence services
        /// gives [Power, Cadence]. Null input or missing services give an empty list.
        /// </summary>
        public static IReadOnlyList<SydenorAttribute> ExtractAttributes(BleAdvertisementInfo advInfo)
        {
            var list = new List<SydenorAttribute>();
            if (advInfo?.Services == null) return list;

            if (Enumerable.Intersect(ScanPriorities.HearRateServices, advInfo.Services).Any())
            {
                list.Add(SydenorAttribute.HeartRate);
            }

            if (Enumerable.Intersect(ScanPriorities.PowerServices, advInfo.Services).Any())
            {
                list.Add(SydenorAttribute.Power);
            }

            if (Enumerable.Intersect(ScanPriorities.CadenceServices, advInfo.Services).Any())
            {
                list.Add(SydenorAttribute.Cadence);
            }

            if (Enumerable.Intersect(ScanPriorities.SpeedServices, advInfo.Services).Any())
            {
                list.Add(SydenorAttribute.Speed);
            }

            return list;
        }

        /// <summary>
        /// True when any controllable service is advertised, or else when the IsKickr
        /// name-and-service check passes. Null input or missing services give false.
        /// </summary>
        public static bool ExtractResistanceSupport(BleAdvertisementInfo advInfo)
        {
            if (advInfo?.Services == null) return false;

            if (Enumerable.Intersect(ScanPriorities.ControllableService, advInfo.Services).Any())
            {
                return true;
            }

            if (IsKickr(advInfo))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The name is lowercased before the substring test, so matching ignores case. The cycling
        /// power service must also be advertised.
        /// </summary>
        private static bool IsKickr(BleAdvertisementInfo advInfo)
        {
            return advInfo.Peripheral.Name != null
                   && advInfo.Services != null
                   && advInfo.Peripheral.Name.ToLower().Contains("kickr")
                   && advInfo.Services.Contains(BleApi.Services.CyclingPower);
        }
    }
}
