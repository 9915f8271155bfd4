/*
 * Characteristic value whose text is decoded from the raw bytes as UTF-8 each time Value is read.
 */
using System;
using System.Text;
using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device.Ble.Characteristic
{
	public class UTF8StringValue : SuccessOnlyCharacteristicValue
	{
		public string Value
		{
			get { return Encoding.UTF8.GetString(RawData); }
		}

		public UTF8StringValue(Guid characteristic, byte[] data) :
			base(characteristic, data)
		{
		}
	}
}
