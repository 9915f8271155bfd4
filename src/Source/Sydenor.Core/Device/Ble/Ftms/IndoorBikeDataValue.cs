/*
 * Parses one Indoor Bike Data notification into instant speed, cadence, power and heart rate. It
 * walks the fields in the order the flag word lists them and skips the fields it does not keep.
 * Speed is stored in km/h and converted to the chosen unit each time it is read.
 */
using System;
using PeldaRia.Utils;
using PeldaRia.Utils.Units;
using Sydenor.Backend.Device.Ble.Extension;

namespace Sydenor.Backend.Device.Ble.Ftms
{
    public class IndoorBikeDataValue : Characteristic.SuccessOnlyCharacteristicValue
    {
        private Unit speedUnits;
        private readonly double? instantSpeed;

        public readonly IndoorBikeDataFlag Flags;

        public IndoorBikeDataValue(byte[] data, Unit speedUnits = Unit.MetersPerSecond)
            : base(BleApi.Characteristics.IndoorBikeData, data)
        {
            // At least the 16-bit flag word is needed. Shorter input throws before any field is
            // read.
            if (data == null || data.Length < 2)
                throw new ArgumentException($"Invalid data for {Id.ToLogString()} {data?.ToHexString()}.", nameof(data));
            
            // The constructor goes through the property setter, so an unsupported unit throws
            // here.
            SpeedUnits = speedUnits;

            Flags = (IndoorBikeDataFlag)BitConvertHelper.ToUInt16(data, 0);
            // Offset of the next field. Each present field advances it by SizeOfDataForFlag,
            // whether it is kept or skipped, so the fields that follow stay aligned.
            byte index = sizeof(ushort);

            // A cleared MoreData flag means the instant speed field is present. Example: a raw
            // value of 2500 becomes 25.00 km/h, which reads back from InstantSpeed as about 6.94
            // m/s with the default unit.
            if (!MoreDataFlag)
            {
                instantSpeed = BitConvertHelper.ToUInt16(data, index) * 0.01;
                index += SizeOfDataForFlag(IndoorBikeDataFlag.MoreData);
            }

            if (Flags.HasFlag(IndoorBikeDataFlag.AverageSpeed))
                index += SizeOfDataForFlag(IndoorBikeDataFlag.AverageSpeed);

            if (Flags.HasFlag(IndoorBikeDataFlag.InstantCadence))
            {
                // Integer division halves the raw value, so a raw 181 gives 90 rpm.
                InstantCadence = BitConvertHelper.ToUInt16(data, index) / 2;
                index += SizeOfDataForFlag(IndoorBikeDataFlag.InstantCadence);
            }

            if (Flags.HasFlag(IndoorBikeDataFlag.AverageCadence))
                index += SizeOfDataForFlag(IndoorBikeDataFlag.AverageCadence);

            if (Flags.HasFlag(IndoorBikeDataFlag.TotalDistance))
                index += SizeOfDataForFlag(IndoorBikeDataFlag.TotalDistance);

            if (Flags.HasFlag(IndoorBikeDataFlag.ResistanceLevel))
                index += SizeOfDataForFlag(IndoorBikeDataFlag.ResistanceLevel);

            if (Flags.HasFlag(IndoorBikeDataFlag.InstantPower))
            {
                // Power is read as a signed 16-bit value, so the result can be negative.
                InstantPower = BitConvertHelper.ToInt16(data, index);
                index += SizeOfDataForFlag(IndoorBikeDataFlag.InstantPower);
            }

            if (Flags.HasFlag(IndoorBikeDataFlag.AveragePower))
                index += SizeOfDataForFlag(IndoorBikeDataFlag.AveragePower);

            if (Flags.HasFlag(IndoorBikeDataFlag.ExpendedEnergy))
                index += SizeOfDataForFlag(IndoorBikeDataFlag.ExpendedEnergy);

            if (Flags.HasFlag(IndoorBikeDataFlag.HeartRate))
            {
                HeartRate = BitConvertHelper.ToUInt8(data, index);
                index += SizeOfDataForFlag(IndoorBikeDataFlag.HeartRate);
            }
        }

        public Unit SpeedUnits
        {
            get { return speedUnits; }
            set
            {
                // Only the three speed units are accepted. Any other unit throws and leaves the
                // current unit unchanged.
                if (value != Unit.MetersPerSecond && value != Unit.KilometersPerHour && value != Unit.MilesPerHour)
                    throw new ArgumentException($"Unable to use units: {value}");

                speedUnits = value;
            }
        }

        public bool SupportsSpeed { get { return !Flags.HasFlag(IndoorBikeDataFlag.MoreData); } }

        public bool SupportsCadence { get { return Flags.HasFlag(IndoorBikeDataFlag.InstantCadence); } }
        public bool SupportsPower { get { return Flags.HasFlag(IndoorBikeDataFlag.InstantPower); } }
        public bool SupportsHeartRate { get { return Flags.HasFlag(IndoorBikeDataFlag.HeartRate); } }

        public int? HeartRate { get; }
        public int? InstantCadence { get; }
        public int? InstantPower { get; }

        public double? InstantSpeed
        {
            get
            {
                // The conversion runs on every read, so changing SpeedUnits after parsing changes
                // the value returned.
                return instantSpeed == null ? instantSpeed :
                    UnitConverter.ConvertSpeed(instantSpeed.Value, Unit.KilometersPerHour, speedUnits);
            }
        }

        public bool MoreDataFlag { get { return Flags.HasFlag(IndoorBikeDataFlag.MoreData); } }

        /// <summary>
        /// Byte width of the field that each flag enables. MoreData stands for the instant speed
        /// field it controls. Unknown flags count as zero bytes.
        /// </summary>
        private byte SizeOfDataForFlag(IndoorBikeDataFlag flag)
        {
            switch (flag)
            {
                case IndoorBikeDataFlag.MoreData:
                case IndoorBikeDataFlag.AverageSpeed:
                case IndoorBikeDataFlag.InstantCadence:
                case IndoorBikeDataFlag.AverageCadence:
                case IndoorBikeDataFlag.ResistanceLevel:
                case IndoorBikeDataFlag.InstantPower:
                case IndoorBikeDataFlag.AveragePower:
                    return sizeof(ushort);
                case IndoorBikeDataFlag.TotalDistance:
                    // A 24-bit distance field.
                    return 3;
                case IndoorBikeDataFlag.ExpendedEnergy:
                    return sizeof(ushort) + 3; // total energy and energy per hour.
                case IndoorBikeDataFlag.HeartRate:
                    return 1;
                default:
                    return 0;
            }
        }
    }
}
