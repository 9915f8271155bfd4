/*
 * Describes one characteristic within a discovered service, with its UUID and property flags, and
 * reaches its peripheral through that service. Two instances are equal when they have the same
 * concrete type, the same Id and equal services. Dictionaries keyed by characteristics therefore
 * treat re-created descriptions of the same characteristic as one key.
 */
using System;
using Sydenor.Backend.Device.Ble.Extension;

namespace Sydenor.Backend.Device.Ble.HwInterface
{
    public abstract class BleCharacteristicInfo
    {
        /// <summary>
        /// Derived rather than stored, so it always follows Service.
        /// </summary>
        public BlePeripheralInfo Peripheral => Service.Peripheral;

        public BleServiceInfo Service { get; }

        public Guid Id { get; }

        public BleCharacteristicProperties Properties { get; }

        protected BleCharacteristicInfo(Guid id, BleServiceInfo service, BleCharacteristicProperties properties)
        {
            Id = id;
            Service = service;
            Properties = properties;
        }

        public bool MatchGuid(Guid guid) => Id.Equals(guid);

        public bool MatchAddress(string address) => Peripheral.MatchAddress(address);

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var other = (BleCharacteristicInfo) obj;

            if (!Id.Equals(other.Id))
            {
                return false;
            }

            return Service.Equals(other.Service);
        }

        /// <summary>
        /// Hashes Peripheral instead of Service. Equal characteristics have equal services and
        /// therefore equal peripherals, so equal objects still hash alike.
        /// </summary>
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

        /// <summary>
        /// The log text shows only the characteristic Id, without its service or peripheral.
        /// </summary>
        public override string ToString()
        {
            return Id.ToLogString();
        }
    }
}
