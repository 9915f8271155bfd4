/*
 * Exception for a failed BLE device creation. It keeps the hardware interface plus either the
 * DeviceInfo or the raw peripheral info, depending on which constructor ran.
 */
using System;
using PeldaRia.Logging;
using PeldaRia.Utils;
using Sydenor.Backend.Device.Ble.HwInterface;

namespace Sydenor.Backend.Device.Ble
{
    public class BleDeviceCreateException : Exception
    {
        private IBleHwInterface hwInterface;
        private DeviceInfo info;
        private BlePeripheralInfo peripheral;

        public BleDeviceCreateException(IBleHwInterface hwInterface, DeviceInfo info, string message = null, Exception cause = null) : base(message, cause)
        {
            this.hwInterface = hwInterface;
            this.info = info;
        }

        /// <summary>
        /// In this form info stays null, just as peripheral stays null in the other constructor.
        /// </summary>
        public BleDeviceCreateException(IBleHwInterface hwInterface, BlePeripheralInfo peripheral, string message = null, Exception cause = null) : base(message, cause)
        {
            this.hwInterface = hwInterface;
            this.peripheral = peripheral;
        }
    }
}
