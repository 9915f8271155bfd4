/*
 * Encodes and decodes a track-resistance request as seven payload bytes. These are four 0xFF
 * bytes, the grade as an unsigned 16-bit value offset by 200 in 0.01 steps, and the
 * rolling-resistance coefficient as one byte in 0.00005 steps. The coefficient can come from the
 * device environment or be given directly.
 */
#region

using System;
using PeldaRia.Maths;
using PeldaRia.Utils;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Utils.IO;

#endregion

namespace Sydenor.Backend.Device.Tacx
{
    public class SlopeParams : BaseParams
    {
        /// <summary>
        /// One coefficient unit is 0.00005, so a byte can express up to 255 × 0.00005 = 0.01275;
        /// CrrMax of 0.0127 stays within that.
        /// </summary>
        private readonly double crrResolution = 5 * Math.Pow(10, -5);

        private const int SlopeMin = -200;
        private const int SlopeMax = 200;
        private const double SlopeResolution = 0.01;
        private const double SlopeOffset = 200;

        private const double CrrMin = 0;
        private const double CrrMax = 0.0127;

        public double Slope { get; private set; }
        public double Crr { get; private set; }

        public SlopeParams(double targetSlope, IDeviceEnvironment deviceEnvironment) : base(deviceEnvironment)
        {
            Init(targetSlope, deviceEnvironment.RollingResistanceCoefficient);
        }

        public SlopeParams(double targetSlope, double crr)
        {
            Init(targetSlope, crr);
        }

        public SlopeParams(byte[] data) : base(data, 7)
        {
            // Inverse of GenerateBytes: a raw grade of 20500 gives 20500 × 0.01 − 200 = 5.
            Slope = BitConvertHelper.ToUInt16(data, 4) * SlopeResolution - SlopeOffset;
            Crr = BitConvertHelper.ToUInt8(data, 6) * crrResolution;
        }

        protected override byte[] GenerateBytes()
        {
            // Example: a slope of 5 gives (5 + 200) / 0.01 = 20500, and a coefficient of 0.004
            // gives 80. The offset keeps the −200 to 200 range non-negative for the unsigned
            // field.
            var slopeVal = Math.Round((Slope + SlopeOffset) / SlopeResolution);
            var crrVal = Math.Round(Crr / crrResolution);

            var mw = new MemoryStreamWriter();
            mw.Write((byte) 0xFF);
            mw.Write((byte) 0xFF);
            mw.Write((byte) 0xFF);
            mw.Write((byte) 0xFF);
            mw.Write((ushort) slopeVal);
            mw.Write((byte) crrVal);

            return mw.GetBytes();
        }

        public override int GetHashCode()
        {
            return Slope.GetHashCode();
        }

        private void Init(double targetSlope, double crr)
        {
            // The target is multiplied by 100 before clamping, e.g. 0.05 becomes 5, and the result
            // is limited to −200 through 200.
            Slope = (targetSlope * 100).Clamp(SlopeMin, SlopeOffset);
            // Clamped to 0–0.0127 so that the encoded byte stays within 0–254.
            Crr = crr.Clamp(CrrMin, CrrMax);
        }
    }

    public static class SlopeParamsExtension
    {
        public static string ToLogString(this SlopeParams param)
        {
            return string.Format("{0} [s: {1}, crr: {2}]", param.GetType(), param.Slope, param.Crr);
        }
    }
}
