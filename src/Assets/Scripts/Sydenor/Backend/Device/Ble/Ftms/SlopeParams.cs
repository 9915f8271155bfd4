/*
 * Holds the bike simulation values: wind speed, slope, and the rolling and wind resistance
 * coefficients. It converts them to and from a six-byte payload of two signed 16-bit fields and
 * two unsigned bytes. Values are stored as given and are only scaled, clamped and truncated when
 * encoded. Instances come from a target slope plus the device environment, from four explicit
 * values, or from received bytes.
 */
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Utils.IO;
using PeldaRia.Maths;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.Ftms
{
    public class SlopeParams : BaseParams
    {
        public double WindSpeed { get; private set; }
        public double Slope { get; private set; }
        public double RollingResistanceCoefficient { get; private set; }
        public double WindResistanceCoefficient { get; private set; }

        public SlopeParams(double targetSlope, IDeviceEnvironment deviceEnvironment) : base(deviceEnvironment)
        {
            // Only the slope comes from the caller; the other three values are read from the
            // environment.
            Init(deviceEnvironment.WindSpeed, targetSlope, deviceEnvironment.RollingResistanceCoefficient, deviceEnvironment.WindResistanceCoefficient);
        }

        public SlopeParams(double windSpeed, double slope, double rollingResistanceCoefficient, double windResistanceCoefficient)
        {
            Init(windSpeed, slope, rollingResistanceCoefficient, windResistanceCoefficient);
        }

        /// <summary>
        /// Passes 6 to the base as the payload length. Fields sit at offsets 0 and 2 (16-bit) and 4
        /// and 5 (one byte each).
        /// </summary>
        public SlopeParams(byte[] data) : base(data, 6)
        {
            // Scales: wind 0.001, slope 0.0001, rolling coefficient 0.0001, wind coefficient 0.01.
            // For example, a raw slope of 500 reads as 0.05.
            WindSpeed = BitConvertHelper.ToInt16(data, 0) * 0.001;
            Slope = BitConvertHelper.ToInt16(data, 2) * 0.0001;
            RollingResistanceCoefficient = BitConvertHelper.ToUInt8(data, 4) * 0.0001;           
            WindResistanceCoefficient = BitConvertHelper.ToUInt8(data, 5) * 0.01;
        }

        protected override byte[] GenerateBytes()
        {
            // Wind speed is scaled and cast with no clamp; the cast drops any fraction.
            var wind = (short)(WindSpeed * 1000);
            // The other three values are clamped to their field range, then cast, which truncates
            // toward zero. Slope 0.05 gives 500, a rolling coefficient above 0.0255 encodes as
            // 255, and a wind coefficient of 0.51 as 51.
            var slope = (short)VTMath.Clamp(Slope * 10000, short.MinValue, short.MaxValue);
            var rollingResistance = (byte)VTMath.Clamp(RollingResistanceCoefficient * 10000, byte.MinValue, byte.MaxValue);
            var windResistance = (byte)VTMath.Clamp(WindResistanceCoefficient * 100, byte.MinValue, byte.MaxValue);

            var writer = new MemoryStreamWriter();
            writer.Write(wind);
            writer.Write(slope);
            writer.Write(rollingResistance);
            writer.Write(windResistance);

            return writer.GetBytes();
        }

        public override int GetHashCode()
        {
            // Folds the four values in order, multiplying by 397 each step; unchecked lets the
            // products wrap.
            unchecked
            {
                var hashCode = WindSpeed.GetHashCode();
                hashCode = (hashCode * 397) ^ Slope.GetHashCode();
                hashCode = (hashCode * 397) ^ RollingResistanceCoefficient.GetHashCode();
                hashCode = (hashCode * 397) ^ WindResistanceCoefficient.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// Stores values without checks; range limits apply only in GenerateBytes.
        /// </summary>
        private void Init(double windSpeed, double slope, double rollingResistanceCoefficient, double windResistanceCoefficient)
        {
            WindSpeed = windSpeed;
            Slope = slope;
            RollingResistanceCoefficient = rollingResistanceCoefficient;
            WindResistanceCoefficient = windResistanceCoefficient;
        }
    }

    public static class SimulationParamsExtension
    {
        public static string ToLogString(this SlopeParams param)
        {
            return $"{param.GetType()} [ws: {param.WindSpeed}, s: {param.Slope}, " +
                   $"crr: {param.RollingResistanceCoefficient}, wrc: {param.WindResistanceCoefficient}]";
        }       
    }
}
