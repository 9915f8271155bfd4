/*
 * Describes one service found on a peripheral by its UUID. Equality needs the same concrete type,
 * Id and peripheral, and the hash combines the same two parts. Characteristic equality compares
 * services, so it builds on these rules.
 */
using System;
using Sydenor.Backend.Device.Ble.Extension;

namespace Sydenor.Backend.Device.Ble.HwInterface
{
    public abstract class BleServiceInfo
    {
        public BlePeripheralInfo Peripheral { get; }

        public Guid Id { get; }

        protected BleServiceInfo(Guid id, BlePeripheralInfo peripheral)
        {
            Id = id;
            Peripheral = peripheral;
        }

        public bool MatchGuid(Guid serviceId) => Id.Equals(serviceId);

        /// <summary>
        /// Address matching is delegated to the owning peripheral, so a null address returns false.
        /// </summary>
        public bool MatchAddress(string address) => Peripheral.MatchAddress(address);

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var other = (BleServiceInfo) obj;
            if (!Id.Equals(other.Id))
            {
                return false;
            }

            // Peripheral equality is by address, so services from different peripheral objects
            // with the same address and Id are equal.
            return Peripheral.Equals(other.Peripheral);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 17;
                hash = hash * 23 + Id.GetHashCode();
                hash = hash * 23 + Peripheral.GetHashCode();
                return hash;
            }
        }

        public override string ToString()
        {
            return Id.ToLogString();
        }
    }
}
