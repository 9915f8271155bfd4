/*
 * Carries user and bike weight for a system weight packet. Weights are clamped to what an unsigned
 * 16-bit field in hundredths can hold, written rounded as two ushorts in user-then-bike order, and
 * decoded by dividing by 100. Instances come from the device environment, from explicit weights,
 * or from four received bytes.
 */
using System;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Utils.IO;
using PeldaRia.Maths;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.CycleOps
{
  public class SystemWeightParams : BaseParams
  {
    /// <summary>
    /// Weights travel in hundredths, so 72.346 is sent as 7235 after rounding.
    /// </summary>
    private const double WeightScale = 100;

    public double UserWeight { get; private set; }

    public double BikeWeight { get; private set; }

    public SystemWeightParams(IDeviceEnvironment environment) : base(environment)
    {
      Init(environment.UserWeight, environment.BikeWeight);
    }

    public SystemWeightParams(double userWeight, double bikeWeight)
    {
      Init(userWeight, bikeWeight);
    }

    /// <summary>
    /// Decoding skips the clamp, since a ushort divided by 100 already lies between 0 and 655.35.
    /// </summary>
    public SystemWeightParams(byte[] data) : base(data, 4)
    {
      UserWeight = BitConvertHelper.ToUInt16(data, 0) / WeightScale;
      BikeWeight = BitConvertHelper.ToUInt16(data, 2) / WeightScale;
    }

    /// <summary>
    /// Both weights feed the hash, combined with multiply-by-397 and XOR inside unchecked.
    /// </summary>
    public override int GetHashCode()
    {
      unchecked
      {
        int hashCode = UserWeight.GetHashCode();
        hashCode = (hashCode * 397) ^ BikeWeight.GetHashCode();
        return hashCode;
      }
    }

    protected override byte[] GenerateBytes()
    {
      var stream = new MemoryStreamWriter();
      stream.Write((ushort) Math.Round(UserWeight * WeightScale));
      stream.Write((ushort) Math.Round(BikeWeight * WeightScale));
      return stream.GetBytes();
    }

    /// <summary>
    /// Negative weights become 0 and anything above 655.35 is capped, so 700 is stored as 655.35
    /// and its rounded value 65535 still fits a ushort.
    /// </summary>
    private void Init(double userWeight, double bikeWeight)
    {
      UserWeight = VTMath.Clamp(userWeight, 0, ushort.MaxValue / WeightScale);
      BikeWeight = VTMath.Clamp(bikeWeight, 0, ushort.MaxValue / WeightScale);
    }
  }

  public static class SystemWeightParamsExtension
  {
    public static string ToLogString(this SystemWeightParams param)
    {
      return $"{param.GetType()} [user: {param.UserWeight}, bike: {param.BikeWeight}]";
    }
  }
}
