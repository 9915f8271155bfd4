using System;
using JetBrains.Annotations;

namespace Sydenor.Backend.Device.Messages
{
    /// <summary>
    /// Encapsulates a message that is sent when a device's connection status changes.
    /// </summary>
    public class DeviceConnectionStatusChangedMessage
    {
        /// <summary>
        /// Creates an instance of <see cref="DeviceConnectionStatusChangedMessage"/>.
        /// </summary>
        /// <param name="device">The <see cref="BaseDevice"/> that was connected or disconnected.</param>
        public DeviceConnectionStatusChangedMessage(BaseDevice device)
        {
            // Rejects null at construction, so subscribers can rely on Device being set.
            Device = device ?? throw new ArgumentNullException(nameof(device), $"Device can not be null for {nameof(DeviceConnectionStatusChangedMessage)} constructor");
        }

        /// <summary>
        /// Gets the <see cref="BaseDevice"/> that was connected or disconnected
        /// </summary>
        [NotNull]
        public BaseDevice Device { get; }
    }
}
