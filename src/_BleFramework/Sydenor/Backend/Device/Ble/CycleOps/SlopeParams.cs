/*
 * Holds a target slope with the user weight and packs both into four bytes: weight in hundredths
 * first, then slope in thousandths, each as a signed 16-bit value. The byte constructor reads the
 * same layout back and divides out the scales. The service builds one per slope command and caches
 * the one the device confirms.
 */
using System;
using Sydenor.Backend.Utils.IO;
using PeldaRia.Utils;
using PeldaRia.Maths;
using Sydenor.Backend.Device.Ble.Characteristic;

namespace Sydenor.Backend.Device.Ble.CycleOps
{
  public class SlopeParams : BaseParams
  {
    public Double Slope { get; }

    public Double UserWeight { get; }

    public SlopeParams(Double targetSlope, Double userWeight)
    {
      Slope = targetSlope;
      UserWeight = userWeight;
    }

    public SlopeParams(byte[] data) : base(data, 4)
    {
      UserWeight = BitConvertHelper.ToInt16(data, 0) / 100.0;
      Slope = BitConvertHelper.ToInt16(data, 2) / 1000.0;
    }

    /// <summary>
    /// Both fields feed the hash, combined with the usual multiply-by-397 and XOR step inside
    /// unchecked so the overflow wraps.
    /// </summary>
    public override int GetHashCode()
    {
      unchecked
      {
        int hashCode = Slope.GetHashCode();
        hashCode = (hashCode * 397) ^ UserWeight.GetHashCode();
        return hashCode;
      }
    }

    protected override byte[] GenerateBytes()
    {
      // The casts truncate rather than round: 75.0 becomes 7500, and a slope of 2.5005 becomes
      // 2500 rather than 2501.
      var weight = (Int16) (UserWeight * 100);
      var slope = (Int16) (Slope * 1000);

      var stream = new MemoryStreamWriter();
      stream.Write(weight);
      stream.Write(slope);
      return stream.GetBytes();
    }
  }

  public static class SlopeParamsExtension
  {
    public static string ToLogString(this SlopeParams param)
    {
      return $"{param.GetType()} [w: {param.UserWeight}, s: {param.Slope}]";
    }
  }
}
