/*
 * Serializable bike settings: weight, wheel circumference, gear list and device-set configuration,
 * plus static bounds and defaults for weight and circumference.
 */
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.DeviceSet
{
    [System.Serializable]
    public class BikeData
    {
        [System.NonSerialized]
        public static readonly MinMaxDefault<int> MmdWeight = new MinMaxDefault<int>(5, 50, 10);
        [System.NonSerialized]
        public static readonly MinMaxDefault<double> MmdCircumference = new MinMaxDefault<double>(double.Epsilon, 10, 2.1);

        public double Weight;
        public double WheelCircumference;
        public GearData[] Gears;

        /// <summary>
        /// Builds a new object on every read, so callers may change it freely: weight 10,
        /// circumference 2.1 and the gears from GearSet.DefaultGears.
        /// </summary>
        public static BikeData DefaultBikeData
        {
            get
            {
                return new BikeData()
                {
                    Weight = MmdWeight.Default,
                    WheelCircumference = MmdCircumference.Default,
                    Gears = GearSet.DefaultGears().ToArray()
                };
            }
        }
        /// <summary>
        /// BikeDeviceSet config
        /// </summary>
        public BikeDeviceSetData BikeDeviceSet = new BikeDeviceSetData();
    }
}
