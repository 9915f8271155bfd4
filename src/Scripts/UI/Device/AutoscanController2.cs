/*
 * Picks bike devices automatically. It scans for a fixed time, records each discovered device by
 * address, and assigns a power source first, then controllable, heart rate and cadence from the
 * best untried candidates. Discovery messages drive selection, and connection-status messages
 * resolve pending candidates, held at most one per source type in connectingDevices. Other sources
 * are tried only once a power device exists. One-shot timers bound the scan, the pending power
 * connection and all other pending connections together. When every source is set, or the scan has
 * ended with nothing pending, the completion action runs and the controller disposes itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AiUnity.Common.Extensions;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.Device.Messages;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils.Threading;
using Sydenor.UI.Device;
using Sydenor.UI.Device.Extensions;
using PeldaRia.Logging;
using Timer = System.Threading.Timer;

namespace Sydenor.Backend.Device.Autoscan
{
    public class AutoscanController2 : IDisposable,
        IHandle<DeviceDiscoveredMessage>,
        IHandle<DeviceInfoChangedMessage>,
        IHandle<DeviceConnectionStatusChangedMessage>
    {
        #region Dispose

        /// <summary>
        /// The disposed flag makes repeated calls no-ops. Timers are disposed before unsubscribing
        /// and before the scan is stopped and removed devices are released through BikeManager.
        /// </summary>
        public void Dispose()
        {
            if (disposed) return;
            
            DisposeTimers();
            UnsubscribeMessenger();
            CleanupBikeManger();
            connectingDevices.Clear();

            disposed = true;
        }
        
        private bool disposed = false;
        
        #endregion

        private readonly NLogger log = SydenorLogger.GetLogger();

        #region Init

        /// <summary>
        /// A null scan or connection timeout keeps the 15 s or 30 s default.
        /// </summary>
        public AutoscanController2(
            Action autoscanCompletedAction,
            TimeSpan? scan = default,
            TimeSpan? connection = default)
        {
            completedAction = autoscanCompletedAction ??
                              throw new ArgumentNullException("autoscanCompletedAction");
            if (scan.HasValue) scanTimeout = scan.Value;
            if (connection.HasValue) deviceConnectTimeout = connection.Value;
 
            bikeManager = IoC.Get<BikeManager>();
            messenger = IoC.Get<IEventAggregator>();
            messenger.SubscribeBeginOnUIThread(this);

            // Each DeviceSourceType gets an empty set up front, so later triedDevices[type]
            // lookups never miss a key.
            foreach (DeviceSourceType type in Enum.GetValues(typeof(DeviceSourceType)))
                triedDevices.Add(type, new HashSet<string>());

            // timeout for scan, when fire - autoscan complete
            scanTimer = CreateTimer(OnScanTimout, scanTimeout);
            Progress = AutoscanProgress.Scan;

            // Scanning starts only after subscribing and arming the scan timer, so early discovery
            // messages reach Handle.
            bikeManager.DeviceAdapter.StartScan();
        }
        
        private readonly BikeManager bikeManager;
        private readonly IEventAggregator messenger;
        private readonly Action completedAction;

        #endregion

        #region Handle Messages

        /// <summary>
        /// Each discovery records the device and then retries power selection, which is what moves
        /// the run forward while scanning.
        /// </summary>
        public void Handle(DeviceDiscoveredMessage message)
        {
            DeviceInfo info = message.DeviceInfo;
            UpdateDeviceInfo(info);

            CheckAndSetPowerSource();
        }

        public void Handle(DeviceInfoChangedMessage message) => UpdateDeviceInfo(message.DeviceInfo);

        public void Handle(DeviceConnectionStatusChangedMessage message)
        {
            BaseDevice device = message.Device;
            if (Debug) log.Debug($"Connection status update {device.Address}: {device.ConnectionStatus}");

            // Disconnects are ignored here; a pending device that never connects is dropped by its
            // timeout instead.
            if (!device.IsConnected) return;

            // A pending power device is matched by address first and handled alone, returning
            // before other types are checked.
            if (connectingDevices.ContainsKey(DeviceSourceType.Power))
            {
                if (connectingDevices[DeviceSourceType.Power]?.Address == device.Address)
                {
                    OnPowerDeviceProcessed(device);
                    return;
                }
            }

            // The matches are copied to a list because OnOtherDeviceProcessed removes entries from
            // connectingDevices, which must not change during enumeration. Several types can wait
            // on the same address, and each of them is processed.
            var otherConnectionDevices = new List<KeyValuePair<DeviceSourceType, BaseDevice>>(
                connectingDevices.Where(pair => pair.Value.Address == device.Address));
            foreach (var connection in otherConnectionDevices)
                OnOtherDeviceProcessed(connection.Key, connection.Value);
        }
        
        #endregion
        

        public AutoscanProgress Progress { get; private set; }

        public void Cancel()
        {
            // Throws ObjectDisposedException after completion or when BikeManager or its adapter
            // is gone. Otherwise it clears all four assignments and disposes without calling the
            // completion action.
            CheckDisposed();
            
            bikeManager?.SetSource(DeviceSourceType.Power, null);
            bikeManager?.SetSource(DeviceSourceType.HeartRate, null);
            bikeManager?.SetSource(DeviceSourceType.Cadence, null);
            bikeManager?.SetControllable(null);
            
            Dispose();
        }
        
        /// <summary>
        /// Verbose logging needs both the debug level and the DebugDeviceAdapter setting.
        /// </summary>
        private bool Debug => log.IsDebugEnabled && AppConfig.DebugDeviceAdapter;

        // scanned devices, contains filtered devices, other keys may contains this devices too
        private readonly Dictionary<string, DeviceInfo> scannedDevices = new Dictionary<string, DeviceInfo>();

        // contains tried devices for special source
        private readonly Dictionary<DeviceSourceType, HashSet<string>> triedDevices
            = new Dictionary<DeviceSourceType, HashSet<string>>();

        // devices try to connects
        private readonly Dictionary<DeviceSourceType, BaseDevice> connectingDevices
            = new Dictionary<DeviceSourceType, BaseDevice>();

        // timeout for scan
        private Timer scanTimer;
        private readonly TimeSpan scanTimeout = TimeSpan.FromSeconds(15);

        // timeout for connect device
        private readonly TimeSpan deviceConnectTimeout = TimeSpan.FromSeconds(30);

        // autoscan complete if all devices set or timeouts reset to null
        private void CheckDoneAndInvoke()
        {
            // For example, with heart rate missing and the scan still running, this waits. After
            // the scan timeout, with connectingDevices empty, it completes even though heart rate
            // is unset.
            if (!IsDeviceSetComplete() && (scanTimer != null || !connectingDevices.IsNullOrEmpty())) return;

            if (Debug) log.Debug("Autoscan2 completed");

            completedAction?.Invoke();
            // Dispose follows, which unsubscribes and disposes the timers that could otherwise
            // re-enter this check.
            Dispose();
        }

        private bool IsDeviceSetComplete()
        {
            return bikeManager.DeviceSet.PowerSource != null &&
                   bikeManager.DeviceSet.HeartRateSource != null &&
                   bikeManager.DeviceSet.CadenceSource != null &&
                   bikeManager.DeviceSet.ResistanceController != null;
        }

        #region Power Source

        // timeout for connect Power devices
        private Timer powerTimer;

        private void CheckAndSetPowerSource()
        {
            // This is set on every discovery, even after the other-source phase began; when power
            // is already assigned, CheckAndSetSources switches it back to ConnectOther.
            Progress = AutoscanProgress.ConnectPower;

            // A null scanTimer means the scan has timed out, so no new power candidate is started
            // and the run is only checked for completion.
            if (scanTimer == null)
            {
                CheckDoneAndInvoke();
                return;
            }

            // With power already assigned, each discovery retries the remaining source types
            // instead.
            if (bikeManager.GetDevice(DeviceSourceType.Power) != null)
            {
                CheckAndSetSources();
                return;
            }

            // Only one power candidate is pending at a time, and its status message or timeout
            // decides what happens next.
            if (connectingDevices.ContainsKey(DeviceSourceType.Power)) return;

            DeviceInfo info = GetDevicesByType(DeviceSourceType.Power).FirstOrDefault();

            if (info == null) return; // wait for discover  

            // The address is marked as tried before the device is created, so a failed creation or
            // connection never picks it again for power.
            triedDevices[DeviceSourceType.Power].Add(info.Address);

            BaseDevice device = bikeManager.DeviceAdapter.CreateDevice(info);
            if (device == null)
            {
                // Recursing moves to the next untried candidate, and it ends because each pass
                // adds one address to the tried set.
                CheckAndSetPowerSource();
                return;
            }

            if (device.IsConnected)
            {
                OnPowerDeviceProcessed(device);
                return;
            }

            connectingDevices[DeviceSourceType.Power] = device;
            // The power timer is created only here, when no power candidate was pending, so one
            // timer covers one candidate.
            powerTimer = CreateTimer(OnPowerDeviceConnectionTimeout, deviceConnectTimeout);
        }

        private void OnScanTimout(object state)
        {
            if (Debug) log.Debug("Autoscan finished, timeout elapsed!");

            bikeManager.DeviceAdapter.StopScan();
            DisposeScanTimer();
            CheckDoneAndInvoke();
        }

        private void OnPowerDeviceConnectionTimeout(object state)
        {
            if (Debug) log.Debug($"{DeviceSourceType.Power} device connection timeout");

            BaseDevice device = connectingDevices.ContainsKey(DeviceSourceType.Power)
                ? connectingDevices[DeviceSourceType.Power]
                : null;

            // The timer and the pending entry are cleared before releasing, then the next untried
            // power candidate is tried right away.
            DisposePowerTimer();
            connectingDevices.Remove(DeviceSourceType.Power);
            bikeManager.DeviceAdapter.ReleaseDevice(device);
            CheckAndSetPowerSource();
        }

        private void OnPowerDeviceProcessed(BaseDevice device)
        {
            DisposePowerTimer();
            connectingDevices.Remove(DeviceSourceType.Power);

            if (Debug) log.Debug($"{DeviceSourceType.Power} device processed: {device?.Address}");

            if (device == null)
            {
                CheckAndSetPowerSource();
                return;
            }

            // A device that has disconnected again, or that BikeManager rejects, is released and
            // the next candidate is tried.
            if (device.IsConnected && TrySetDeviceAsType(DeviceSourceType.Power, device))
                OnPowerSourceSet(device);
            else
                OnPowerDeviceSetFailed(device);
        }

        private void OnPowerSourceSet(BaseDevice device)
        {
            // If the power device's info also reports controllable or cadence, it is tried for
            // those roles. A failure there is ignored, since CheckAndSetSources then looks for
            // other candidates.
            TrySetPowerDeviceAsType(device, DeviceSourceType.Controllable);
            TrySetPowerDeviceAsType(device, DeviceSourceType.Cadence);
            CheckAndSetSources();
        }

        private void OnPowerDeviceSetFailed(BaseDevice device)
        {
            bikeManager.DeviceAdapter.ReleaseDevice(device);
            CheckAndSetPowerSource();
        }

        private void TrySetPowerDeviceAsType(BaseDevice device, DeviceSourceType type)
        {
            if (!device.DeviceInfo.IsType(type)) return;

            // The address is marked tried for this type even when setting fails, so the shared
            // power device is not offered to that role again.
            triedDevices[type].Add(device.Address);
            TrySetDeviceAsType(type, device);
        }

        #endregion

        // timeout for connect all other devices
        private Timer otherTimer;

        private void CheckAndSetSources()
        {
            Progress = AutoscanProgress.ConnectOther;

            // One shared timer bounds all non-power connections; it is created only when none
            // exists, so after firing and disposal a later pass arms a new one.
            if (otherTimer == null) otherTimer = CreateTimer(OnOtherDeviceConnectionTimeout, deviceConnectTimeout);
            foreach (DeviceSourceType type in new[]
            {
                DeviceSourceType.Controllable,
                DeviceSourceType.HeartRate,
                DeviceSourceType.Cadence
            }) CheckAndSetSource(type);
        }

        private void CheckAndSetSource(DeviceSourceType type)
        {
            // A type that already has a device or a pending candidate is skipped, keeping at most
            // one pending device per type.
            if (bikeManager.GetDevice(type) != null ||
                connectingDevices.Keys.Any(t => t == type)) return;

            DeviceInfo info = GetDevicesByType(type).FirstOrDefault();
            if (info == null) return;

            triedDevices[type].Add(info.Address);

            BaseDevice device = bikeManager.DeviceAdapter.CreateDevice(info);
            if (device == null)
            {
                // Recurses to the next untried candidate for this type; the tried set grows each
                // pass, so the recursion ends.
                CheckAndSetSource(type);
                return;
            }

            if (Debug) log.Debug($"Adding device to connect to {type}: {device.Address}");

            if (device.IsConnected)
            {
                OnOtherDeviceProcessed(type, device);
                return;
            }

            // Pending non-power devices get no timer of their own; only otherTimer drops them.
            connectingDevices[type] = device;
        }

        private void OnOtherDeviceConnectionTimeout(object state)
        {
            if (Debug) log.Debug($"{DeviceSourceType.Power} device connection timeout");

            DisposeOtherTimer();
            // Every pending candidate is dropped at once. If the scan is still running, later
            // discoveries can start new candidates and arm a new timer.
            connectingDevices.Clear();
            bikeManager.ReleaseRemovedDevices();
            CheckDoneAndInvoke();
        }

        private void OnOtherDeviceProcessed(DeviceSourceType type, BaseDevice device)
        {
            // The entry is removed before setting, so on failure CheckAndSetSource can pick a
            // replacement for this type.
            connectingDevices.Remove(type);

            if (Debug) log.Debug($"{type} device processed: {device?.Address}");

            if (device == null)
            {
                CheckAndSetSource(type);
                return;
            }

            if (device.IsConnected && TrySetDeviceAsType(type, device))
                OnOtherDeviceSet();
            else
                OnOtherDeviceSetFailed(type, device);
        }

        private void OnOtherDeviceSet() => CheckDoneAndInvoke();

        private void OnOtherDeviceSetFailed(DeviceSourceType type, BaseDevice device)
        {
            // The same device object may still be pending for another type, so it is released only
            // when no entry refers to it.
            bool deviceNotContainsInConnections = connectingDevices.Values
                .All(d => d != device);
            if (deviceNotContainsInConnections)
                bikeManager.DeviceAdapter.ReleaseDevice(device);

            CheckAndSetSource(type);
        }

        #region Scanned Devices Queue

        private static int InterfaceComparison(DeviceInfo i1, DeviceInfo i2)
        {
            // Orders by interface priority, lowest Priority() value first.
            return i1.Interface.Priority().CompareTo(i2.Interface.Priority());
        }

        private bool TrySetDeviceAsType(DeviceSourceType type, BaseDevice device)
        {
            // A failure returns false instead of throwing: an exception from BikeManager, or an
            // unsupported type reaching the default branch, is logged. Controllable devices are
            // wrapped in a ResistanceController first.
            try
            {
                switch (type)
                {
                    case DeviceSourceType.Power:
                    case DeviceSourceType.HeartRate:
                    case DeviceSourceType.Cadence:
                        bikeManager.SetSource(type, device);
                        if (Debug) log.Debug($"Successful set {type} source: {device?.Address}");
                        return true;
                    case DeviceSourceType.Controllable:
                        bikeManager.SetControllable(device == null ? null : new ResistanceController(device));
                        if (Debug) log.Debug($"Successful set {type} source: {device?.Address}");
                        return true;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            catch (Exception e)
            {
                log.Error(e, $"Unable to set {device?.Address} as {type}");
                return false;
            }
        }

        private Queue<DeviceInfo> GetDevicesByType(DeviceSourceType type, Comparison<DeviceInfo> comparision = null)
        {
            // Candidates are scanned devices of this type whose address has not yet been tried for
            // it, ordered by interface priority; callers take only the first.
            return GetDevicesByPredicate(
                info => !triedDevices[type].Contains(info.Address) && info.IsType(type),
                (info1, info2) =>
                {
                    var cmp = InterfaceComparison(info1, info2);
                    if (cmp != 0) return cmp;

                    return cmp;
                });
        }

        private Queue<DeviceInfo> GetDevicesByPredicate(Func<DeviceInfo, bool> predicate,
            Comparison<DeviceInfo> comparision = null)
        {
            return SortToQueue(scannedDevices.Values.Where(predicate).ToList(), comparision);
        }

        private static Queue<DeviceInfo> SortToQueue(List<DeviceInfo> list, Comparison<DeviceInfo> comparision = null)
        {
            list.Sort(comparision ?? InterfaceComparison);
            return new Queue<DeviceInfo>(list);
        }

        #endregion

        #region Timers

        private Timer CreateTimer(TimerCallback callback, TimeSpan dueTime)
        {
            // The zero period makes each timer fire once after dueTime, and the callback is passed
            // through UITimerCallbackMonitor rather than handed to the timer directly.
            return new Timer(new UITimerCallbackMonitor(callback), null, dueTime, TimeSpan.Zero);
        }

        #endregion

        /// <summary>
        /// Keyed by address, so a later message for the same device replaces its earlier info.
        /// </summary>
        private void UpdateDeviceInfo(DeviceInfo info) => scannedDevices[info.Address] = info;

        #region DisposeHelpers

        private void CheckDisposed()
        {
            // Called only by Cancel; it checks the controller, then BikeManager, then its adapter.
            if (disposed)
                throw new ObjectDisposedException("AutoscanController2");
            
            if (bikeManager.IsDisposed)
                throw new ObjectDisposedException("bikeManager");
            
            if (bikeManager.DeviceAdapter.IsDisposed)
                throw new ObjectDisposedException("DeviceAdapter");
        }
        
        private void DisposeScanTimer()
        {
            if (scanTimer == null) return;
            scanTimer.Dispose();
            scanTimer = null;
        }

        private void DisposePowerTimer()
        {
            if (powerTimer == null) return;
            powerTimer.Dispose();
            powerTimer = null;
        }

        private void DisposeOtherTimer()
        {
            if (otherTimer == null) return;
            otherTimer.Dispose();
            otherTimer = null;
        }

        private void DisposeTimers()
        {
            DisposeScanTimer();
            DisposePowerTimer();
            DisposeOtherTimer();
        }

        private void UnsubscribeMessenger()
        {
            if (messenger == null) log.Warn("Messenger null, should not happen");
            messenger?.Unsubscribe(this);
        }

        private void CleanupBikeManger()
        {
            if (bikeManager == null) log.Warn("BikeManager null, should not happen");
            else if (bikeManager.DeviceAdapter == null) log.Warn("DeviceAdapter null, should not happen");

            // Cleanup is skipped when BikeManager is already disposed; otherwise the scan is
            // stopped and removed devices are released.
            if (bikeManager == null || bikeManager.IsDisposed) return;
            bikeManager.DeviceAdapter?.StopScan();
            bikeManager.ReleaseRemovedDevices();
        }

        #endregion
    }
}
