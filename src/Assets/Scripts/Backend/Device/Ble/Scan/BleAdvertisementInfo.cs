/*
 * Holds one scanned BLE advertisement for a peripheral: signal strength, connectable flag,
 * advertised service GUIDs and raw manufacturer bytes. Merge folds a newer advertisement for the
 * same peripheral into an earlier one. The merged result accumulates service GUIDs, keeps the
 * connectable flag once seen, and takes the newest RSSI and manufacturer data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Device.Ble.HwInterface;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.Scan
{
    public class BleAdvertisementInfo
    {
        private readonly List<Guid> mServices;
        public BlePeripheralInfo Peripheral { get; }

        public BleAdvertisementInfo(BlePeripheralInfo peripheral, int rssi, bool connectable, List<Guid> services) :
            this(peripheral, rssi, connectable, services, null)
        {
        }
        
        public BleAdvertisementInfo(BlePeripheralInfo peripheral, int rssi, bool connectable, List<Guid> services = null,
            byte[] manufactureData = null)
        {
            Peripheral = peripheral;
            Rssi = rssi;
            Connectable = connectable;
            // The caller's list is stored by reference and exposed through Services, and may be
            // null.
            mServices = services;
            ManufactureData = manufactureData;
        }

        public bool Connectable { get; }
        public byte[] ManufactureData { get; }

        public int Rssi { get; }
        public IReadOnlyList<Guid> Services => mServices;

        /// <summary>
        /// A null on either side returns the other object unchanged, and peripherals that differ
        /// throw. Otherwise a new instance is built and neither input is modified.
        /// </summary>
        public static BleAdvertisementInfo Merge(BleAdvertisementInfo current, BleAdvertisementInfo newInfo)
        {
            if (current == null)
                return newInfo;
            
            if (newInfo == null)
                return current;
            
            if (!current.Peripheral.Equals(newInfo.Peripheral))
                throw new InvalidOperationException("To be able to merge BleAdvertisementInfo, " +
                                                    "both object must have same Peripheral property");

            // Connectable sticks once any advertisement reported it.
            bool mergedConnectable = current.Connectable || newInfo.Connectable;
            
            // If only one side has a list, that same list instance is reused. When both have one,
            // Union gives distinct GUIDs in first-seen order, e.g. [A,B] and [B,C] give [A,B,C].
            List<Guid> mergedServices = current.mServices;
            if (newInfo.mServices != null)
            {
                if (mergedServices == null)
                    mergedServices = newInfo.mServices;
                else
                    mergedServices = current.mServices.Union(newInfo.mServices).ToList();
            }

            // The newer bytes win, and the older ones survive only when the newer advertisement
            // carried none.
            byte[] mergedData = newInfo.ManufactureData ?? current.ManufactureData;

            // RSSI comes from the newer advertisement, not an average.
            return new BleAdvertisementInfo(newInfo.Peripheral, newInfo.Rssi, mergedConnectable, mergedServices,
                mergedData);
        }

        public override string ToString()
        {
            return $"Connectable: {Connectable}" +
                   $", rssi: {Rssi}" +
                   ", " + (Services != null ? string.Join(",", Services) : "<null>") +
                   ", " + ManufactureData?.ToHexString();
        }
    }
}
