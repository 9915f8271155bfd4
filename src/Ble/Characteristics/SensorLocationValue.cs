/*
 * Parses a one-byte sensor location payload. Null data or any length other than one throws an
 * ArgumentException that names the characteristic and the hex bytes; otherwise the byte is cast to
 * SensorLocation.
 */
using System;
using PeldaRia.Utils;
using Sydenor.Backend.Device.Ble.Extension;

namespace Sydenor.Backend.Device.Ble.Characteristic
{
	public class SensorLocationValue : SuccessOnlyCharacteristicValue
	{
		public SensorLocation SensorLocation { get; }

		public SensorLocationValue(byte[] data)
			: base(BleApi.Characteristics.SensorLocation, data)
		{
			if (data == null || data.Length != 1)
			{
				throw new ArgumentException("Invalid data for " + Id.ToLogString() +
				                            " " + data?.ToHexString() + ".", nameof(data));
			}

			SensorLocation = (SensorLocation) BitConvertHelper.ToUInt8(data, 0);
		}
	}
}
