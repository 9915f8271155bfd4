/*
 * Parses a four-byte spin-down speed range from the device into minimum and maximum speeds in
 * metres per second. The type is read-only and cannot be encoded back into bytes.
 */
using System;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Utils.IO;
using PeldaRia.Utils;
using PeldaRia.Utils.Units;

namespace Sydenor.Backend.Device.Ble.Ftms
{
    public class SpinDownParams : BaseParams
    {
        public double SpeedMin { get; }
        public double SpeedMax { get; }

        /// <summary>
        /// Each field is an unsigned 16-bit value in 0.01 km/h, minimum first. For example, raw
        /// 2000 is 20 km/h, about 5.56 m/s.
        /// </summary>
        public SpinDownParams(byte[] data) : base(data, 4)
        {
            SpeedMin = UnitConverter.ConvertSpeed(BitConvertHelper.ToUInt16(data, 0) * 0.01,
                Unit.KilometersPerHour, Unit.MetersPerSecond); // metry na sekundu
            SpeedMax = UnitConverter.ConvertSpeed(BitConvertHelper.ToUInt16(data, 2) * 0.01,
                Unit.KilometersPerHour, Unit.MetersPerSecond); // metry na sekundu
        }

        protected override byte[] GenerateBytes()
        {
            // Every attempt to encode these params throws.
            throw new NotSupportedException("SpinDownParams are read-only.");
        }
    }

    public static class SpinDownParamsExtension
    {
        public static string ToLogString(this SpinDownParams param)
        {
            return $"SpinDownParams[min: {param.SpeedMin}, max: {param.SpeedMax}]";
        }
    }
}
