/*
 * Holds rider and bike weight in kilograms, clamped when constructed, and encodes them as two
 * bytes of whole kilograms, rider first.
 */
using System;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Utils.IO;
using PeldaRia.Maths;

namespace Sydenor.Backend.Device.Ble.Elite
{
    public class SystemWeightParams : BaseParams
    {
        /// <summary>
        /// The upper limits, 150 and 50, keep each encoded value below the byte maximum of 255.
        /// </summary>
        private const double RiderWeightMin = 0; // Kg
        private const double RiderWeightMax = 150; // Kg
        private const double BikeWeightMin = 0; // Kg
        private const double BikeWeightMax = 50; // Kg

        public double RiderWeight { get; private set; }
        public double BikeWeight { get; private set; }

        public SystemWeightParams(IDeviceEnvironment environment) : base(environment)
        {
            Init(environment.UserWeight, environment.BikeWeight);
        }

        /// <summary>
        /// This overload passes no environment to the base constructor.
        /// </summary>
        public SystemWeightParams(double userWeight, double bikeWeight)
        {
            Init(userWeight, bikeWeight);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplies the rider hash by 397 and XORs in the bike hash; unchecked lets the
                // product wrap on overflow.
                return (RiderWeight.GetHashCode()*397) ^ BikeWeight.GetHashCode();
            }
        }

        protected override byte[] GenerateBytes()
        {
            var writer = new MemoryStreamWriter();
            // Math.Round rounds halves to even by default, so 72.5 becomes 72 and 73.5 becomes 74.
            writer.Write((byte)Math.Round(RiderWeight));
            writer.Write((byte)Math.Round(BikeWeight));
            return writer.GetBytes();
        }

        private void Init(double userWeight, double bikeWeight)
        {
            // Out-of-range input snaps to the nearest limit; for example, a rider at 180 becomes
            // 150 and a bike at -2 becomes 0.
            RiderWeight = VTMath.Clamp(userWeight, RiderWeightMin, RiderWeightMax);
            BikeWeight = VTMath.Clamp(bikeWeight, BikeWeightMin, BikeWeightMax);
        }
    }

    public static class SystemWeightParamsExtension
    {
        public static string ToLogString(this SystemWeightParams param)
        {
            return $"{param.GetType()} [rider: {param.RiderWeight}, bike: {param.BikeWeight}]";
        }
    }
}
