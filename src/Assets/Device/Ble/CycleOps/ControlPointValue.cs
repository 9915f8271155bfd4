/*
 * Parses a fixed 10-byte control point response into typed fields. Bytes 0-1 hold the response
 * code, bytes 2-3 the echoed request op code, and bytes 4-9 a six-byte payload that is decoded
 * according to that op code. Wrong-length input and response codes outside the four accepted ones
 * raise ArgumentException. ToDeviceCommandResponseCode maps the parsed code onto the generic
 * command result.
 */
using System;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Device.Commands;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.CycleOps
{
    public class ControlPointValue : BaseCharacteristicValue
    {
        public ControlPointValue(byte[] data) : base(BleApi.Characteristics.CycleOpsControlPoint, data)
        {
            // The length check comes before any parsing so every offset read below, up to byte 9,
            // stays in range. Null data also fails here, and the null-conditional keeps message
            // formatting from throwing.
            if (data == null || data.Length != 10)
                throw new ArgumentException($"Invalid data for {Id.ToLogString()} {data?.ToHexString()}.", "data");

            ResponseCode = (ResponseCode)BitConvertHelper.ToUInt16(data, 0);

            RequestCommand = (ControlPointOpCode)BitConvertHelper.ToUInt16(data, 2);

            // ResponseData is a separate array, so later changes to the input buffer do not alter
            // the parsed payload.
            ResponseData = new byte[6];
            Array.Copy(data, 4, ResponseData, 0, 6);

            // Fields are already assigned when this check runs. Any code other than these four
            // throws, so a constructed instance only ever carries one of them.
            if (ResponseCode != ResponseCode.Success && ResponseCode != ResponseCode.OperationFailed && ResponseCode != ResponseCode.OperationNotSupported && ResponseCode != ResponseCode.InvalidParameters)
                throw new ArgumentException($"Unknown {Id.ToLogString()} response code received: {ResponseCode}\n{data.ToHexString()}.", "data");

            switch (RequestCommand)
            {
                case ControlPointOpCode.SetGearRatio:
                case ControlPointOpCode.GetGearRatio:
                    // The gear ratio is sent in hundredths, so a raw value of 250 becomes 2.5.
                    GearRatio = BitConvertHelper.ToUInt16(ResponseData, 0) / 100.0;
                    break;
                case ControlPointOpCode.MeasuredRollDownTimeIndication:
                case ControlPointOpCode.GetCalibrationValue:
                    CalibrationValue = BitConvertHelper.ToUInt16(ResponseData, 0);
                    // Payload byte 5 is byte 9 of the packet, the last one.
                    Status = (ResponseStatus)BitConvertHelper.ToUInt8(ResponseData, 5);
                    break;
                case ControlPointOpCode.SetControlAndTarget:
                case ControlPointOpCode.GetControlAndTarget:
                    // Payload byte 0 selects the control type, and payload bytes 1-4 are its
                    // parameters.
                    RequestControlType = (ControlType)BitConvertHelper.ToUInt8(ResponseData, 0);
                    var paramBytes = new byte[4];
                    Array.Copy(ResponseData, 1, paramBytes, 0, 4);
                    Status = (ResponseStatus)BitConvertHelper.ToUInt8(ResponseData, 5);

                    // Other control types leave both parameter objects null, so TargetPower,
                    // TargetSlope and TargetWeight read as null.
                    switch (RequestControlType)
                    {
                        case ControlType.ManualPower:
                            PowerParams = new PowerParams(paramBytes);
                            break;
                        case ControlType.ManualSlope:
                            SlopeParams = new SlopeParams(paramBytes);
                            break;
                    }
                    break;
                // These op codes carry nothing decoded here, so the optional fields stay null and
                // Status keeps its default.
                case ControlPointOpCode.GetWheelCircumference:
                case ControlPointOpCode.BeamOutOfBoundsIndication:
                case ControlPointOpCode.SetHubAddress:
                case ControlPointOpCode.GetHubAddress:
                case ControlPointOpCode.PairToHub:
                default:
                    break;
            }
        }
        
        public ResponseCode ResponseCode {get;}
        public ControlPointOpCode RequestCommand{get;}
        public byte[] ResponseData{get;}
        /// <summary>
        /// Holds a value only for the two gear ratio op codes.
        /// </summary>
        public double? GearRatio {get;}
        /// <summary>
        /// Set only for the calibration and control-and-target op codes; otherwise it is the enum's
        /// default value.
        /// </summary>
        public ResponseStatus Status{get;}
        public ushort? CalibrationValue {get;}
        
        public ControlType RequestControlType{get;}
        
        public PowerParams PowerParams { get; }
        public short? TargetPower => PowerParams?.Power;
        
        public SlopeParams SlopeParams { get; }
        public double? TargetSlope => SlopeParams?.Slope;
        public double? TargetWeight => SlopeParams?.UserWeight;

        public override CommandResponseCode ToDeviceCommandResponseCode()
        {
            switch (ResponseCode)
            {
                case ResponseCode.Success:
                    return CommandResponseCode.Success;
                case ResponseCode.InvalidParameters:
                    return CommandResponseCode.InvalidParameter;
                case ResponseCode.OperationNotSupported:
                    return CommandResponseCode.NotSupported;
                case ResponseCode.OperationFailed:
                    return CommandResponseCode.OperationFailed;
                default:
                    return CommandResponseCode.UnexpectedResult;
            }
        }

    }
}
