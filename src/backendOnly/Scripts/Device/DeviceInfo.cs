/*
 * Describes a discovered device by its connection interface and address, plus an optional name,
 * manufacturer, resistance-control flag and set of attributes, and converts it to DeviceInfoData
 * and back. From outside, instances are immutable. They are made only through the nested builder
 * or by Merge, which combines two descriptions of the same interface and address. The builder can
 * start from an interface and address, from a BLE peripheral (taking its name), or from stored
 * data, and then takes fluent setters before Build. Equality and hashing use the address alone, so
 * two infos with the same address but different interfaces compare equal.
 */
#region

using System;
using System.Collections.Generic;
using AiUnity.Common.Extensions;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Storage;
using Sydenor.Backend.Utils;

#endregion

namespace Sydenor.Backend.Device
{
    public sealed class DeviceInfo : IDataSerializable<DeviceInfoData>
    {
        /// <summary>
        /// Collects the fields fluently; every setter returns the same builder so calls can be
        /// chained before Build.
        /// </summary>
        public class DeviceInfoBuilder
        {
            private readonly ConnectionInterface cInterface;
            private readonly string address;
            private HashSet<SydenorAttribute> attributes;
            private string name;
            private string manufacturer;
            private bool resistanceControl;

            public DeviceInfoBuilder(ConnectionInterface cInterface, string address)
            {
                // Rejects enum values outside the declared members, such as an arbitrary number
                // cast to ConnectionInterface, before anything is stored.
                if (!EnumUtils<ConnectionInterface>.IsDefined(cInterface))
                {
                    throw new ArgumentOutOfRangeException("cInterface", "Invalid value for connection interface");
                }
                this.cInterface = cInterface;
                // An address is required; name, manufacturer and attributes may stay unset.
                this.address = address ?? throw new ArgumentNullException("cInterface", "Connection interface can not be null");
            }

            /// <summary>
            /// Reads the address and name through null-conditional access, so a null info reaches
            /// the main constructor with a null address and fails there.
            /// </summary>
            public DeviceInfoBuilder(ConnectionInterface cInterface, BlePeripheralInfo info) : this(cInterface, info?.Address)
            {
                name = info?.Name;
            }

            /// <summary>
            /// Restores a builder from persisted data, copying every stored field so that Build
            /// reproduces the saved description.
            /// </summary>
            public DeviceInfoBuilder(DeviceInfoData data) : this(data.Interface, data.Address)
            {
                if (data == null)
                {
                    throw new ArgumentNullException("data", "Passed DeviceInfoData instance can not be null");
                }

                name = data.Name;
                manufacturer = data.Manufacturer;
                resistanceControl = data.SupportResistanceControl;

                // Goes through AddAttributes, so a null stored list leaves the attribute set unset
                // instead of failing.
                AddAttributes(data.SupportedAttributes);
            }

            public DeviceInfoBuilder Name(string name)
            {
                this.name = name;
                return this;
            }

            public DeviceInfoBuilder Manufacturer(string manufacturer)
            {
                this.manufacturer = manufacturer;
                return this;
            }

            public DeviceInfoBuilder ResistanceControl(bool resistanceControl)
            {
                this.resistanceControl = resistanceControl;
                return this;
            }


            /// <summary>
            /// Accumulates attributes across calls: the first non-null batch becomes a new set,
            /// later batches are unioned in, and duplicates collapse, e.g. {A,B} then {B,C} gives
            /// {A,B,C}. A null batch is ignored.
            /// </summary>
            public DeviceInfoBuilder AddAttributes(IEnumerable<SydenorAttribute> attr)
            {
                if (attr == null)
                {
                    return this;
                }

                if (attributes == null)
                {
                    attributes = new HashSet<SydenorAttribute>(attr);
                }
                else
                {
                    attributes.UnionWith(attr);
                }

                return this;
            }

            /// <summary>
            /// Passes the builder's own set, which may still be null if no attributes were added;
            /// the constructor turns null into an empty set.
            /// </summary>
            public DeviceInfo Build()
            {
                return new DeviceInfo(cInterface, address, name, resistanceControl, attributes, manufacturer);
            }
        }

        /// <summary>
        /// Never null after construction; exposed read-only through SupportedAttributes as this
        /// same set object.
        /// </summary>
        private readonly HashSet<SydenorAttribute> supportedAttributes;
        public ConnectionInterface Interface { get; }
        public string Address { get; }
        public string Name { get; }
        public string Manufacturer { get; }
        public bool SupportsResistanceControl { get; }
        public IEnumerable<SydenorAttribute> SupportedAttributes => supportedAttributes;

        /// <summary>
        /// Private, so creation goes through the builder or Merge.
        /// </summary>
        private DeviceInfo(ConnectionInterface connectionInterface, string address, string name, bool resistanceControl, HashSet<SydenorAttribute> attributes, string manufacturer)
        {
            Interface = connectionInterface;
            Address = address;
            Name = name;
            SupportsResistanceControl = resistanceControl;
            supportedAttributes = attributes ?? new HashSet<SydenorAttribute>();
            Manufacturer = manufacturer;
        }

        /// <summary>
        /// Combines two descriptions of the same device. If either argument is null the other is
        /// returned, and a mismatched interface or address throws. Without force, current keeps its
        /// name and manufacturer, resistance control becomes true if either side has it, and the
        /// attributes are the union. With force, other's non-empty name and manufacturer win,
        /// other's resistance flag is taken as is, and other's attribute set replaces current's.
        /// Example: current {A}, other {B}, force false gives {A,B}.
        /// </summary>
        public static DeviceInfo Merge(DeviceInfo current, DeviceInfo other, bool force = false)
        {
            if (current == null)
            {
                return other;
            }

            if (other == null)
            {
                return current;
            }

            if (current.Interface != other.Interface || current.Address != other.Address)
            {
                throw new ArgumentException("Both arguments' Interface and Address must match");
            }


            var name = other.Name.IsNullOrEmpty() || !force ? current.Name : other.Name;
            var manufacturer = other.Manufacturer.IsNullOrEmpty() || !force ? current.Manufacturer : other.Manufacturer;
            // Without force this acts as a logical OR: a true on current is kept, and a false on
            // current takes other's value.
            var resistanceControl = !current.SupportsResistanceControl || force ? other.SupportsResistanceControl : current.SupportsResistanceControl;
            var attributes = current.supportedAttributes ?? new HashSet<SydenorAttribute>();

            if (force)
            {
                attributes = other.supportedAttributes;
            }
            else
            {
                // The union is applied to current's own set, which the merged instance then
                // shares, so current's attributes grow as well.
                attributes.UnionWith(other.supportedAttributes);
            }

            return new DeviceInfo(current.Interface, current.Address, name, resistanceControl, attributes, manufacturer);
        }

        #region DATA
        /// <summary>
        /// Copies the attributes into a new list so the data object does not share the live set.
        /// </summary>
        public DeviceInfoData ToData()
        {
            return new DeviceInfoData
            {
                Address = Address,
                Interface = Interface,
                Name = Name,
                Manufacturer = Manufacturer,
                SupportResistanceControl = SupportsResistanceControl,
                SupportedAttributes = new List<SydenorAttribute>(supportedAttributes)
            };
        }
        #endregion

        /// <summary>
        /// Compares addresses only; interface, name and attributes are ignored.
        /// </summary>
        private bool Equals(DeviceInfo other)
        {
            return Address == other.Address;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((DeviceInfo)obj);
        }

        /// <summary>
        /// Hashes the address alone to stay consistent with Equals; a null address hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            return Address?.GetHashCode() ?? 0;
        }
    }

    /// <summary>
    /// Plain public-field form of DeviceInfo used for storage; the builder's data constructor reads
    /// it back.
    /// </summary>
    [Serializable]
    public class DeviceInfoData
    {
        public ConnectionInterface Interface;
        public string Address;
        public string Manufacturer;
        public string Name;
        public bool SupportResistanceControl;
        public List<SydenorAttribute> SupportedAttributes;
    }
}
