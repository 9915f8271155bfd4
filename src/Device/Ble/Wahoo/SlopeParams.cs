/*
 * Holds a slope clamped to the range -1 to 0.9999 and converts it to and from an unsigned 16-bit
 * value, computed as (slope + 1) * 32768.
 */
using PeldaRia.Maths;
using PeldaRia.Utils;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Utils.IO;

namespace Sydenor.Backend.Device.Ble.Wahoo
{
    public class SlopeParams : BaseParams
    {
        private const double SlopeMin = -1.0f;
        /// <summary>
        /// The upper bound stays below 1 so the encoded value never reaches 65536: 0.9999 encodes
        /// to 65532.
        /// </summary>
        private const double SlopeMax = 0.9999;

        public double Slope { get; }

        public SlopeParams(double targetSlope)
        {
            if (targetSlope < SlopeMin) targetSlope = SlopeMin;
            if (targetSlope > SlopeMax) targetSlope = SlopeMax;
            Slope = targetSlope;
        }

        public SlopeParams(byte[] data) : base(data, 2)
        {
            // Inverse of GenerateBytes: 34406 / 65536 * 2 - 1 gives about 0.05.
            Slope = (data.ToUInt16(0) / 65536.0) * 2.0 - 1.0;
        }

        public override int GetHashCode()
        {
            return Slope.GetHashCode();
        }

        protected override byte[] GenerateBytes()
        {
            // Slope 0.05 gives 1.05 * 32768 = 34406.4, truncated to 34406; slope -1 gives 0.
            var toSend = (ushort)((VTMath.Clamp(Slope, SlopeMin, SlopeMax) + 1.0) * 32768);
            var writer = new MemoryStreamWriter();
            writer.Write(toSend);
            return writer.GetBytes();
        }
    }

    public static class SlopeParamsExtension
    {
        public static string ToLogString(this SlopeParams param)
        {
            return $"{param.GetType()} [s: {param.Slope}]";
        }
    }
}
