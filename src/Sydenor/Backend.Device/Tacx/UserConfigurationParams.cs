/*
 * Holds the user-configuration values: user weight, bike weight, wheel diameter and gear ratio.
 * They come from a device environment or explicit numbers, which are clamped, or from a 7-byte
 * packet, which is decoded. GenerateBytes packs the same fields back into that layout. Weights and
 * diameter carry separate validity flags, so a missing value travels as the field's invalid marker
 * and reads back as null.
 */
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Utils.IO;
using PeldaRia.Maths;
using PeldaRia.Utils;
using System.Text;

namespace Sydenor.Backend.Device.Tacx
{
    public class UserConfigurationParams : BaseParams
    {
        #region User weight constants
        /// <summary>
        /// Each field is stored as an integer count of its resolution step; the invalid markers
        /// (all bits of the field set, or 0 for gear ratio) are reserved to mean "not set".
        /// </summary>
        private const double UserWeightMin = 0.0;
        private const double UserWeightMax = 655.34;
        private const double UserWeightResolution = 0.01;
        private const ushort UserWeightInvalidValue = 0xFFFF;
        #endregion

        #region Bike weight constants
        private const double BikeWeightMin = 0.0;
        private const double BikeWeightMax = 50.0;
        private const double BikeWeightResolution = 0.05;
        private const ushort BikeWeightInvalidValue = 0x0FFF;
        #endregion

        #region Wheel diameter constants
        private const double WheelDiameterMin = 0.0;
        private const double WheelDiameterMax = 2.54;
        private const double WheelDiameterResolution = 0.01;
        private const byte WheelDiameterInvalidValue = 0xFF;
        private const byte WheelDiameterOffsetMin = 0;
        private const byte WheelDiameterOffsetMax = 0x0A;
        private const double WheelDiameterOffsetResolution = 0.001;
        private const byte WheelDiameterNoOffset = 0x000F;
        #endregion

        #region Gear ratio constants
        private const double GearRatioMin = 0.03;
        private const double GearRatioMax = 7.65;
        private const double GearRatioResolution = 0.03;
        private const byte GearRatioInvalidValue = 0;
        #endregion

        /// <summary>
        /// The validity flags and the stored values are kept separately because the public
        /// properties turn an invalid flag into null.
        /// </summary>
        private bool wheelDiameterValid;
        private double wheelDiameter;
        private bool userWeightValid;
        private double userWeight;
        private bool bikeWeightValid;
        private double bikeWeight;

        public double? UserWeight
        {
            get { return this.userWeightValid ? this.userWeight : (double?)null; }
        }

        public double? BikeWeight
        {
            get { return this.bikeWeightValid ? this.bikeWeight : (double?)null; }
        }

        public double? WheelDiameter
        {
            get { return this.wheelDiameterValid ? this.wheelDiameter : (double?)null; }
        }

        /// <summary>
        /// A value of 0.0 means "not set", because GenerateBytes writes it as byte 0, which the
        /// decoding constructor treats as the invalid marker.
        /// </summary>
        public double GearRatio { get; private set; }

        #region Constructors
        public UserConfigurationParams(IDeviceEnvironment environment,
                                       double? gearRatio = null) : base(environment)
        {
            // The environment gives a circumference, so the diameter is derived by dividing by π,
            // e.g. 2.096 / π ≈ 0.667.
            this.Init(environment.UserWeight,
                      environment.BikeWeight,
                      environment.WheelCircumference / System.Math.PI,
                      gearRatio);
        }

        public UserConfigurationParams(double userWeight,
                                       double bikeWeight,
                                       double? wheelDiameter = null,
                                       double? gearRatio = null)
        {
            this.Init(userWeight, bikeWeight, wheelDiameter, gearRatio);
        }

        /// <summary>
        /// Layout of bytes 0–6: user weight as a 16-bit value in bytes 0–1; byte 2 unused; byte 3
        /// with the diameter offset in its low nibble and the bike weight's low 4 bits in its high
        /// nibble; byte 4 with the bike weight's high 8 bits; byte 5 the diameter; byte 6 the gear
        /// ratio.
        /// </summary>
        public UserConfigurationParams(byte[] data) : base(data, 7)
        {
            ushort uint16Tmp;
            byte uint8Value = BitConvertHelper.ToUInt8(data, 0x03);
            int lowNibble = uint8Value & 0x0F;
            int highNibble = (uint8Value & 0xF0) >> 4;
            byte uint8Hig = BitConvertHelper.ToUInt8(data, 0x04);
            byte wheelDiameter = BitConvertHelper.ToUInt8(data, 0x05);
            byte gearRatio = BitConvertHelper.ToUInt8(data, 0x06);
            uint16Tmp = BitConvertHelper.ToUInt16(data, 0x00);

            if (uint16Tmp == UserWeightInvalidValue)
            {
                this.userWeightValid = false;
            }
            else
            {
                this.userWeightValid = true;
                this.userWeight = uint16Tmp * UserWeightResolution;
            }

            // The 12-bit bike weight is split across two bytes: a high nibble of 4 and a byte of
            // 11 give 4 + 176 = 180 steps, which is 9.0.
            uint16Tmp = (ushort)(highNibble + (uint8Hig << 4));
            if (uint16Tmp == BikeWeightInvalidValue)
            {
                this.bikeWeightValid = false;
            }
            else
            {
                this.bikeWeightValid = true;
                this.bikeWeight = uint16Tmp * BikeWeightResolution;
            }

            this.wheelDiameterValid = wheelDiameter != WheelDiameterInvalidValue;
            if (this.wheelDiameterValid)
            {
                // The offset nibble adds thousandths: a diameter byte of 67 with nibble 2 gives
                // 0.67 + 0.002 = 0.672, while nibble 0xF adds nothing.
                double wheelDiameterOffset = lowNibble == WheelDiameterNoOffset ? 0.0 : lowNibble * WheelDiameterOffsetResolution;
                this.wheelDiameter = wheelDiameter * WheelDiameterResolution + wheelDiameterOffset;
            }

            // A byte of 100 gives a ratio of 3.0.
            this.GearRatio = gearRatio == 0 ? 0.0 : gearRatio * GearRatioResolution;
        }
        #endregion

        public override int GetHashCode()
        {
            // Hashes the nullable properties, so a field that is not set contributes the hash of a
            // null Nullable, which is 0.
            return ((((((this.UserWeight.GetHashCode() * 397)
                       ^ this.BikeWeight.GetHashCode()) * 397)
                       ^ this.WheelDiameter.GetHashCode()) * 397)
                       ^ this.GearRatio.GetHashCode());
        }

        protected override byte[] GenerateBytes()
        {
            // Bike weight
            int weightInt = this.bikeWeightValid ? (int)(this.bikeWeight / BikeWeightResolution) : BikeWeightInvalidValue;
            int weightLo = weightInt & 0x0F;
            int weightHi = (weightInt & 0x0FF0) >> 4;

            weightInt = this.userWeightValid ? (ushort)(this.userWeight / UserWeightResolution) : UserWeightInvalidValue;
            byte wheelDiameterValue;
            byte wheelCircumferenceValue;

            if (this.wheelDiameterValid)
            {
                wheelDiameterValue = (byte)(this.wheelDiameter / WheelDiameterResolution);
                // The remainder below the 0.01 step is expressed in 0.001 steps, clamped to 0..10
                // and masked into the low nibble; an invalid diameter sends 0xF, meaning no
                // offset.
                wheelCircumferenceValue = (byte)((this.wheelDiameter - wheelDiameterValue * WheelDiameterResolution) / WheelDiameterOffsetResolution);
                wheelCircumferenceValue = (byte)(WheelDiameterNoOffset & VTMath.Clamp(wheelCircumferenceValue, WheelDiameterOffsetMin, WheelDiameterOffsetMax));
            }
            else
            {
                wheelDiameterValue = WheelDiameterInvalidValue;
                wheelCircumferenceValue = WheelDiameterNoOffset;
            }
            double gearRatioValue = this.GearRatio / GearRatioResolution;

            MemoryStreamWriter stream = new MemoryStreamWriter();
            stream.Write((ushort)weightInt);
            stream.Write((byte)0xFF); // Reserved
            // Recombines the offset nibble with the bike weight's low 4 bits, mirroring the split
            // read by the decoding constructor.
            stream.Write((byte)(wheelCircumferenceValue + (weightLo << 4)));
            stream.Write((byte)weightHi);
            stream.Write((byte)wheelDiameterValue);
            // The byte cast truncates, so a ratio of 2.0 gives 66.67, which is written as 66 and
            // reads back as 1.98.
            stream.Write((byte)gearRatioValue);
            return stream.GetBytes();
        }

        private void Init(double userWeight,
                          double bikeWeight,
                          double? wheelDiameter = null,
                          double? gearRatio = null)
        {
            // Both weights are always marked valid here. The diameter flag is set only when a
            // diameter is given; otherwise it keeps its default of false, and WheelDiameter
            // returns null.
            this.userWeightValid = true;
            this.userWeight = VTMath.Clamp(userWeight, UserWeightMin, UserWeightMax);
            this.bikeWeightValid = true;
            this.bikeWeight = VTMath.Clamp(bikeWeight, BikeWeightMin, BikeWeightMax);
            if (wheelDiameter != null)
            {
                this.wheelDiameterValid = true;
                this.wheelDiameter = VTMath.Clamp(wheelDiameter.Value, WheelDiameterMin, WheelDiameterMax);
            }
            this.GearRatio = gearRatio != null ? VTMath.Clamp(gearRatio.Value, GearRatioMin, GearRatioMax) : 0.0;
        }
    }

    public static class UserSettingsParamsExtension
    {
        public static string ToLogString(this UserConfigurationParams param)
        {
            return $"{param.GetType()} [uw: {param.UserWeight}, bw: {param.BikeWeight}, " +
                                       $"d: {param.WheelDiameter}, g: {param.GearRatio}]";
        }
    }
}
