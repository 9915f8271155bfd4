/*
 * Presents several device adapters as one. A BLE adapter is always added at construction, and a
 * simulator adapter is added or removed through UseSimulator. Most operations fan out to the
 * sub-adapters that are not disposed. Some combine the results (scan start, device lists); others
 * take the first adapter that answers (signal strength, device creation, release). The combined
 * state is On if any sub-adapter is on, otherwise Off if any is off, otherwise Unavailable.
 * Disposing disposes and drops every sub-adapter, after which most members throw
 * ObjectDisposedException.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using AiUnity.NLog.Core;
using Sydenor.Backend.Device.Ble;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.Device.Simulator;
using Sydenor.Backend.Settings;
using ResistanceController = Sydenor.Backend.Device.ResistanceController;

#endregion

namespace Sydenor.Backend.Device
{
    public sealed class MainDeviceAdapter : IDeviceAdapter
    {
        private static readonly NLogger log = PeldaRia.Logging.SydenorLogger.GetLogger();
        /// <summary>
        /// Evaluated once when the type loads, so changing the log level or the config later does
        /// not switch debug output on or off.
        /// </summary>
        private static readonly bool debug = log.IsDebugEnabled && AppConfig.DebugDeviceAdapter;
        private static readonly bool info = log.IsInfoEnabled;

        /// <summary>
        /// Order matters: CreateDevice and SignalStrength ask the sub-adapters in list order and
        /// stop at the first hit.
        /// </summary>
        private readonly List<IDeviceAdapter> subAdapters = new List<IDeviceAdapter>();
        private IDeviceEnvironment settings;

        /// <summary>
        /// The UseSimulator assignment runs while the list is still empty. So when SimulatorAsReal
        /// is on, the simulator adapter is added before the BLE adapter and is asked first.
        /// </summary>
        public MainDeviceAdapter(IDeviceEnvironment settings)
        {
            if (info)
            {
                log.Info("Device main manager starting");
            }

            this.settings = settings;

            UseSimulator = AppConfig.SimulatorAsReal;
            subAdapters.Add(new BleDeviceAdapter(settings));

            if (info)
            {
                log.Info("Device main manager started");
            }
        }

        /// <summary>
        /// Priority is On over Off over Unavailable. With no sub-adapters, as after Dispose clears
        /// them, the IsDisposed check answers Disposed first.
        /// </summary>
        public DeviceAdapterState State
        {
            get
            {
                if (IsDisposed)
                {
                    return DeviceAdapterState.Disposed;
                }

                if (subAdapters.Any(a => a.State == DeviceAdapterState.On))
                {
                    return DeviceAdapterState.On;
                }

                if (subAdapters.Any(a => a.State == DeviceAdapterState.Off))
                {
                    return DeviceAdapterState.Off;
                }

                return DeviceAdapterState.Unavailable;
            }
        }

        public bool IsScanning => subAdapters.Any(adapter => !adapter.IsDisposed && adapter.IsScanning);

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Derived from the list rather than stored: true while any sub-adapter handles the
        /// Simulator interface.
        /// </summary>
        public bool UseSimulator
        {
            get => subAdapters.Any(a => a.Interfaces.Contains(ConnectionInterface.Simulator));
            set
            {
                CheckDisposed();

                // SimulatorAsReal forces the simulator on, so setting false has no effect while
                // that config is set.
                value |= AppConfig.SimulatorAsReal;

                // Prevents adding a second simulator adapter, and skips removal when none is
                // present.
                if (value == UseSimulator)
                {
                    return;
                }


                if (debug)
                {
                    log.Debug($"{nameof(MainDeviceAdapter)} Setting use simulator to : {value}");
                }

                if (value)
                {
                    subAdapters.Add(new SimulatorDeviceAdapter(settings));
                }
                else
                {
                    // ToList snapshots the matches so that removing from subAdapters does not
                    // break the enumeration. Each removed adapter is reset first but not disposed.
                    foreach (IDeviceAdapter adapter in subAdapters.Where(a => a.Interfaces.Contains(ConnectionInterface.Simulator)).ToList())
                    {
                        adapter.Reset();
                        subAdapters.Remove(adapter);
                    }
                }
            }
        }

        /// <summary>
        /// Filters by interface whatever the adapter's state, unlike Interfaces, which lists only
        /// the interfaces of adapters that are On.
        /// </summary>
        public IEnumerable<IDeviceAdapter> GetAdapters(ConnectionInterface connectionInterface) => subAdapters.Where(s => s.Interfaces.Contains(connectionInterface));

        public IEnumerable<ConnectionInterface> Interfaces => subAdapters.Where(s => s.State == DeviceAdapterState.On).SelectMany(s => s.Interfaces).Distinct();

        public void Reset()
        {
            CheckDisposed();

            foreach (IDeviceAdapter adapter in subAdapters.Where(a => !a.IsDisposed))
            {
                adapter.Reset();
            }
        }

        /// <summary>
        /// Returns the first non-null reading in list order, or null if no sub-adapter knows the
        /// address.
        /// </summary>
        public SignalStrength SignalStrength(string deviceAddress)
        {
            CheckDisposed();

            foreach (IDeviceAdapter subAdapter in subAdapters)
            {
                SignalStrength signal = subAdapter.SignalStrength(deviceAddress);
                if (signal != null)
                {
                    return signal;
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the same On, Off, Unavailable priority as State, but only over adapters that handle
        /// the given interface; if none do, the result is Unavailable.
        /// </summary>
        public DeviceAdapterState GetState(ConnectionInterface connectionInterface)
        {
            if (IsDisposed)
            {
                return DeviceAdapterState.Disposed;
            }

            var adapters = subAdapters.Where(m => m.Interfaces.Contains(connectionInterface)).ToArray();

            DeviceAdapterState state;
            if (adapters.Any(adapter => adapter.State == DeviceAdapterState.On))
            {
                state = DeviceAdapterState.On;
            }
            else if (adapters.Any(adapter => adapter.State == DeviceAdapterState.Off))
            {
                state = DeviceAdapterState.Off;
            }
            else
            {
                state = DeviceAdapterState.Unavailable;
            }

            return state;
        }

        /// <summary>
        /// Starts every live sub-adapter with no short-circuit and reports true if at least one
        /// started.
        /// </summary>
        public bool StartScan()
        {
            CheckDisposed();

            var res = false;
            foreach (IDeviceAdapter adapter in subAdapters.Where(adapter => !adapter.IsDisposed))
            {
                res |= adapter.StartScan();
            }

            return res;
        }

        public void StopScan()
        {
            CheckDisposed();

            foreach (IDeviceAdapter adapter in subAdapters.Where(adapter => !adapter.IsDisposed))
            {
                adapter.StopScan();
            }
        }

        /// <summary>
        /// Unlike most members this does not check disposal; after Dispose the list is empty and it
        /// returns false.
        /// </summary>
        public bool IsDeviceCreated(DeviceInfo deviceInfo) => subAdapters.Any(adapter => adapter.IsDeviceCreated(deviceInfo));

        /// <summary>
        /// Tries the live sub-adapters in order and returns the first non-null device. A
        /// BleDeviceCreateException from one adapter is logged and the next adapter is tried; other
        /// exceptions propagate. Null means no adapter produced a device.
        /// </summary>
        public BaseDevice CreateDevice(DeviceInfo deviceInfo)
        {
            CheckDisposed();

            if (deviceInfo == null)
            {
                throw new ArgumentNullException(nameof(deviceInfo));
            }

            if (info)
            {
                log.Info("Creating device: " + deviceInfo.DebugString());
            }

            foreach (IDeviceAdapter deviceAdapter in subAdapters)
            {
                if (!deviceAdapter.IsDisposed)
                {
                    try
                    {
                        BaseDevice device = deviceAdapter.CreateDevice(deviceInfo);
                        if (device != null)
                        {
                            return device;
                        }
                    }
                    catch (BleDeviceCreateException e)
                    {
                        log.Error(e, $"Unable to create {nameof(BaseDevice)} from {deviceInfo.DebugString()} on {deviceAdapter.GetType()}");
                    }
                }
            }

            return null;
        }

        public bool ReleaseDevice(BaseDevice device)
        {
            CheckDisposed();

            if (info)
            {
                log.Info("Releasing device: " + device.DeviceInfo.DebugString());
            }

            // Any stops at the first adapter that reports a release, so later adapters are not
            // asked.
            return subAdapters.Where(adapter => !adapter.IsDisposed).Any(adapter => adapter.ReleaseDevice(device));
        }

        /// <summary>
        /// Concatenates the devices from every live sub-adapter into a new list.
        /// </summary>
        public IEnumerable<BaseDevice> GetDevices()
        {
            CheckDisposed();

            var devices = new List<BaseDevice>();
            foreach (IDeviceAdapter adapter in subAdapters.Where(adapter => !adapter.IsDisposed))
            {
                devices.AddRange(adapter.GetDevices());
            }

            return devices;
        }

        // Dispose
        #region Dispose

        public void Dispose()
        {
            Dispose(true);
            // ReSharper disable once GCSuppressFinalizeForTypeWithoutDestructor
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Repeated calls do nothing once IsDisposed is set. Sub-adapters are disposed only on the
        /// explicit path; from the finalizer only the flag is set.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }

            if (disposing)
            {
                // Free any other managed objects here.
                subAdapters.ForEach(s => s.Dispose());
                subAdapters.Clear();

                settings = null;
            }

            IsDisposed = true;
        }

        ~MainDeviceAdapter()
        {
            Dispose(false);
        }

        private void CheckDisposed()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(nameof(MainDeviceAdapter));
            }
        }

        #endregion
    }
}
