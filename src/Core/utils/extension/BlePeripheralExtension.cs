/*
 * Formats a peripheral for logs as its name, or nothing when the name is null or empty, followed
 * by its address in brackets.
 */
using AiUnity.Common.Extensions;
using Sydenor.Backend.Device.Ble.HwInterface;

namespace Sydenor.Backend.Device.Ble.Extension
{
    public static class BlePeripheralExtension
    {
        public static string ToLogString(this BlePeripheralInfo info)
        {
            return $"{(info.Name.IsNullOrEmpty() ? "" : info.Name)}[{info.Address}]";
        }
    }
}
