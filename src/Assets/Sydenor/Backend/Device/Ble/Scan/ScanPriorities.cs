/*
 * Lists, for each kind of sensor, the BLE service UUIDs a scan looks for, taken from
 * BleApiPriorities.
 */
using System;
using Sydenor.Backend.Device.Ble.HwInterface;
using System.Linq;

namespace Sydenor.Backend.Device.Ble.Scan
{
    public static class ScanPriorities
    {
        /// <summary>
        /// Keeps the controllable priority order but leaves out CyclingPower; Where preserves the
        /// order of the remaining entries.
        /// </summary>
        public static readonly Guid[] ControllableService = BleApiPriorities.ControllablePriorities
            .Where(s => s != BleApi.Services.CyclingPower)
            .ToArray();
        public static readonly Guid[] HearRateServices = BleApiPriorities.HeartRatePriorities;
        public static readonly Guid[] PowerServices = BleApiPriorities.PowerPriorities;
        public static readonly Guid[] SpeedServices = BleApiPriorities.SpeedPriorities;
        public static readonly Guid[] CadenceServices = BleApiPriorities.CadencePriorities;
    }
}
