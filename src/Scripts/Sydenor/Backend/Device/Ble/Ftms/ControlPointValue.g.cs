using System;
using System.Linq;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Ble.Extension;
using PeldaRia.Utils;

using FtmsHelper = Sydenor.Backend.Device.Ble.Ftms.ControlPointValue;

namespace Sydenor.Backend.Device.Ble.Ftms
{
    public class ControlPointValue : BaseCharacteristicValue
    {
        public ControlPointValue(byte[] data) : base(BleApi.Characteristics.FitnessMachineControlPoint, data)
        {
            if (data == null || data.Length < 3)
            {
                throw new ArgumentException("Invalid data for " + Id.ToLogString() + " " + (data != null ? data.ToHexString() : null) + ".", nameof(data));
            }

            ResponseCode = (ControlPointOpCode) BitConvertHelper.ToUInt8(data, 0);
            if (ResponseCode == ControlPointOpCode.ResponseOpCode)
            {
                RequestCode = (ControlPointOpCode) BitConvertHelper.ToUInt8(data, 1);
                Result = (ControlPointResponseValue) BitConvertHelper.ToUInt8(data, 2);
                if ((byte) Result > 5)
                {
                    Result = ControlPointResponseValue.Reserved;
                    return;
                }
                if (data.Length == 3) return;
                Parameters = data.Skip(3).ToArray();
                switch (RequestCode)
                {
                    case ControlPointOpCode.TargetPower:
                        if (Parameters.Length > 1)
                        {
                            PowerParams = new PowerParams(Parameters);
                        }
                        break;
                    case ControlPointOpCode.IndoorBikeSimulationParameter:
                        if (Parameters.Length > 5)
                        {
                            SlopeParams = new SlopeParams(Parameters);
                        }
                        break;
                    case ControlPointOpCode.WheelCircumference:
                        if (Parameters.Length > 1)
                        {
                            CircumferenceParams = new CircumferenceParams(Parameters);
                        }
                        break;
                    case ControlPointOpCode.SpinDown:
                        if (Parameters.Length > 3)
                        {
                            SpinDownParams = new SpinDownParams(Parameters);
                        }
                        break;
                    default:
                        break;
                }
                return;
            }

            throw new ArgumentException(
                $"Invalid FtmsControlPointResponseValue op code received: {ResponseCode}, " +
                $"should be {ControlPointOpCode.ResponseOpCode}\n" +
                data.ToHexString() +
                ".",
                nameof(data));
        }

        public override CommandResponseCode ToDeviceCommandResponseCode()
        {
            return Result.ToDeviceCommandResponseCode();
        }

        public ControlPointOpCode ResponseCode { get; }
        public ControlPointOpCode RequestCode { get; }
        public ControlPointResponseValue Result { get; }
        public byte[] Parameters { get; }
        public PowerParams PowerParams { get; }
        public short? Power => PowerParams?.Power;
        public CircumferenceParams CircumferenceParams { get; }
        public double? Circumference => CircumferenceParams?.Circumference;
        public SlopeParams SlopeParams { get; }
        public double? Slope => SlopeParams?.Slope;
        public SpinDownParams SpinDownParams { get; }
    }
}
