/*
 * Maps hardware interface errors and roll-down test statuses onto the app's command and
 * calibration enums.
 */
using System;
using PeldaRia.Maths;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.CycleOps;
using Sydenor.Backend.Device.Calibration;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Ble.Service;

namespace Sydenor.Backend.Device.Ble.Extension
{
    public static class EnumExtensions
    {
        public static CommandResponseCode ToDeviceCommandResponseType(this BleHwInterfaceError error)
        {  
            // Every error value maps to OperationFailed.
            return CommandResponseCode.OperationFailed;
        }

        public static RollDownCalibrationStatus ToRollDownCalibrationStatus(this ResponseStatus status)
        {
            // Only the four test statuses map; any other value throws ArgumentOutOfRangeException,
            // so callers must pass a test-phase status.
            switch (status)
            {
                case ResponseStatus.TestInitializing:
                    return RollDownCalibrationStatus.Initializing;
                case ResponseStatus.TestInProgress:
                    return RollDownCalibrationStatus.InProgress;
                case ResponseStatus.TestPassed:
                    return RollDownCalibrationStatus.Success;
                case ResponseStatus.TestFailed:
                    return RollDownCalibrationStatus.Failed;
            }

            throw new ArgumentOutOfRangeException(nameof(status), status, null);
        }
    }
}
