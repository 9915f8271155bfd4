/*
 * Decodes the cycling power control point's response to a request and encodes crank length
 * parameters for outgoing requests. A response must start with the response opcode. It then
 * carries the opcode of the request it answers, a result byte and an optional parameter tail. The
 * result is mapped to the generic command response code. The parameter is read as a crank length
 * or a list of sensor locations, but only when the echoed request opcode matches. Crank lengths
 * travel as a 16-bit count of half units, so a raw 345 means 172.5.
 */
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Extension;
using System;
using System.Collections.Generic;
using Sydenor.Backend.Device.Commands;
using System.Linq;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.CyclingPower
{
	public class ControlPointValue : BaseCharacteristicValue
	{
		public ControlPointOpCodes RequestOpCode { get; }
		public ControlPointResponseValue ResponseValue { get; }
		public byte[] ResponseParameter { get; }

		public ControlPointValue(byte[] data) : base(BleApi.Characteristics.CyclingPowerControlPoint, data)
		{
			// Three bytes is the minimum: response opcode, echoed request opcode and result.
			if (data == null || data.Length < 3)
			{
				throw new ArgumentException($"Invalid data for {Id.ToLogString()} {data?.ToHexString()}.", nameof(data));
			}

            var opCode = (ControlPointOpCodes)BitConvertHelper.ToUInt8(data, 0);
			
			// The first opcode is the response.
			if (opCode != ControlPointOpCodes.ResponseCode)
			{
				throw new ArgumentException($"Invalid CyclingPowerControlPointResponseValue op code received: {opCode}, " +
											$"should be {Csc.ControlPointOpCodes.ResponseCode}\n" +
											$"{data.ToHexString()}.", nameof(data));
			}

			// Which request this answers; the typed accessors below check it before reading the
			// parameter.
			RequestOpCode = (ControlPointOpCodes)BitConvertHelper.ToUInt8(data, 1);
			ResponseValue = (ControlPointResponseValue)BitConvertHelper.ToUInt8(data, 2);
			// With exactly three bytes there is no parameter, and ResponseParameter stays null.
			if (data.Length > 3)
			{
				ResponseParameter = new byte[data.Length - 3];
				Array.Copy(data, 3, ResponseParameter, 0, ResponseParameter.Length);
			}
		}


		/// <summary>
		/// Any result value not listed, including unknown bytes from the device, becomes
		/// UnexpectedResult.
		/// </summary>
		public override CommandResponseCode ToDeviceCommandResponseCode()
		{
            switch(ResponseValue)
            {
	            case ControlPointResponseValue.Success:
		            return CommandResponseCode.Success;
					
	            case ControlPointResponseValue.NotSupported:
		            return CommandResponseCode.NotSupported;
					
	            case ControlPointResponseValue.InvalidParameter:
		            return CommandResponseCode.InvalidParameter;
					
	            case ControlPointResponseValue.OperationFailed:
		            return CommandResponseCode.OperationFailed;
					
	            default:
		            return CommandResponseCode.UnexpectedResult;
            }
		}


		public CrankLengthParams CrankLength
		{
			get
			{
				// Returns null when the response answers a different request. Otherwise it decodes
				// the parameter with a required size of 2.
				return RequestOpCode == ControlPointOpCodes.RequestCrankLength ? new CrankLengthParams(ResponseParameter, 2) : null;
			}
		}

		public IEnumerable<SensorLocation> SupportedSensorLocation
		{
			get
			{
				if (RequestOpCode != ControlPointOpCodes.RequestSupportedSensorLocations)
				{
					return null;
				}

				// Returns null for a different request. A matching response without parameter
				// bytes gives an empty list, and each parameter byte maps to one location.
				return ResponseParameter?.Select(b => (SensorLocation)b) ?? new List<SensorLocation>();
			}
		}
	}

    public class CrankLengthParams : BaseParams
    {
        public double CrankLength { get; private set; }

        public CrankLengthParams(double crankLength)
        {
            CrankLength = crankLength;
        }

        public CrankLengthParams(byte[] data, int requiredSize) : base(data, requiredSize)
        {
            // The raw value counts half units: 345 gives 172.5.
            CrankLength = (BitConvertHelper.ToInt16(data, 0) / 2f);
        }

        protected override byte[] GenerateBytes()
        {
            var packetWriter = new Utils.IO.MemoryStreamWriter(2);
            // Inverse of the decoding: 172.5 * 2 = 345. Math.Round rounds halves to even, so
            // 172.25 gives 344.
            packetWriter.Write((UInt16)Math.Round(CrankLength * 2));
            return packetWriter.GetBytes();
        }
    }
}
