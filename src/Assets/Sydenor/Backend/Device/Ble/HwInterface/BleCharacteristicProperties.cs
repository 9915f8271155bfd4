using System;

namespace Sydenor.Backend.Device.Ble.HwInterface
{
    /// <summary>
    /// Properties of a characteristic as the native plugin passes them: the bit mask of the Bluetooth characteristic
    /// declaration (the same bits as CoreBluetooth's CBCharacteristicProperties).
    /// </summary>
    [Flags]
    public enum BleCharacteristicProperties
    {
        None = 0,
        Broadcast = 0x01,
        Read = 0x02,
        WriteWithoutResponse = 0x04,
        Write = 0x08,
        Notify = 0x10,
        Indicate = 0x20,
        AuthenticatedSignedWrites = 0x40,
        ExtendedProperties = 0x80
    }
}
