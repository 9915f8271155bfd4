/*
 * Carries the simulation-mode inputs: total weight plus rolling and wind resistance coefficients.
 * It encodes them as three unsigned 16-bit fixed-point values for the sim-mode packet.
 */
using PeldaRia.Maths;
using PeldaRia.Utils;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;

namespace Sydenor.Backend.Device.Ble.Wahoo
{
    public class SimParams : BaseParams
    {
        public double TotalWeight { get; private set; }
        public double Crr { get; private set; }
        public double Cw { get; private set; }

        /// <summary>
        /// Takes all three values from the environment and also passes the environment to the base
        /// constructor.
        /// </summary>
        public SimParams(IDeviceEnvironment environment) : base(environment)
        {
            Init(environment.TotalWeight, environment.RollingResistanceCoefficient, environment.WindResistanceCoefficient);
        }

        public SimParams(double totalWeight, double crr, double cw)
        {
            Init(totalWeight, crr, cw);
        }

        public override int GetHashCode()
        {
            // Combines the three fields with the multiplier 397, so parameter sets that differ in
            // any field usually hash differently.
            return (((TotalWeight.GetHashCode() * 397) ^ Crr.GetHashCode()) * 397) ^ Cw.GetHashCode();
        }

        protected override byte[] GenerateBytes()
        {
            var writer = new Utils.IO.MemoryStreamWriter();
            // Weight goes out in hundredths, Crr in ten-thousandths and Cw in thousandths, each
            // truncated by the cast. For example, 80, 0.004 and 0.51 become 8000, 40 and 510, six
            // bytes in total.
            writer.Write((ushort)(TotalWeight * 100));
            writer.Write((ushort)(Crr * 10000));
            writer.Write((ushort)(Cw * 1000));
            return writer.GetBytes();
        }

        private void Init(double totalWeight, double crr, double cw)
        {
            TotalWeight = totalWeight;
            Crr = crr;
            Cw = cw;
        }
    }

    public static class SimParamsExtension
    {
        public static string ToLogString(this SimParams param)
        {
            return $"{param.GetType()} [w: {param.TotalWeight}, crr: {param.Crr}, cw: {param.Cw}]";
        }
    }
}
