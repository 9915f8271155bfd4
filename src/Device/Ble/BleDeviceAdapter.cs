/*
 * Adapts a Bluetooth LE hardware interface to the device-adapter base class. It mirrors the
 * radio's power state into State, runs peripheral scans, and creates or releases BleDevice objects
 * keyed by address. Scan results flow from the hardware callback through scanDevicesCache into
 * DiscoveredDevicesInternal, and leave as a discovered-device message when the peripheral is named
 * and connectable. DeviceInfoChangedMessage events from the messenger feed the same cache, so
 * SignalStrength can answer for devices that were seen but never created. Disposal removes the
 * state handler before disposing the hardware interface, then unsubscribes from the messenger.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using PeldaRia.Logging;
using PeldaRia.Utils;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.HwInterface.Osx;
using Sydenor.Backend.Device.Ble.Scan;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.Device.Messages;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Device.Ble
{
    public class BleDeviceAdapter : DeviceAdapter, IHandle<DeviceInfoChangedMessage>
    {
        private static readonly AiUnity.NLog.Core.NLogger log = SydenorLogger.GetLogger();

        private readonly IBleHwInterface hwInterface;

        /// <summary>
        /// Evaluated on every access, so changing the log level or either config flag takes effect
        /// at once. It needs debug logging enabled plus at least one of the two flags.
        /// </summary>
        private static bool Debug
        {
            get { return log.IsDebugEnabled && (AppConfig.DebugDeviceAdapter || AppConfig.DebugBleAdapter); }
        }


        /// <summary>
        /// Set only from the hardware's native state: once in the constructor and again on each
        /// Bluetooth state change.
        /// </summary>
        public override DeviceAdapterState State { get; protected set; }


        /// <summary>
        /// Reports disposed only when both the base adapter and the hardware interface are
        /// disposed, whereas CheckDisposed throws if either one is.
        /// </summary>
        public override bool IsDisposed => base.IsDisposed && hwInterface.IsDisposed;


        // =================================================================================================================

        private readonly ScanDevicesCache scanDevicesCache = new ScanDevicesCache();


        // =================================================================================================================

        public BleDeviceAdapter(IDeviceEnvironment settings) : base(settings)
        {
            // DeviceInfoChangedMessage handlers run on the UI thread through this subscription.
            messenger.SubscribeBeginOnUIThread(this);

            hwInterface = BleOsxHwInterface.GetInterface();

            // The handler is attached before the initial read below. Both set State from the
            // native value, so a change that arrives in between still ends in the current state.
            hwInterface.BluetoothStateChanged += OnHwInterfaceBluetoothStateChanged;

            State = StateFromNativeState(hwInterface.BleState);
        }


        protected override ConnectionInterface Interface => ConnectionInterface.BLE;

        /// <summary>
        /// Refuses with false unless the radio is On; results arrive later through
        /// PeripheralDiscoveredAction.
        /// </summary>
        protected override bool StartScanInternal()
        {
            if (State != DeviceAdapterState.On)
            {
                return false;
            }

            if (hwInterface == null)
            {
                return false;
            }

            // Passes null as the service list and routes each advertisement to
            // PeripheralDiscoveredAction.
            hwInterface.ScanForPeripheralsWithServices(null, PeripheralDiscoveredAction);

            return true;
        }

        protected override void StopScanInternal()
        {
            hwInterface?.StopScan();
        }

        /// <summary>
        /// Throws for a null argument or after disposal. Returns the existing instance for an
        /// address already created, and returns null for non-BLE info or a failed creation.
        /// </summary>
        public override BaseDevice CreateDevice(DeviceInfo deviceInfo)
        {
            CheckDisposed();

            if (deviceInfo == null)
            {
                throw new ArgumentNullException("deviceInfo");
            }

            if (hwInterface == null) return null;

            if (deviceInfo.Interface != Interface) return null;


            // check is already created
            if (IsDeviceCreated(deviceInfo))
            {
                if (Debug)
                    log.Debug("Device " + deviceInfo.DebugString() + " already exists!");

                return DevicesInternal[deviceInfo.Address];
            }


            // create
            try
            {
                // A BleDeviceCreateException from here is logged and turned into null; any other
                // exception propagates to the caller.
                var device = new BleDevice(deviceInfo, EnvironmentSettings, hwInterface);

                // Puts the info into the scan cache so SignalStrength and later advertisement
                // merges see it.
                scanDevicesCache.Update(deviceInfo);

                // Replaces the dictionary with a copy holding the new entry instead of mutating
                // it, so code holding the old reference keeps an unchanged snapshot. The
                // initializer's Add throws if device.Address is already a key, which the created
                // check above is meant to exclude.
                DevicesInternal = new Dictionary<string, BaseDevice>(DevicesInternal)
                {
                    { device.Address, device }
                };

                if (Debug)
                    log.Debug("Device " + deviceInfo.DebugString() + " created!");

                return device;
            }
            catch (BleDeviceCreateException e)
            {
                log.Warn(e, e.Message);
                return null;
            }
        }

        public override bool ReleaseDevice(BaseDevice device)
        {
            CheckDisposed();

            // Any non-BLE device, including null, yields false and never reaches the base release.
            if (!(device is BleDevice bleDevice)) return false;

            return base.ReleaseDevice(bleDevice);
        }


        // =================================================================================================================

        private void OnHwInterfaceBluetoothStateChanged(IBleHwInterface sender, BleState state)
        {
            State = StateFromNativeState(state);

            // Stops an active scan once the radio leaves On, matching StartScanInternal's rule
            // that scanning needs the On state.
            if (State != DeviceAdapterState.On)
            {
                if (IsScanning) StopScan();
            }
        }

        protected override void DisposeInternal()
        {
            Reset();

            if (hwInterface != null)
            {
                // Unhooking before Dispose means no further state callback can reach this adapter
                // through the event.
                hwInterface.BluetoothStateChanged -= OnHwInterfaceBluetoothStateChanged;
                hwInterface.Dispose();
            }

            messenger?.Unsubscribe(this);
        }

        protected override void CheckDisposed()
        {
            base.CheckDisposed();

            if (hwInterface?.IsDisposed == true)
            {
                throw new ObjectDisposedException("hwInterface");
            }
        }

        /// <summary>
        /// Prefers the signal strength of a created device, then falls back to the cached scan
        /// value. Returns null when the address is in neither.
        /// </summary>
        public override SignalStrength SignalStrength(string deviceAddress)
        {
            CheckDisposed();

            var device = DevicesInternal.GetValueOrDefault(deviceAddress);
            if (device != null)
            {
                return device.SignalStrength;
            }

            return scanDevicesCache.Get(deviceAddress)?.SignalStrength;
        }

        public void Handle(DeviceInfoChangedMessage message)
        {
            var info = message.DeviceInfo;

            // Only BLE device infos are merged into the scan cache; infos for other interfaces are
            // ignored.
            if (info.Interface == Interface)
            {
                scanDevicesCache.Update(info);
            }
        }

        private void PeripheralDiscoveredAction(BleAdvertisementInfo advInfo)
        {
            var peripheralInfo = advInfo.Peripheral;
            // Advertisements without an address are dropped because the cache and the discovered
            // map are keyed by it.
            if (peripheralInfo.Address == null) return;

            // Update returns the merged advertisement, and that merged value decides publishing.
            // The cached DeviceInfo then overwrites any earlier discovered entry for the same
            // address.
            advInfo = scanDevicesCache.Update(advInfo);

            var info = scanDevicesCache.GetInfo(peripheralInfo.Address);


            DiscoveredDevicesInternal[peripheralInfo.Address] = info;

            TryPublishDiscoveredDeviceMessage(info, advInfo);
        }

        private void TryPublishDiscoveredDeviceMessage(DeviceInfo info, BleAdvertisementInfo advInfo)
        {
            // Publishes only for peripherals with a non-empty name that advertise as connectable.
            // Others remain in DiscoveredDevicesInternal but announce nothing.
            if (!string.IsNullOrEmpty(info.Name)
                && advInfo.Connectable
            )
            {
                PublishDiscoveredDeviceMessage(info);
            }
        }

        private static DeviceAdapterState StateFromNativeState(BleState nativeState)
        {
            // Unauthorized, resetting and off all map to Off; any value not listed maps to
            // Unknown.
            switch (nativeState)
            {
                case BleState.On:
                    return DeviceAdapterState.On;
                case BleState.Unavailable:
                    return DeviceAdapterState.Unavailable;
                case BleState.Unauthorize:
                case BleState.Reseting:
                case BleState.Off:
                    return DeviceAdapterState.Off;
                default:
                    return DeviceAdapterState.Unknown;
            }
        }
    }
}
