/*
 * Holds one target slope as a percentage. It can be built from a number limited to -100 to 100, or
 * from a payload in hundredths of a percent, and it writes itself back as the simulation-parameter
 * payload.
 */
using AiUnity.NLog.Core;
using Sydenor.Backend.Device.Ble.Characteristic;
using PeldaRia.Logging;
using Sydenor.Backend.Utils.IO;
using PeldaRia.Maths;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Device.Ble.Ftms
{
    public class SlopeParams : BaseParams
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();
        private static readonly bool debug = log.IsDebugEnabled && AppConfig.ExtendedLog;

        public double Slope { get; }

        public SlopeParams(double slope, IDeviceEnvironment environment)
        {
            // Wind from the environment is only logged. It does not affect the stored slope or the
            // bytes written.
            if (environment != null && debug)
                log.Debug($"{GetType()} wind = {environment.Wind}, slope = {slope.ClampDecimal(-100, 100)}.");

            Slope = slope.ClampDecimal(-100, 100);
        }

        public SlopeParams(byte[] data) : base(data, sizeof(short))
        {
            // The payload is in hundredths, so a raw 250 gives a slope of 2.5.
            Slope = BitConvertHelper.ToInt16(data, 0) * 0.01;
        }

        public override int GetHashCode()
        {
            return Slope.GetHashCode();
        }

        override protected byte[] GenerateBytes()
        {
            var writer = new MemoryStreamWriter();

            // The payload is a zero 16-bit field, then the slope in hundredths, then four zero
            // bytes.
            writer.Write((short)0);
            // The cast truncates toward zero, so 2.567 is written as 256. Because the slope is
            // limited to ±100, the product of at most ±10000 always fits in a short.
            writer.Write((short)(Slope * 100));
            writer.Write((byte)0);
            writer.Write((byte)0);
            writer.Write((byte)0);
            writer.Write((byte)0);
            return writer.GetBytes();
        }
    }

    public static class SlopeParamsExtension
    {
        public static string ToLogString(this SlopeParams param)
        {
            return $"{param.GetType()} [slope: {param.Slope}]";
        }
    }
}
