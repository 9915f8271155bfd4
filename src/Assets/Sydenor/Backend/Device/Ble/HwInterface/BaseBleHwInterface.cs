/*
 * Serves as the shared base for platform BLE back ends. Subclasses implement scanning, connecting,
 * discovery, reads, writes and subscriptions. This class keeps the adapter state, the error event
 * and per-peripheral disconnect handlers. State changes go through the protected BleState setter,
 * which notifies bluetoothStateChanged listeners only when the value actually differs. Pending
 * one-shot operation callbacks live in the shared callbacks collection, and long-lived
 * per-peripheral or per-characteristic listeners live in two dictionaries keyed by the info
 * objects' equality. The register and unregister methods call CheckDisposed first, so they throw
 * once IsDisposed is set.
 */
using System;
using System.Collections.Generic;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.HwInterface
{
    public abstract class BaseBleHwInterface : IBleHwInterface
    {
        /// <summary>
        /// Exposes the public bluetoothStateChanged WeakEvent field through normal event syntax,
        /// adding subscribers to that field and removing them from it.
        /// </summary>
        public event TEventHandler<IBleHwInterface, BleState> BluetoothStateChanged
        {
            add => bluetoothStateChanged += value;
            remove => bluetoothStateChanged -= value;
        }

        private BleState nativeState;
        public WeakEvent<TEventHandler<IBleHwInterface, BleState>> bluetoothStateChanged;

        public BleState BleState
        {
            get => nativeState;
            protected set
            {
                // Assigning an equal state again is a no-op, so listeners see only real
                // transitions; setting the same value twice raises the event once.
                if (nativeState == value)
                {
                    return;
                }

                nativeState = value;
                bluetoothStateChanged?.Call(this, nativeState);
            }
        }

        /// <summary>
        /// Follows the same pattern as BluetoothStateChanged and forwards to hwInterfaceError;
        /// nothing in this class raises it, so subclasses have to.
        /// </summary>
        public event TEventHandler<IBleHwInterface, BleHwInterfaceError> HwInterfaceError
        {
            add => hwInterfaceError += value;
            remove => hwInterfaceError -= value;
        }

        public WeakEvent<TEventHandler<IBleHwInterface, BleHwInterfaceError>> hwInterfaceError;

        public bool IsDisposed { get; protected set; }

        /// <summary>
        /// Holds disconnect listeners per peripheral. Keys compare by concrete type and Address, so
        /// two info objects for the same address share one entry.
        /// </summary>
        protected readonly Dictionary<BlePeripheralInfo, WeakEvent<PeripheralDisconnectedCallback>>
            peripheralDisconnectedAction =
                new Dictionary<BlePeripheralInfo, WeakEvent<PeripheralDisconnectedCallback>>();

        /// <summary>
        /// Holds characteristic listeners keyed by concrete type, Id and Service; only subclass
        /// implementations of the abstract register and unregister methods use it.
        /// </summary>
        protected readonly Dictionary<BleCharacteristicInfo, WeakEvent<CharacteristicUpdatedCallback>>
            characteristicUpdatedAction =
                new Dictionary<BleCharacteristicInfo, WeakEvent<CharacteristicUpdatedCallback>>();

        /// <summary>
        /// Slot for the scan callback passed to ScanForPeripheralsWithServices; only subclasses
        /// assign it.
        /// </summary>
        protected PeripheralDiscoveredCallback peripheralDiscoveredCallback;

        public abstract void ScanForPeripheralsWithServices(List<Guid> serviceUuid, PeripheralDiscoveredCallback callback);

        public abstract void StopScan();

        public abstract BlePeripheralInfo GetPeripheral(string address);

        public abstract void ConnectPeripheral(BlePeripheralInfo peripheral, PeripheralConnectedCallback callback);

        public abstract void ReleasePeripheral(BlePeripheralInfo peripheral);

        public abstract void DisconnectPeripheral(BlePeripheralInfo peripheral, PeripheralDisconnectedCallback callback);

        public void RegisterPeripheralDisconnectedAction(BlePeripheralInfo peripheral, PeripheralDisconnectedCallback action)
        {
            CheckDisposed();
            // The WeakEvent for a peripheral is created on the first registration, so the += below
            // always has an entry to add to; later registrations for the same peripheral extend
            // that event.
            if (!peripheralDisconnectedAction.ContainsKey(peripheral))
            {
                peripheralDisconnectedAction.Add(peripheral, new WeakEvent<PeripheralDisconnectedCallback>());
            }
            peripheralDisconnectedAction[peripheral] += action;
        }

        public void UnregisterPeripheralDisconnectedAction(BlePeripheralInfo peripheral)
        {
            CheckDisposed();
            if (!peripheralDisconnectedAction.ContainsKey(peripheral))
            {
                return;
            }
            // Removes every handler for the peripheral, not a single one; an unknown peripheral is
            // ignored.
            peripheralDisconnectedAction[peripheral].RemoveAllHandlers();
            peripheralDisconnectedAction.Remove(peripheral);
        }

        public abstract void DiscoverServices(BlePeripheralInfo peripheral, ServicesDiscoveredCallback callback);

        public abstract void DiscoverCharacteristic(BleServiceInfo service, CharacteristicsDiscoveredCallback callback);

        public abstract void ReadCharacteristic(BleCharacteristicInfo characteristic, CharacteristicReadCallback callback);

        public abstract bool WriteCharacteristic(BleCharacteristicInfo characteristic, byte[] data,
            BleCharacteristicWriteType writeType, CharacteristicWroteCallback callback);

        public abstract void SubscribeCharacteristic(BleCharacteristicInfo characteristicInfo, CharacteristicNotificationEnabledCallback callback);

        public abstract void Dispose();

        public abstract void RegisterCharacteristicUpdatedAction(BleCharacteristicInfo characteristic, CharacteristicUpdatedCallback action);

        public abstract void UnregisterCharacteristicUpdatedAction(BleCharacteristicInfo characteristic);

        /// <summary>
        /// Throws ObjectDisposedException named after the concrete subclass once IsDisposed is set.
        /// </summary>
        protected void CheckDisposed()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
        }

        /// <summary>
        /// Holds one-shot callbacks for pending operations, keyed by peripheral, service or
        /// characteristic.
        /// </summary>
        protected BleCallbackCollection callbacks = new BleCallbackCollection();
    }
}
