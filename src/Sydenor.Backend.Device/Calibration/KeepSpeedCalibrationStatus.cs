/*
 * Wraps one RollDownCalibrationStatus in a public, writable field under a keep-speed calibration
 * name.
 */
namespace Sydenor.Backend.Device.Calibration {
    public struct KeepSpeedCalibrationStatus {
        public RollDownCalibrationStatus Status;

        public KeepSpeedCalibrationStatus(RollDownCalibrationStatus status) {
            Status = status;
        }
    }
}
