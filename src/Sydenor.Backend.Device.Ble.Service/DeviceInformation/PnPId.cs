/*
 * Decodes the seven-byte PnP ID value from device information. A vendor ID source byte is followed
 * by three 16-bit values: vendor, product and product version.
 */
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using System;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.DeviceInformation
{
    public struct PnPId
    {
        public VendorIdSource VendorIdSource { get; }
        public UInt16 VendorId { get; }
        public UInt16 ProductId { get; }
        public UInt16 ProductVersion { get; }

        public PnPId(VendorIdSource vendorIdSource, UInt16 vendorId, UInt16 productId, UInt16 productVersion)
        {
            VendorIdSource = vendorIdSource;
            VendorId = vendorId;
            ProductId = productId;
            ProductVersion = productVersion;
        }
    }

    public class PnPIdCharacteristicValue : SuccessOnlyCharacteristicValue
    {
        public PnPId PnPId { get; }

        public PnPIdCharacteristicValue(byte[] data) : base(BleApi.Characteristics.PnPId, data)
		{
			// Exactly seven bytes are accepted: one source byte plus three two-byte fields.
			if (data == null || data.Length != 7)
			{
				throw new ArgumentException($"Invalid data for {Id.ToLogString()} {data?.ToHexString()}.", nameof(data));
			}

			// The fields sit back to back at offsets 0, 1, 3 and 5.
			PnPId = new PnPId((VendorIdSource)BitConvertHelper.ToUInt8(data, 0),
				BitConvertHelper.ToUInt16(data, 1),
				BitConvertHelper.ToUInt16(data, 3),
				BitConvertHelper.ToUInt16(data, 5));
		}
	}
}
