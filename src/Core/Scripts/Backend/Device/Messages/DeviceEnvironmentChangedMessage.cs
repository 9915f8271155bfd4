namespace Sydenor.Backend.Device.Messages
{
    /// <summary>
    /// Encapsulates a message that is sent when the device environment is changed.
    /// </summary>
    public class DeviceEnvironmentChangedMessage
    {
        /// <summary>
        /// Carries no data; receiving the message is the whole signal.
        /// </summary>
        public DeviceEnvironmentChangedMessage()
        {
        }
    }
}
