/*
 * Builds a new list with one DeviceInfoData per source device, in source order.
 */
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.Device.Extensions
{
    public static class SampleSourceExtension
    {
        public static List<DeviceInfoData> SourceDevicesData(this ISampleSource source)
        {
            return source.SourceDevices.Select(d => d.DeviceInfo.ToData()).ToList();
        }
    }
}
