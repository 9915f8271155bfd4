/*
 * Abstract base for parsed characteristic values. It stores the characteristic GUID and the raw
 * bytes, and each subclass supplies its own command response code.
 */
using System;
using PeldaRia.Utils;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device.Ble.Characteristic
{
	public abstract class BaseCharacteristicValue
	{
		public abstract CommandResponseCode ToDeviceCommandResponseCode();

		protected BaseCharacteristicValue(Guid id, byte[] data)
		{
			RawData = data;
			Id = id;
		}

		public Guid Id { get; }

		public byte[] RawData { get; }
	}
}
