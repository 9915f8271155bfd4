/*
 * Wraps a device that declares resistance control and turns target slope and power requests into
 * device commands, first checking that the device supports each command type. Construction fails
 * for a null device or for one whose DeviceInfo lacks the resistance-control flag.
 */
#region

using System;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.DeviceSet;

#endregion

namespace Sydenor.Backend.Device
{
    public class ResistanceController
    {
        public BaseDevice Device { get; }

        public bool SupportGearing => Device.SupportsCommands(CommandType.SetTargetGear);

        public bool SupportTargetPowerMode => Device.SupportsCommands(CommandType.SetTargetPower);

        public bool SupportTargetSlopeMode => Device.SupportsCommands(CommandType.SetTargetSlope);

        public ResistanceController(BaseDevice device)
        {
            if (device == null)
            {
                throw new ArgumentException("Device can not be null");
            }

            if (!device.DeviceInfo.SupportsResistanceControl)
            {
                throw new ArgumentException("Device does not support resistance control");
            }

            Device = device;
        }

        public bool SetTargetGear(GearData gear)
        {
            return false;
        }

        /// <summary>
        /// Returns false without sending when the device lacks the slope command; otherwise returns
        /// the result of the send.
        /// </summary>
        public bool SetTargetSlope(double slope)
        {
            return SupportTargetSlopeMode && Device.SendCommand(CommandFactory.SetTargetSlope(slope));
        }

        public bool SetTargetPower(int power)
        {
            return SupportTargetPowerMode && Device.SendCommand(CommandFactory.SetTargetPower(power));
        }
    }
}
