/*
 * Parses responses from the system weight characteristic. Byte 0 must be 0x80, byte 1 names the
 * answered command and byte 2 the result. A successful get-weight answer must be exactly seven
 * bytes, and its last four decode into weight parameters. Each failed check throws an
 * ArgumentException carrying the characteristic id and raw bytes, and the result maps to a command
 * response code through an extension method.
 */
using System;
using System.Linq;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Device.Ble.Ftms;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Utils;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.CycleOps
{
  public class SystemWeightValue : BaseCharacteristicValue
  {
    /// <summary>
    /// Marker expected in byte 0 of every response; any other value throws.
    /// </summary>
    public const int ResponseCode = 0x80;

    private readonly SystemWeightCommands command;
    public SystemWeightCommands Command
    {
      get { return command; }
    }

    private readonly ControlPointResponseValue resultCode;
    public ControlPointResponseValue ResultCode
    {
      get { return resultCode; }
    }

    public SystemWeightParams WeightParams { get; }

    public SystemWeightValue(byte[] data) : base(BleApi.Characteristics.CycleOpsFtmsSystemWeight, data)
    {
      if (data == null || data.Length < 3)
      {
        throw CreateException("Invalid data length");
      }

      if (BitConvertHelper.ToUInt8(data, 0) != ResponseCode)
      {
        throw CreateException("Invalid first byte");
      }

      // A command byte that TryConvert cannot map to a defined member throws here, and so does an
      // unmapped result byte below.
      if (!EnumUtils<SystemWeightCommands>.TryConvert(BitConvertHelper.ToUInt8(data, 1), out command))
      {
        throw CreateException("Unknown command response");
      }

      if (!EnumUtils<ControlPointResponseValue>.TryConvert(BitConvertHelper.ToUInt8(data, 2), out resultCode))
      {
        throw CreateException("Unknown result code response");
      }

      // Only a successful get answer carries weights; every other response leaves WeightParams
      // null.
      if (Command == SystemWeightCommands.GetSystemWeight && ResultCode == ControlPointResponseValue.Success)
      {
        if (data.Length != 7)
        {
          throw CreateException($"Data for command [{Command}] must contains 7 bytes");
        }

        WeightParams = new SystemWeightParams(data.Skip(3).ToArray());
      }
    }
    
    public override CommandResponseCode ToDeviceCommandResponseCode()
    {
      return ResultCode.ToDeviceCommandResponseCode();
    }
    
    /// <summary>
    /// Returns the exception rather than throwing it, so each check throws at its own line and the
    /// stack trace points there.
    /// </summary>
    private ArgumentException CreateException(string text)
    {
      return new ArgumentException($"Invalid data for {Id.ToLogString()}. {text} {RawData?.ToHexString()}.");
    }
  }
}
