using System;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.HeartRate
{
    public class HeartRateMeasurementValue : SuccessOnlyCharacteristicValue
    {
        [Flags]
        enum HrmFlags
        {
            Format = 1 << 0,
            SensorContactStatus1 = 1 << 1,
            SensorContactStatus2 = 1 << 2,
            Energy = 1 << 3,
            RR = 1 << 4,
        }

        enum HrmFormat
        {
            Short = 0,
            Long = 1,
        }

        private HrmFormat Format { get; }
        public int BeatsPerMinute { get; }

        public HeartRateMeasurementValue(byte[] data) : base(BleApi.Characteristics.Hrm, data)
        {
            if (data == null || data.Length < 2)
            {
                throw new ArgumentException(
                    "Invalid data for " + Id.ToLogString() + " " + data?.ToHexString() + ".", nameof(data));
            }

            var flags = (HrmFlags) BitConvertHelper.ToUInt8(data, 0);
            Format = flags.HasFlag(HrmFlags.Format) ? HrmFormat.Long : HrmFormat.Short;
            if (Format == HrmFormat.Short)
            {
                BeatsPerMinute = BitConvertHelper.ToUInt8(data, 1);
            }
            else
            {
                if (data.Length < 3)
                {
                    throw new ArgumentException(
                        $"Invalid data for {Id.ToLogString()} with long format {data.ToHexString()}.",
                        nameof(data));
                }

                BeatsPerMinute = BitConvertHelper.ToUInt16(data, 1);
            }
        }
    }
}
