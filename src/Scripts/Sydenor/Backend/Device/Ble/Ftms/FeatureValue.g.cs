using PeldaRia.Logging;
using System;
using PeldaRia.Utils;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Device.Ble.HwInterface;


namespace Sydenor.Backend.Device.Ble.Ftms
{
    public class FeatureValue : SuccessOnlyCharacteristicValue
    {
        private static readonly AiUnity.NLog.Core.NLogger log = PeldaRia.Logging.SydenorLogger.GetLogger();
        public readonly FeatureFlags SupportedFeatures;
        public readonly TargetSettingsFlags SupportedTargetSettings;

        public FeatureValue(byte[] data, BleCharacteristicInfo characteristicInfo = null) : base(BleApi.Characteristics.FitnessMachineFeature, data)
        {
            if (data != null && data.Length == 7)
            {
                log.Once(characteristicInfo, "FeatureValue7bytes")?.Warn("Data length does not match SIG specs, trying to resize to required size.\n" + characteristicInfo?.ToLogString() + " / " + data.ToHexString());
                Array.Resize(ref data, 8);
            }

            if (data == null || data.Length != 8)
            {
                throw new ArgumentException("Invalid data for " + Id.ToLogString() + " " + data?.ToHexString() + ".", nameof(data));
            }

            SupportedFeatures = (FeatureFlags) BitConvertHelper.ToUInt32(data, 0);
            SupportedTargetSettings = (TargetSettingsFlags) BitConvertHelper.ToUInt32(data, 4);
        }

        public bool SupportsCadence => SupportedFeatures.HasFlag(FeatureFlags.Cadence);
        public bool SupportsHeartRate => SupportedFeatures.HasFlag(FeatureFlags.HeartRate);
        public bool SupportsPower => SupportedFeatures.HasFlag(FeatureFlags.Power);
        public bool SupportsTargetPower => SupportedTargetSettings.HasFlag(TargetSettingsFlags.Power);
        public bool SupportsCalibration => SupportedTargetSettings.HasFlag(TargetSettingsFlags.SpinDown);
        public bool SupportsTargetSlope => SupportedTargetSettings.HasFlag(TargetSettingsFlags.BikeSimulationParams);
        public bool SupportsSetWheelCircumference => SupportedTargetSettings.HasFlag(TargetSettingsFlags.WheelCircumference);
    }
}
