/*
 * Serializable snapshot of a BikeDeviceSet: the common source data plus each role's source data
 * and the resistance controller's device info.
 */
using System;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Extensions;

namespace Sydenor.Backend.DeviceSet
{
    [Serializable]
    public class BikeDeviceSetData : SampleSourceData
    {
        public SampleSourceData PowerSource;
        public SampleSourceData HeartRateSource;
        public SampleSourceData CadenceSource;
        public DeviceInfoData ResistanceControlDevice;

        /// <summary>
        /// A role with no source, or a set without a resistance controller, is stored as null.
        /// </summary>
        public static BikeDeviceSetData From(BikeDeviceSet source) => new BikeDeviceSetData()
        {
            Devices = source.SourceDevicesData(),
            Type = source.Type,
            PowerSource = source.PowerSource?.ToData(),
            HeartRateSource = source.HeartRateSource?.ToData(),
            CadenceSource = source.CadenceSource?.ToData(),
            ResistanceControlDevice = source.ResistanceController?.Device.DeviceInfo.ToData()
        };
    }
}
