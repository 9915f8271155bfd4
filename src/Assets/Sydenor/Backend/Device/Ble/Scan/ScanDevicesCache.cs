/*
 * Indexes scan cache items by peripheral address and creates an item the first time any update
 * names a new address. Reads through GetInfo and Get never create items and return null for
 * unknown addresses.
 */
using System.Collections.Generic;
using Sydenor.Backend.Device.Ble.HwInterface;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.Scan
{
    public class ScanDevicesCache
    {
        private readonly Dictionary<string, ScanDeviceCacheItem> items = new Dictionary<string, ScanDeviceCacheItem>();

        public DeviceInfo GetInfo(string address) => items.GetValueOrDefault(address, null)?.Info;

        /// <summary>
        /// Advertisement updates and connected updates are keyed by the address they carry, so both
        /// land in the same item for one device.
        /// </summary>
        public BleAdvertisementInfo Update(BleAdvertisementInfo advInfo) => GetOrAdd(advInfo.Peripheral.Address).Update(advInfo);

        public DeviceInfo Update(DeviceInfo connectedInfo) => GetOrAdd(connectedInfo.Address).Update(connectedInfo);

        public void UpdateRssi(string address, int rssi) => GetOrAdd(address).UpdateRssi(rssi);

        public ScanDeviceCacheItem Get(string address) => items.GetValueOrDefault(address, null);

        private ScanDeviceCacheItem GetOrAdd(string address) => items.TryGetValue(address, out var info) ? info : Add(address);

        private ScanDeviceCacheItem Add(string address)
        {
            var info = new ScanDeviceCacheItem(address);
            // Only reached after TryGetValue missed, so Add never sees a duplicate key.
            items.Add(address, info);
            return info;
        }
    }
}
