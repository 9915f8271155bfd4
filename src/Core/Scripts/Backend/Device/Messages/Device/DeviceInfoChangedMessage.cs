using System;
using System.Diagnostics;
using JetBrains.Annotations;

namespace Sydenor.Backend.Device.Messages
{
    /// <summary>
    /// Encapsulates a message that is sent when the characteristics of an existing device changes.
    /// </summary>
    [DebuggerDisplay("InfoChangedMessage: [{DeviceInfo?.DebugString()}]")]
    public class DeviceInfoChangedMessage
    {
        /// <summary>
        /// Creates an instance of <see cref="DeviceInfoChangedMessage"/>.
        /// </summary>
        /// <param name="deviceInfo">The <see cref="DeviceInfo"/> that was changed.</param>
        public DeviceInfoChangedMessage(DeviceInfo deviceInfo)
        {
            // Rejects null at construction, which is what the NotNull annotation on DeviceInfo
            // relies on.
            DeviceInfo = deviceInfo ?? throw new ArgumentNullException(nameof(deviceInfo), $"Device info can not be null for {nameof(DeviceInfoChangedMessage)} constructor");
        }

        /// <summary>
        /// Gets the <see cref="DeviceInfo"/> that was changed.
        /// </summary>
        [NotNull]
        public DeviceInfo DeviceInfo { get; }
    }
}
