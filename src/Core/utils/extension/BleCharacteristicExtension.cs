/*
 * Formats a characteristic for logs as peripheral, service and characteristic joined by " / ". The
 * peripheral uses its log format; the other two use ToString.
 */
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;

namespace Sydenor.Backend.Device.Ble.Extension
{
    public static class BleCharacteristicExtension
    {
        public static string ToLogString(this BleCharacteristicInfo info)
        {
            return info.Peripheral.ToLogString() + " / " + info.Service + " / " + info;
        }
    }
}
