using System;

namespace Sydenor.Backend.Device.Messages
{
    /// <summary>
    /// Encapsulates a message that is sent when a device is discovered during a scan.
    /// </summary>
    public class DeviceDiscoveredMessage
    {
        /// <summary>
        /// Creates an instance of <see cref="DeviceDiscoveredMessage"/>.
        /// </summary>
        /// <param name="deviceInfo">A <see cref="DeviceInfo"/> object that describes the discovered device.</param>
        public DeviceDiscoveredMessage(DeviceInfo deviceInfo)
        {
            // Rejects null at construction, so every discovered-device message carries a
            // DeviceInfo.
            DeviceInfo = deviceInfo ?? throw new ArgumentNullException(nameof(deviceInfo), $"Device info can not be null for {nameof(DeviceDiscoveredMessage)} constructor");
        }
        /// <summary>
        /// Gets the <see cref="DeviceInfo"/> describing the discovered device.
        /// </summary>
        public DeviceInfo DeviceInfo { get; }
    }
}
