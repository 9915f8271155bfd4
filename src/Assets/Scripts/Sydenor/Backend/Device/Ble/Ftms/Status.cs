/*
 * Decodes a fitness machine status notification. The first byte is the status opcode; the rest is
 * copied into Parameters and parsed into typed params for the opcodes that carry them. Each
 * nullable shortcut has a value only when its matching opcode arrived. Debug output depends on a
 * config flag read once.
 */
using System;
using AiUnity.NLog.Core;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Ble;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.Ftms
{
    public class StatusValue : SuccessOnlyCharacteristicValue
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();
        /// <summary>
        /// Read once when the type initialises, so later config changes do not affect logging here.
        /// </summary>
        private static readonly bool debug = AppConfig.DebugBleAdapter;
        /// <summary>
        /// The doubled braces survive interpolation as {0} and {1}, which DebugLog fills later with
        /// string.Format.
        /// </summary>
        private static readonly string logFormat = $"FTMS {typeof(StatusValue)} {{0}} response: {{1}}";
        
        public StatusOpCode StatusCode { get; }

        /// <summary>
        /// Null when the notification holds only the opcode byte.
        /// </summary>
        public byte[] Parameters { get; }
        
        public PowerParams PowerParams { get; }
        
        public short? TargetPower => PowerParams?.Power;
        
        public CircumferenceParams CircumferenceParams { get; }

        public double? Circumference => CircumferenceParams?.Circumference;
        
        public SlopeParams SlopeParams { get; }

        public double? Slope => SlopeParams?.Slope;

        public SpinDownStatus? SpinDownStatus { get; }

        public StatusValue(byte[] data) : base(BleApi.Characteristics.FitnessMachineStatus, data)
        {
            // A null or empty payload has no opcode to read, so it is rejected.
            if (data == null || data.Length < 1)
                throw new ArgumentException($"Invalid data for {Id.ToLogString()} {data?.ToHexString()}.", nameof(data));

            StatusCode = (StatusOpCode)BitConvertHelper.ToUInt8(data, 0);
            if (data.Length > 1)
            {
                Parameters = new byte[data.Length - 1];
                Array.Copy(data, 1, Parameters, 0, Parameters.Length);
            }

            // Opcodes not listed here keep only StatusCode and Parameters, with every typed
            // property null.
            switch (StatusCode)
            {
                case StatusOpCode.TargetPowerChanged:
                    PowerParams = new PowerParams(Parameters);
                    DebugLog("PowerParams", PowerParams?.ToLogString());
                    break;

                case StatusOpCode.IndoorBikeSimulationParametersChanged:
                    SlopeParams = new SlopeParams(Parameters);
                    DebugLog("SlopeParams", SlopeParams?.ToLogString());
                    break;

                case StatusOpCode.WheelCircumferenceChanged:
                    CircumferenceParams = new CircumferenceParams(Parameters);
                    DebugLog("CircumferenceParams", CircumferenceParams?.ToLogString());
                    break;

                case StatusOpCode.SpinDownStatus:
                    // The first parameter byte is read as the spin-down state.
                    SpinDownStatus = (SpinDownStatus)BitConvertHelper.ToUInt8(Parameters, 0);
                    DebugLog("SpinDownStatus", SpinDownStatus.ToString());
                    break;
                
                // This opcode carries no parameters and is only logged.
                case StatusOpCode.ControlPermissionLost:
                    DebugLog("ControlPermissionLost", null);
                    break;
            }
        }

        private static void DebugLog(string paramName, string paramValue)
        {
            if (debug)
                log.Debug(string.Format(logFormat, paramName, paramValue));
        }
    }
}
