/*
 * Keeps the latest known state of one scanned device: merged advertisement data, signal strength
 * and device info, each stamped with the time it was last refreshed. Advertisement updates refine
 * Info only until connected info arrives. After the first Update with DeviceInfo, advertisements
 * still refresh RSSI and advertisement data but leave Info alone.
 */
using System;
using Sydenor.Backend.Device.Ble.HwInterface;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Device.Ble.Scan
{
    public class ScanDeviceCacheItem
    {
        private BleAdvertisementInfo advInfo;
        private bool fromConnectedDevice;

        public DeviceInfo Info { get; private set; }

        public string Address { get; }

        public SignalStrength SignalStrength { get; private set; }

        public TimeSpan LastAdvUpdate { get; private set; }

        public TimeSpan LastDeviceInfoUpdate { get; private set; }

        public ScanDeviceCacheItem(string address)
        {
            Address = address ?? throw new ArgumentNullException(nameof(address), "Input address info can not be null");
        }

        public BleAdvertisementInfo Update(BleAdvertisementInfo newAdvInfo, TimeSpan? timeStamp = null)
        {
            // Without a timestamp, the current Clock time is used; that same time stamps the RSSI
            // and, when applied, the info.
            LastAdvUpdate = timeStamp ?? Clock.Now;
            // Merges with the previous advertisement, which is null on the first call.
            advInfo = BleAdvertisementInfo.Merge(advInfo, newAdvInfo);
            UpdateRssi(newAdvInfo.Rssi, LastAdvUpdate);
            if (!fromConnectedDevice)
            {
                LastDeviceInfoUpdate = LastAdvUpdate;
                Info = DeviceInfo.Merge(Info, BleDeviceInfoHelper.CreateFromAdvInfo(advInfo), false);
            }

            return advInfo;
        }

        public DeviceInfo Update(DeviceInfo connectedInfo, TimeSpan? timeStamp = null)
        {
            // This flag is never reset, so connected info keeps priority for the item's whole
            // lifetime.
            fromConnectedDevice = true;
            LastDeviceInfoUpdate = timeStamp ?? Clock.Now;
            return Info = connectedInfo;
        }

        public void UpdateRssi(int rssi, TimeSpan? timeStamp = null) =>
            SignalStrength = new SignalStrength(rssi, timeStamp ?? Clock.Now);
    }
}
