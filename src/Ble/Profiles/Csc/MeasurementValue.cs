/*
 * Parses a CSC measurement notification and turns two successive samples into revolutions per
 * second. The first byte holds the flags. Wheel data (4-byte count, 2-byte time) follows if
 * flagged, then crank data (2-byte count, 2-byte time). CscService keeps the previous instance and
 * passes it to WheelFrequency and CrankFrequency.
 */
#define NLOG_ALL
using System;
using AiUnity.NLog.Core;
using PeldaRia.Utils;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Device.Ble.Csc
{
	public class MeasurementValue : SuccessOnlyCharacteristicValue
	{
		private static readonly NLogger log = PeldaRia.Logging.SydenorLogger.GetLogger();

		private static readonly bool debug = log.IsDebugEnabled && AppConfig.DebugBleAdapter;

		public MeasurementFlags Flags { get; }

		public WheelRevolution? WheelRevolution { get; }

		public CrankRevolution? CrankRevolution { get; }

		public MeasurementValue(byte[] data)
			: base(BleApi.Characteristics.CscMeasurement, data)
		{
			// Accepted lengths are 1 (flags only), 5 (crank only), 7 (wheel only) and 11 (both).
			if (data == null || (data.Length != 1 && data.Length != 5 && data.Length != 7 && data.Length != 11))
			{
				throw new ArgumentException("Invalid data for " + Id.ToLogString() +
				                            " " + data?.ToHexString() + ".", nameof(data));
			}

			Flags = (MeasurementFlags) BitConvertHelper.ToUInt8(data, 0);

			int offset = 1;
			if (Flags.HasFlag(MeasurementFlags.WheelRevolution))
			{
				WheelRevolution = new WheelRevolution
				                  {
					                  Count = BitConvertHelper.ToUInt32(data, offset),
					                  Time = BitConvertHelper.ToUInt16(data, offset + 4)
				                  };
				// Crank data starts after the wheel block: at offset 7 when wheel data is present,
				// and at 1 otherwise.
				offset += 4 + 2;
				if (debug)
				{
					log.Debug($"Wheel revolution {WheelRevolution.Value.Count}, {WheelRevolution.Value.Time}");
				}
			}

			if (Flags.HasFlag(MeasurementFlags.CrankRevolution))
			{
				CrankRevolution = new CrankRevolution
				                  {
					                  Count = BitConvertHelper.ToUInt16(data, offset),
					                  Time = BitConvertHelper.ToUInt16(data, offset + 2)
				                  };
				if (debug)
				{
					log.Debug($"Crank revolution {CrankRevolution.Value.Count}, {CrankRevolution.Value.Time}");
				}
			}
		}

		public double WheelFrequency(MeasurementValue lastValue)
		{
			if (!WheelRevolution.HasValue || lastValue?.WheelRevolution == null)
			{
				return double.NaN;
			}

			// Equal times mean no interval has elapsed, so NaN is returned instead of dividing by
			// zero.
			if (WheelRevolution.Value.Time == lastValue.WheelRevolution.Value.Time)
			{
				return double.NaN;
			}

			// Time counts in 1/1024 s and the struct subtraction wraps on rollover: 3 revolutions
			// over 2048 ticks gives 3 / 2.0 = 1.5 per second.
			WheelRevolution dif = WheelRevolution.Value - lastValue.WheelRevolution.Value;
			return dif.Count / (dif.Time / 1024.0);
		}

		public double CrankFrequency(MeasurementValue lastValue)
		{
			if (!CrankRevolution.HasValue || lastValue?.CrankRevolution == null)
			{
				return double.NaN;
			}

			if (CrankRevolution.Value.Time == lastValue.CrankRevolution.Value.Time)
			{
				return double.NaN;
			}

			// Same formula as for the wheel, but on the 16-bit crank count and time.
			CrankRevolution dif = CrankRevolution.Value - lastValue.CrankRevolution.Value;
			return dif.Count / (dif.Time / 1024.0);
		}
	}
}
