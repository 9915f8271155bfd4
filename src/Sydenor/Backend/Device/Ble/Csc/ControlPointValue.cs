/*
 * Parses a notification from the speed-and-cadence control point into the answered request op
 * code, a result value and, for the supported-sensor-locations request, its trailing bytes. It
 * also maps the result onto the command layer's response codes. The constructor throws on a
 * payload that is null, shorter than three bytes, or whose first byte is not the response op code.
 * So every instance it returns carries a request op code and a result value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Device.Commands;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.Csc
{
  public class ControlPointValue : Characteristic.BaseCharacteristicValue
  {
    public ControlPointOpCodes RequestOpCode { get; }

    public ControlPointResponseValue ResponseValue { get; }

    public byte[] ResponseParameter { get; }

    /// <summary>
    /// Byte 0 must be the response op code, byte 1 echoes the request being answered and byte 2
    /// holds the result. Bytes after that are kept only when the request was the sensor-locations
    /// query.
    /// </summary>
    public ControlPointValue(byte[] data) : base(BleApi.Characteristics.ScControlPoint, data)
    {
      if (data == null || data.Length < 3)
      {
        throw new ArgumentException($"Invalid data for {Id.ToLogString()} {data?.ToHexString()}.", nameof(data));
      }

      var resultValue = (ControlPointOpCodes) BitConvertHelper.ToUInt8(data, 0);
      if (resultValue == ControlPointOpCodes.ResponseCode)
      {
        RequestOpCode = (ControlPointOpCodes) BitConvertHelper.ToUInt8(data, 1);
        ResponseValue = (ControlPointResponseValue) BitConvertHelper.ToUInt8(data, 2);

        if (RequestOpCode == ControlPointOpCodes.RequestSupportedSensorLocations && data.Length > 3)
        {
          // For a five-byte answer to the sensor-locations request, bytes 3 and 4 are copied here,
          // one location per byte.
          ResponseParameter = new byte[data.Length - 3];
          Array.Copy(data, 3, ResponseParameter, 0, ResponseParameter.Length);
        }
      }
      else
      {
        throw new ArgumentException($"Invalid ScControlPoint op code received: {resultValue}, should be {ControlPointOpCodes.ResponseCode}\n{data.ToHexString()}.", nameof(data));
      }
    }

    /// <summary>
    /// Any result byte outside the four listed members falls through to UnexpectedResult.
    /// </summary>
    public override CommandResponseCode ToDeviceCommandResponseCode()
    {
      switch (ResponseValue)
      {
        case ControlPointResponseValue.Success:
          return CommandResponseCode.Success;
        case ControlPointResponseValue.NotSupported:
          return CommandResponseCode.NotSupported;
        case ControlPointResponseValue.InvalidParameter:
          return CommandResponseCode.InvalidParameter;
        case ControlPointResponseValue.OperationFailed:
          return CommandResponseCode.OperationFailed;
      }
      return CommandResponseCode.UnexpectedResult;
    }
    
    /// <summary>
    /// Null means the response answers some other request. An empty list means the device answered
    /// the sensor-locations request without any location bytes.
    /// </summary>
    public IEnumerable<SensorLocation> SupportedSensorLocation
    {
      get
      {
        if (RequestOpCode != ControlPointOpCodes.RequestSupportedSensorLocations)
          return null;
        return ResponseParameter?.Select(b => (SensorLocation) b) ?? new List<SensorLocation>();
      }
    }
  }
}
