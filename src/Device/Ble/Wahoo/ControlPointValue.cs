/*
 * Parses a control-point characteristic value and maps responses to the generic command result.
 * Byte 0 equal to 1 marks a response: byte 1 then echoes the request opcode, byte 2 is the
 * response code, optional byte 3 is a status, and any remaining bytes are payload. For erg and
 * grade responses with at least two payload bytes, the payload is decoded back into PowerParams or
 * SlopeParams, the same types WahooFactory encodes into outgoing packets.
 */
using System;
using PeldaRia.Utils;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device.Ble.Wahoo
{
    public class ControlPointValue : BaseCharacteristicValue
    {
        private readonly ControlPointOpCode requestCode;
        private readonly ResponseCode response;

        public bool IsResponse { get; }
        public ResponseCode ResponseCode { get; }
        public ResponseStatusCode? ResponseStatus { get; }
        public byte[] ResponseData { get; }

        public PowerParams PowerParams { get; }
        public ushort? TargetPower => PowerParams?.Power;

        public SlopeParams SlopeParams { get; }
        public double? TargetSlope => SlopeParams?.Slope;


        /// <summary>
        /// Returns None for non-response values, since requestCode is only assigned when byte 0
        /// marks a response.
        /// </summary>
        public ControlPointOpCode RequestCode => IsResponse ? requestCode : ControlPointOpCode.None;

        // =================================================================================================================

        public ControlPointValue(byte[] data) : base(BleApi.Characteristics.WahooControlPoint, data)
        {
            // Null or empty data is rejected up front because byte 0 is always read.
            if (data == null
                || data.Length == 0)
            {
                throw new ArgumentException("Invalid data for " + Id.ToLogString() + " " + data?.ToHexString() + ".", "data");
            }

            IsResponse = data.ToUInt8(0) == 1;

            if (IsResponse)
            {
                // A response must include the opcode and response-code bytes, so fewer than three
                // bytes throws.
                if (data.Length < 3)
                {
                    throw new ArgumentException("Invalid data for " + Id.ToLogString() + ". "
                                                                    + "If Response code is " + ControlPointOpCode.Response + ", "
                                                                    + "data must contain at least 3 bytes " + data.ToHexString() + ".", "data");
                }

                requestCode = (ControlPointOpCode)data.ToUInt8(1);
                ResponseCode = (ResponseCode)data.ToUInt8(2);

                if (data.Length > 3)
                {
                    ResponseStatus = (ResponseStatusCode)data.ToUInt8(3);

                    // A four-byte response yields an empty ResponseData; with six bytes, the
                    // payload is bytes 4 and 5.
                    var responseDataLength = data.Length - 4;

                    ResponseData = new byte[responseDataLength];

                    Array.Copy(data, 4, ResponseData, 0, responseDataLength);

                    switch (RequestCode)
                    {
                        case ControlPointOpCode.SetErgMode:
                        {
                            // Params are decoded only from at least two payload bytes, the width
                            // PowerParams and SlopeParams read. Otherwise they stay null, and
                            // TargetPower or TargetSlope return null.
                            if (ResponseData.Length <= 1)
                                break;
                            PowerParams = new PowerParams(ResponseData);
                            break;
                        }

                        case ControlPointOpCode.SetGrade:
                        {
                            if (ResponseData.Length <= 1)
                                break;
                            SlopeParams = new SlopeParams(ResponseData);
                            break;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Success, unsupported operation and failed authentication map directly. A trainer error
        /// maps by status: invalid parameter or range error gives InvalidParameter, and wrong state
        /// or wrong mode gives OperationFailed. Any other status, a missing status or an unlisted
        /// response code ends as UnexpectedResult.
        /// </summary>
        public override CommandResponseCode ToDeviceCommandResponseCode()
        {
            switch (ResponseCode)
            {
                case ResponseCode.Success: return CommandResponseCode.Success;
                case ResponseCode.OperationNotSupported:
                    return CommandResponseCode.NotSupported;

                case ResponseCode.AuthenticateFailed:
                    return CommandResponseCode.OperationFailed;

                case ResponseCode.TrainerError:
                    switch (ResponseStatus)
                    {
                        case ResponseStatusCode.InvalidParam:
                        case ResponseStatusCode.RangeError:
                            return CommandResponseCode.InvalidParameter;

                        case ResponseStatusCode.WrongState:
                        case ResponseStatusCode.WrongMode:
                            return CommandResponseCode.OperationFailed;
                    }

                    break;
            }

            return CommandResponseCode.UnexpectedResult;
        }
    }
}
