/*
 * Stores pending one-shot BLE operation callbacks. They are indexed first by the source they
 * concern, which is a peripheral, a service or a characteristic, and then by delegate type.
 * Callers register through the typed Add overloads and check for pending work with CallbackExists.
 * When a result arrives, they call RemoveAndInvoke, which takes every callback of that type for
 * that source out of the store and then runs each one. Clear drops everything tied to one
 * peripheral address, including its service and characteristic entries. Sources compare by value,
 * so separate info objects describing the same address and UUIDs share entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Device.Ble.Extension;

namespace Sydenor.Backend.Device.Ble.HwInterface
{
    public class BleCallbackCollection
    {
        /// <summary>
        /// The outer key is the source, the inner key is the delegate's runtime type, and the value
        /// lists the callbacks waiting for that kind of result, in registration order.
        /// </summary>
        private readonly Dictionary<BleSourceIdentifier, Dictionary<Type, List<Delegate>>> callbacks =
            new Dictionary<BleSourceIdentifier, Dictionary<Type, List<Delegate>>>();

        /// <summary>
        /// Each overload fixes the source level a callback type is filed under. Connect, disconnect
        /// and service discovery go per peripheral, characteristic discovery per service, and read,
        /// write and notification enabling per characteristic.
        /// </summary>
        public void Add(BlePeripheralInfo peripheral, PeripheralConnectedCallback callback) => Add(BleSourceIdentifier.FromPeripheral(peripheral), callback);

        public void Add(BlePeripheralInfo peripheral, PeripheralDisconnectedCallback callback) => Add(BleSourceIdentifier.FromPeripheral(peripheral), callback);

        public void Add(BlePeripheralInfo peripheral, ServicesDiscoveredCallback callback) => Add(BleSourceIdentifier.FromPeripheral(peripheral), callback);

        public void Add(BleServiceInfo service, CharacteristicsDiscoveredCallback callback) => Add(BleSourceIdentifier.FromService(service), callback);

        public void Add(BleCharacteristicInfo characteristic, CharacteristicReadCallback callback) => Add(BleSourceIdentifier.FromCharacteristic(characteristic), callback);

        public void Add(BleCharacteristicInfo characteristic, CharacteristicWroteCallback callback) => Add(BleSourceIdentifier.FromCharacteristic(characteristic), callback);

        public void Add(BleCharacteristicInfo characteristic, CharacteristicNotificationEnabledCallback callback) => Add(BleSourceIdentifier.FromCharacteristic(characteristic), callback);

        /// <summary>
        /// True when at least one callback of type TCallback is waiting on the source. Inner lists
        /// are only created right before a callback is added and are removed rather than emptied,
        /// so an existing key implies a non-empty list.
        /// </summary>
        public bool CallbackExists<TCallback>(BlePeripheralInfo peripheral) =>
            CallbackExists<TCallback>(BleSourceIdentifier.FromPeripheral(peripheral));

        public bool CallbackExists<TCallback>(BleServiceInfo service) => CallbackExists<TCallback>(BleSourceIdentifier.FromService(service));

        public bool CallbackExists<TCallback>(BleCharacteristicInfo characteristic) =>
            CallbackExists<TCallback>(BleSourceIdentifier.FromCharacteristic(characteristic));

        /// <summary>
        /// Returns a new list, or null when nothing of that type is pending for the peripheral.
        /// </summary>
        public IReadOnlyList<TCallback> GetCallbacks<TCallback>(BlePeripheralInfo peripheral) =>
            GetCallbacks<TCallback>(BleSourceIdentifier.FromPeripheral(peripheral));

        /// <summary>
        /// Returns how many callbacks ran, or 0 when none were pending.
        /// </summary>
        public int RemoveAndInvoke<TCallback>(BlePeripheralInfo peripheral, Action<TCallback> callbackInvoke)
            where TCallback : Delegate => RemoveAndInvoke(BleSourceIdentifier.FromPeripheral(peripheral), callbackInvoke);

        public int RemoveAndInvoke<TCallback>(BleServiceInfo service, Action<TCallback> callbackInvoke)
            where TCallback : Delegate =>
            RemoveAndInvoke(BleSourceIdentifier.FromService(service), callbackInvoke);

        public int RemoveAndInvoke<TCallback>(BleCharacteristicInfo characteristic, Action<TCallback> callbackInvoke)
            where TCallback : Delegate =>
            RemoveAndInvoke(BleSourceIdentifier.FromCharacteristic(characteristic), callbackInvoke);

        /// <summary>
        /// Matches on Address only, so entries filed under the peripheral's services and
        /// characteristics are removed too. Keys are copied with ToList first because removing from
        /// a dictionary while enumerating its keys throws.
        /// </summary>
        public void Clear(BlePeripheralInfo peripheral)
        {
            foreach (var sourceKey in callbacks.Keys.Where(k => k.Address.Equals(peripheral.Address)).ToList())
            {
                callbacks.Remove(sourceKey);
            }
        }

        public void ClearAll()
        {
            callbacks.Clear();
        }

        /// <summary>
        /// The delegate's runtime type becomes the inner key. Because the public overloads take
        /// concrete delegate types, it equals the typeof(TCallback) used by the lookups.
        /// </summary>
        private void Add(BleSourceIdentifier source, Delegate callback)
        {
            var dType = callback.GetType();

            if (!callbacks.ContainsKey(source))
            {
                callbacks.Add(source, new Dictionary<Type, List<Delegate>>());
            }

            if (!callbacks[source].ContainsKey(dType))
            {
                callbacks[source].Add(dType, new List<Delegate>());
            }

            // Delegate equality compares method and target, so registering an equal delegate again
            // for the same source is ignored, and it runs only once per result.
            if (!CallbackExists(source, callback))
            {
                callbacks[source][dType].Add(callback);
            }
        }

        private bool CallbackExists<TCallback>(BleSourceIdentifier source)
        {
            var dType = typeof(TCallback);
            return callbacks.ContainsKey(source) && callbacks[source].ContainsKey(dType);
        }

        private bool CallbackExists(BleSourceIdentifier source, Delegate callback)
        {
            var dType = callback.GetType();
            return callbacks.ContainsKey(source) && callbacks[source].ContainsKey(dType) &&
                   callbacks[source][dType].Any(c => c.Equals(callback) && c.GetType() == dType);
        }

        /// <summary>
        /// The entry is removed before any callback runs. A callback that registers a new one of
        /// the same type for the same source therefore starts a fresh list that survives, instead
        /// of being wiped afterwards. If a callback throws, the later ones do not run but are
        /// already removed. For example, two pending CharacteristicWroteCallbacks for one
        /// characteristic both run, and the method returns 2.
        /// </summary>
        private int RemoveAndInvoke<TCallback>(BleSourceIdentifier source, Action<TCallback> callbackInvoke) where TCallback : Delegate
        {
            var dType = typeof(TCallback);
            var dCallbacks = GetCallbacks<TCallback>(source);
            if (dCallbacks == null)
            {
                return 0;
            }

            callbacks[source].Remove(dType);
            // Drops the source key once its last callback type is gone, so every stored source
            // keeps at least one type.
            if (callbacks[source].Count == 0)
            {
                callbacks.Remove(source);
            }

            foreach (var c in dCallbacks)
            {
                callbackInvoke(c);
            }

            return dCallbacks.Count;
        }


        /// <summary>
        /// Casts into a new list, so callers can iterate while the store changes.
        /// </summary>
        private IReadOnlyList<TCallback> GetCallbacks<TCallback>(BleSourceIdentifier source)
        {
            var dType = typeof(TCallback);
            return callbacks.ContainsKey(source) && callbacks[source].ContainsKey(dType) ? callbacks[source][dType].Cast<TCallback>().ToList() : null;
        }
    }

    internal partial struct BleSourceIdentifier : IEquatable<BleSourceIdentifier>
    {
        public string Address { get; }

        public string ServiceUuid { get; }

        public string CharacteristicUuid { get; }

        private BleSourceIdentifier(string address, string serviceUuid, string characteristicUuid)
        {
            Address = address;
            ServiceUuid = serviceUuid;
            CharacteristicUuid = characteristicUuid;
        }

        /// <summary>
        /// FromPeripheral leaves both UUIDs null, FromService leaves only the characteristic UUID
        /// null, and FromCharacteristic fills all three. UUIDs are kept in their OsxString form, so
        /// equality is plain string comparison.
        /// </summary>
        public static BleSourceIdentifier FromPeripheral(BlePeripheralInfo peripheral) => new BleSourceIdentifier(peripheral.Address, null, null);

        public static BleSourceIdentifier FromService(BleServiceInfo service) => new BleSourceIdentifier(service.Peripheral.Address, service.Id.OsxString(), null);

        public static BleSourceIdentifier FromCharacteristic(BleCharacteristicInfo characteristic) =>
            new BleSourceIdentifier(characteristic.Peripheral.Address, characteristic.Service.Id.OsxString(), characteristic.Id.OsxString());

        /// <summary>
        /// Address must match, and each UUID matches only when both are null or both are equal
        /// strings, so a peripheral key never equals a service key with the same address.
        /// </summary>
        public bool Equals(BleSourceIdentifier other)
        {
            if (!Address.Equals(other.Address))
            {
                return false;
            }

            if (!((ServiceUuid == null && other.ServiceUuid == null) || (ServiceUuid?.Equals(other.ServiceUuid) ?? false)))
            {
                return false;
            }

            return ((CharacteristicUuid == null && other.CharacteristicUuid == null) || CharacteristicUuid?.Equals(other.CharacteristicUuid) == true);
        }

        /// <summary>
        /// For the non-generic path, null or any other type is unequal; otherwise it defers to the
        /// typed Equals.
        /// </summary>
        public override bool Equals(object other)
        {
            if (other == null || GetType() != other.GetType())
            {
                return false;
            }

            return Equals((BleSourceIdentifier) other);
        }

        /// <summary>
        /// Null UUID parts are skipped rather than hashed, which stays consistent with Equals
        /// matching null only to null. A peripheral key hashes to 17 * 23 + hash(Address), and
        /// overflow wraps silently under unchecked.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 17;
                hash = hash * 23 + Address.GetHashCode();
                if (ServiceUuid != null)
                {
                    hash = hash * 23 + ServiceUuid.GetHashCode();
                }

                if (CharacteristicUuid != null)
                {
                    hash = hash * 23 + CharacteristicUuid.GetHashCode();
                }

                return hash;
            }
        }
    }
}
