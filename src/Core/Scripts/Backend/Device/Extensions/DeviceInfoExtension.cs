/*
 * Extension helpers for DeviceInfo: a one-line debug label, and a test of whether a device can act
 * as a given source type.
 */
using System;
using System.Linq;

using Sydenor.UI.Device;

namespace Sydenor.Backend.Device.Extensions
{
    public static class DeviceInfoExtension
    {
        public static string DebugString(this DeviceInfo info)
        {
            // Format: "address [interface, name]".
            return $"{info.Address} [{info.Interface}, {info.Name}]";
        }

        public static bool IsType(this DeviceInfo device, DeviceSourceType type)
        {
            switch (type)
            {
                case DeviceSourceType.Power:
                    // Power, HeartRate and Cadence are not exclusive, so one device can match
                    // several of these types.
                    return device.SupportedAttributes.Contains(SydenorAttribute.Power);
                case DeviceSourceType.Speed:
                    // A device that also reports power never counts as a Speed source.
                    return device.SupportedAttributes.Contains(SydenorAttribute.Speed) &&
                           !device.SupportedAttributes.Contains(SydenorAttribute.Power);
                case DeviceSourceType.HeartRate:
                    return device.SupportedAttributes.Contains(SydenorAttribute.HeartRate);
                case DeviceSourceType.Cadence:
                    return device.SupportedAttributes.Contains(SydenorAttribute.Cadence);
                case DeviceSourceType.Controllable:
                    // Controllable depends only on the resistance-control flag, not on the
                    // supported attributes.
                    return device.SupportsResistanceControl;

                default:
                    // Any source type without a case throws ArgumentOutOfRangeException.
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
    }
}
