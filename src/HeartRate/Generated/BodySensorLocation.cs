/*
 * Names the positions a heart rate sensor reports as one byte; other byte values still cast but
 * match no member.
 */
using PeldaRia.Logging;
using PeldaRia.Utils;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device.Ble.HeartRate
{
    /* 0x2A38 - Body Sensor Location */
    public enum BodySensorLocation 
    {
        /// <summary>
        /// Zero is the enum's default, so an unset field of this type reads as Other.
        /// </summary>
        Other = 0,
        Chest = 1,
        Wrist = 2,
        Finger = 3,
        Hand = 4,
        EarLobe = 5,
        Foot = 6,
    }
}
