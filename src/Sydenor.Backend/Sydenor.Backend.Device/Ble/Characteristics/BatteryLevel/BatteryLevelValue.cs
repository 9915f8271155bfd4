/*
 * Parses a one-byte battery level payload. Null data, a length other than one, or a value above
 * 100 throws ArgumentException, so BatteryLevel always lies between 0 and 100.
 */
using System;
using PeldaRia.Utils;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;

namespace Sydenor.Backend.Device.Ble.Battery
{
	public class BatteryLevelValue : SuccessOnlyCharacteristicValue
	{
		public byte BatteryLevel { get; }

		public BatteryLevelValue(byte[] data)
			: base(BleApi.Characteristics.BatteryLevel, data)
		{
			if (data == null || data.Length != 1)
			{
				throw new ArgumentException("Invalid data for " + Id.ToLogString() +
				                            " " + data?.ToHexString() + ".", nameof(data));
			}

			byte value = BitConvertHelper.ToUInt8(data, 0);
			// A byte cannot be negative, so only the upper bound needs checking.
			if (value > 100)
			{
				throw new ArgumentException($"Invalid data value for {Id.ToLogString()}: {value}, should be <0;100>");
			}

			BatteryLevel = value;
		}
	}
}
