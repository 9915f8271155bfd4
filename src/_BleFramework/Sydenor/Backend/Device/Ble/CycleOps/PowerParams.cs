/*
 * Holds a target power for the CycleOps control point, clamped to the signed 16-bit range. It
 * serialises the power as a 16-bit value followed by two zero bytes. The byte constructor reads
 * the power back from the first two of the four bytes.
 */
using System;
using Sydenor.Backend.Utils.IO;
using PeldaRia.Maths;
using PeldaRia.Utils;
using Sydenor.Backend.Device.Ble.Characteristic;

namespace Sydenor.Backend.Device.Ble.CycleOps
{
  public class PowerParams : BaseParams
  {
    public Int16 Power { get; }

    public PowerParams(int power)
    {
      // Clamping instead of casting keeps large requests at the limit: 40000 becomes 32767 and
      // -40000 becomes -32768.
      Power = (Int16)VTMath.Clamp(power, Int16.MinValue, Int16.MaxValue);
    }

    public PowerParams(byte[] data) : base(data, 4)
    {
      Power = BitConvertHelper.ToInt16(data, 0);
    }

    /// <summary>
    /// The hash covers only the power, the sole field.
    /// </summary>
    public override int GetHashCode()
    {
      return Power.GetHashCode();
    }

    protected override byte[] GenerateBytes()
    {
      var stream = new MemoryStreamWriter();
      stream.Write((Int16) Power);
      stream.Write((byte) 0);
      stream.Write((byte) 0);
      return stream.GetBytes();
    }
  }

  public static class PowerParamsExtension
  {
    public static string ToLogString(this PowerParams param)
    {
      return $"{param.GetType()} [power: {param.Power}]";
    }
  }
}
