/*
 * Simulated device adapter. A scan publishes up to 15 discovered devices, one per second, cycling
 * through six device kinds described by the parallel Services and Characteristics tables.
 * CreateDevice maps an address back to its kind by the number it contains and builds a
 * SimulatorDevice whose commands come from those tables. While the adapter is On, a timer sweeps
 * each created device's signal strength up and down between -100 and 0. The constructor calls
 * TurnOn, so a new adapter starts On with its timer running.
 */
#define NLOG_ALL

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

using AiUnity.NLog.Core;

using Sydenor.Backend.Device.Ble.BleApi;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils.Threading;

using PeldaRia.Logging;
using PeldaRia.Maths;

using System.Threading;
using System.Threading.Tasks;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Simulator
{
    public class SimulatorDeviceAdapter : DeviceAdapter
    {
        #region Private Members ---------------------------------------------------------

        private static readonly NLogger log = SydenorLogger.GetLogger();
        private static readonly bool debug = log.IsDebugEnabled && AppConfig.DebugDeviceAdapter;

        /// <summary>
        /// Only DeviceInfo entries with this interface are accepted by CreateDevice, and
        /// GenerateDiscoveredDevice stamps it on every device it builds.
        /// </summary>
        protected override ConnectionInterface Interface
        {
            get
            {
                return ConnectionInterface.Simulator;
            }
        }

        /// <summary>
        /// The device loop ends after about 15 s, but this timeout still calls StopScan at 30 s
        /// unless the scan was cancelled first.
        /// </summary>
        private static readonly TimeSpan ScanTimeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// DevicesTypesCount must equal the number of rows in Services and Characteristics. The
        /// kind constants 0 to 5 are row indexes into both tables.
        /// </summary>
        public const int DevicesTypesCount = 6;
        public const int SuperDevice = 0;
        public const int CyclingDevice = 1;
        public const int PowerDevice = 2;
        public const int CadenceDevice = 3;
        public const int SpeedDevice = 4;
        public const int HeartRateDevice = 5;
        /// <summary>
        /// Used when AppConfig.SimulatorPower is zero or negative.
        /// </summary>
        public const int DefaultSimulatorPower = 150;
        /// <summary>
        /// With six kinds, device numbers 0 to 14 cycle through the kinds two and a half times.
        /// </summary>
        const int MaxScanDevices = 15;

        // In order to ease the UI for simulator powers.
        // Important: Don't change the order of devices on "Device simulator assignment" in ProjectSettings to keep the balance.
        private static readonly Guid[][] Services = {
            new[] { Backend.Device.Ble.BleApi.Services.DeviceInfo, Backend.Device.Ble.BleApi.Services.Battery, Simulators.Power, Simulators.Speed, Simulators.Cadence, Simulators.HeartRate },
            new[] { Backend.Device.Ble.BleApi.Services.DeviceInfo, Backend.Device.Ble.BleApi.Services.Battery, Simulators.Power, Simulators.Speed, Simulators.Cadence },
            new[] { Backend.Device.Ble.BleApi.Services.DeviceInfo, Backend.Device.Ble.BleApi.Services.Battery, Simulators.Power },
            new[] { Backend.Device.Ble.BleApi.Services.DeviceInfo, Backend.Device.Ble.BleApi.Services.Battery, Simulators.Cadence },
            new[] { Backend.Device.Ble.BleApi.Services.DeviceInfo, Backend.Device.Ble.BleApi.Services.Battery, Simulators.Speed },
            new[] { Backend.Device.Ble.BleApi.Services.DeviceInfo, Simulators.HeartRate },
        };

        /// <summary>
        /// Row i pairs with Services row i. Only rows 0 to 2 carry SensorLocation, so only super,
        /// cycling and power devices get GetSensorLocation.
        /// </summary>
        private static readonly Guid[][] Characteristics = {
            new[] { Ble.BleApi.Characteristics.ManufactureNameString, Ble.BleApi.Characteristics.SoftwareRevision, Ble.BleApi.Characteristics.SensorLocation },
            new[] { Ble.BleApi.Characteristics.ManufactureNameString, Ble.BleApi.Characteristics.SoftwareRevision, Ble.BleApi.Characteristics.SensorLocation },
            new[] { Ble.BleApi.Characteristics.ManufactureNameString, Ble.BleApi.Characteristics.SoftwareRevision, Ble.BleApi.Characteristics.SensorLocation },
            new[] { Ble.BleApi.Characteristics.ManufactureNameString, Ble.BleApi.Characteristics.SoftwareRevision },
            new[] { Ble.BleApi.Characteristics.ManufactureNameString, Ble.BleApi.Characteristics.SoftwareRevision },
            new[] { Ble.BleApi.Characteristics.ManufactureNameString, Ble.BleApi.Characteristics.SoftwareRevision },
        };

        #endregion

        #region Public Methods ----------------------------------------------------------

        public SimulatorDeviceAdapter(IDeviceEnvironment settings) : base(settings)
        {
            // Turns the adapter on at once, so the signal timer starts during construction.
            TurnOn();
        }

        // power signal strength
        private readonly Dictionary<string, int> simulateSignalStrengthStepDictionary = new Dictionary<string, int>();
        /// <summary>
        /// The starting step for devices that have no stored step yet. Changing it does not affect
        /// devices already swept.
        /// </summary>
        public int SimulateSignalStrengthStep { get; set; } = 5;

        /// <summary>
        /// Non-null only between TurnOn and TurnOff.
        /// </summary>
        private Timer timer;

        public override DeviceAdapterState State { get; protected set; }

        public void TurnOff()
        {
            CheckDisposed();

            // Only an On adapter switches off, so repeated calls do nothing.
            if (State != DeviceAdapterState.On)
                return;

            Reset();

            timer?.Dispose();
            timer = null;

            State = DeviceAdapterState.Off;
        }

        public void TurnOn()
        {
            CheckDisposed();

            // Switching on is allowed only from Off or Unknown, so a second TurnOn does not create
            // a second timer.
            if (State != DeviceAdapterState.Off && State != DeviceAdapterState.Unknown)
                return;

            State = DeviceAdapterState.On;

            timer = new Timer(new UITimerCallbackMonitor(TimerCallback));
            // The first tick comes 2 s after switching on, then one per second.
            timer.Change(dueTime: 2000, period: 1000);
        }

        public override BaseDevice CreateDevice(DeviceInfo deviceInfo)
        {
            CheckDisposed();

            if (Interface != deviceInfo.Interface)
            {
                if (debug)
                    log.Debug("Device {0} cannot be created, not supported interface!", deviceInfo.DebugString());

                return null;
            }

            // The same address returns the device already created instead of building a new one.
            if (IsDeviceCreated(deviceInfo))
            {
                if (debug)
                    log.Debug("Device {0} already exists!", deviceInfo.DebugString());

                return DevicesInternal[deviceInfo.Address];
            }

            // The first run of digits in the address, minus one, modulo the number of kinds, gives
            // the table row. Example: "::NFA8::" gives (8-1)%6 = 1, CyclingDevice. An address
            // without digits makes int.Parse throw FormatException. The index is already below
            // six, so the later check only adds gear commands for row 0, the super device.
            int index = (int.Parse(Regex.Match(deviceInfo.Address, @"\d+").Value) - 1) % DevicesTypesCount;
            // set available commands
            CommandType commandType = Services2Commands(Services[index], Characteristics[index]);
            // set optional available commands
            if (index % DevicesTypesCount == 0)
                commandType |= CommandType.SetTargetGear | CommandType.GetCurrentGear;

            var device = new SimulatorDevice(deviceInfo, EnvironmentSettings, commandType, AppConfig.SimulatorPower > 0 ? AppConfig.SimulatorPower : DefaultSimulatorPower);

            // A new dictionary replaces the old one instead of being changed in place, so the
            // timer's loop over the previous Values is not disturbed by an addition.
            DevicesInternal = new Dictionary<string, BaseDevice>(DevicesInternal)
            {
                { device.Address, device }
            };

            if (debug)
                log.Debug("Device {0} created!", deviceInfo.DebugString());

            return device;
        }

        protected override void DisposeInternal()
        {
            // Releases the same resources as TurnOff but leaves State unchanged.
            Reset();
            timer?.Dispose();
        }

        public override SignalStrength? SignalStrength(string deviceAddress)
        {
            CheckDisposed();

            // Null for an unknown address or for a device that has no signal reading yet.
            return DevicesInternal.GetValueOrDefault(deviceAddress)?.SignalStrength;
        }

        #endregion

        #region Private Methods ---------------------------------------------------------

        private void TimerCallback(object state)
        {
            foreach (BaseDevice device in DevicesInternal.Values)
            {
                UpdateSignalStrength(device);
            }
        }

        private void UpdateSignalStrength(BaseDevice device)
        {
            if (device == null)
                return;

            int simulateSignalStrengthStep;
            // After its first tick, each device keeps its own step, whose sign flips at the
            // bounds.
            if (!simulateSignalStrengthStepDictionary.TryGetValue(device.Address, out simulateSignalStrengthStep))
                simulateSignalStrengthStep = SimulateSignalStrengthStep;

            // A device with no reading yet yields null here and starts at -50 without the step
            // being added.
            var value = device.SignalStrength?.Value + simulateSignalStrengthStep;
            // Example with step 5: -50, -45, ..., 0; then the step flips and the value falls to
            // -100, where it flips again. With step 7 the value goes -43 ... -1 and then 6, which
            // clamps to 0 and still triggers the flip.
            var signalStrength = new SignalStrength(value: (value ?? -50).Clamp(-100, 0));

            if (signalStrength.Value == -100 || signalStrength.Value == 0)
                simulateSignalStrengthStep = -simulateSignalStrengthStep;

            simulateSignalStrengthStepDictionary[device.Address] = simulateSignalStrengthStep;

            device.SignalStrength = signalStrength;
        }

        #endregion

        #region Scanning ---------------------------------------------------------

        private Task searchTask;
        private CancellationTokenSource tokenSource;

        protected override bool StartScanInternal()
        {
            // A new scan starts only when none is running. While one runs, the method returns true
            // without restarting the loop or the timeout.
            if (searchTask == null || searchTask.IsCompleted)
            {
                if (debug)
                    log.Debug("Scan not running yet, starting!");

                // A fresh token source for each scan; StopScanInternal cancels it, disposes it and
                // clears it.
                tokenSource = new CancellationTokenSource();
                var ct = tokenSource.Token;
                searchTask = Task.Run(async () =>
                {
                    if (debug)
                        log.Debug("Scan started!");

                    // Was the CancellationToken canceled before we started?
                    ct.ThrowIfCancellationRequested();
                    // Simulate delay between each
                    for (int i = 0; i < MaxScanDevices; i++)
                    {
                        // Cancelling makes this delay throw, so the scan task ends as cancelled
                        // instead of publishing more devices.
                        await Task.Delay(TimeSpan.FromSeconds(1), ct);

                        // Poll on this property if you have to do
                        // other cleanup before throwing.
                        ct.ThrowIfCancellationRequested();

                        // Do a device discovered normally!
                        PublishDiscoveredDeviceMessage(GenerateDiscoveredDevice(i));
                    }

                    if (debug)
                        log.Debug("Scan: no more devices!");
                }, ct);

                // CancellationToken.None lets the continuation run even when the timeout delay is
                // cancelled. It then only logs, because a cancelled delay means the scan was
                // already stopped.
                Task.Delay(ScanTimeout, ct).ContinueWith(arg =>
                {
                    if (arg.IsCanceled)
                    {
                        if (debug)
                            log.Debug("Scan canceled!");
                    }
                    else
                    {
                        if (debug)
                            log.Debug("Scan finished, timeout elapsed!");

                        StopScan();
                    }
                }, CancellationToken.None);
            }

            return true;
        }

        protected override void StopScanInternal()
        {
            // Reached when no scan was started or the last one was already stopped.
            if (tokenSource == null)
            {
                if (debug)
                    log.Debug("Stop scan internal called, no scan running!");

                return;
            }

            lock (tokenSource)
            {
                if (debug)
                    log.Debug("Stop scan internal called, cancelling scan!");

                // Cancel before Dispose, so the scan loop and the timeout both observe the
                // cancellation. Clearing the field makes later stop calls return early.
                tokenSource.Cancel();
                tokenSource.Dispose();
                tokenSource = null;
            }
        }

        public DeviceInfo GenerateDiscoveredDevice(int number)
        {
            // Example: number 7 gives kind 7%6 = 1, CyclingDevice, and ordinal 7/6+1 = 2. The
            // result is "CyclingDevice 2" at address "::NFA8::", which CreateDevice maps back to
            // row 1.
            int indexOfService = number % DevicesTypesCount;
            int index = number / DevicesTypesCount + 1;

            // The address uses number+1, which is what makes CreateDevice's minus-one step recover
            // the kind. The table rows are read before the switch, so a negative number fails
            // there with IndexOutOfRangeException.
            var builder = new DeviceInfo.DeviceInfoBuilder(Interface, $"::NFA{number + 1}::") // SIM devices must match NFA devices' address
                .AddAttributes(AttributesForServices(Services[indexOfService], Characteristics[indexOfService]));

            switch (indexOfService)
            {
                case SuperDevice:
                    // Super and cycling devices report resistance control, so IsType treats them
                    // as Controllable.
                    return builder.Name($"SuperDevice {index}").Manufacturer("Sydenor").ResistanceControl(true).Build();

                case CyclingDevice:
                    return builder.Name($"CyclingDevice {index}").Manufacturer("EvriNia").ResistanceControl(true).Build();

                case PowerDevice:
                    return builder.Name($"PowerDevice {index}").Manufacturer("SportSoft").Build();

                case CadenceDevice:
                    return builder.Name($"CadenceDevice {index}").Manufacturer("Vim.Perk").Build();

                case SpeedDevice:
                    return builder.Name($"SpeedDevice {index}").Manufacturer("Xlab").Build();

                case HeartRateDevice:
                    // Heart-rate devices are built without a manufacturer.
                    return builder.Name($"HeartRateDevice {index}").Build();
                
                default:
                    throw new InvalidOperationException($"Cannot create device {nameof(number)}: {number}");
            }
        }

        #endregion

        /// <summary>
        /// Maps table rows to commands. The power simulator service enables target power, target
        /// slope and resistance-control-type commands. Battery enables GetBatteryLevel. DeviceInfo
        /// with SensorLocation enables GetSensorLocation. Example: row 3 has no power service and
        /// no SensorLocation, so it gets only GetBatteryLevel; row 5 has no battery either and gets
        /// None.
        /// </summary>
        private static CommandType Services2Commands(IEnumerable<Guid> services, IEnumerable<Guid> characteristics = null)
        {
            CommandType result = CommandType.None;

            // An array argument is reused as is, another sequence is copied, and null becomes
            // empty.
            var servicesArray = services as Guid[] ?? services?.ToArray() ?? Array.Empty<Guid>();
            var characteristicsArray = characteristics as Guid[] ?? characteristics?.ToArray() ?? Array.Empty<Guid>();

            if (servicesArray.Contains(Simulators.Power))
            {
                result |= CommandType.SetTargetPower |
                          CommandType.SetTargetSlope |
                          CommandType.GetResistanceControlType |
                          CommandType.SetResistanceControlType;
            }

            if (servicesArray.Contains(Backend.Device.Ble.BleApi.Services.Battery))
            {
                result |= CommandType.GetBatteryLevel;
            }

            if (servicesArray.Contains(Backend.Device.Ble.BleApi.Services.DeviceInfo) && characteristicsArray.Contains(Ble.BleApi.Characteristics.SensorLocation))
            {
                result |= CommandType.GetSensorLocation;
            }

            return result;
        }

        /// <summary>
        /// Each simulator service adds one attribute, while DeviceInfo and Battery add none.
        /// Example: row 1 yields Power, Speed and Cadence.
        /// </summary>
        private static IEnumerable<SydenorAttribute> AttributesForServices(IEnumerable<Guid> services, IEnumerable<Guid> characteristics = null)
        {
            var result = new HashSet<SydenorAttribute>();

            var servicesArray = services as Guid[] ?? services?.ToArray() ?? Array.Empty<Guid>();

            if (servicesArray.Contains(Simulators.Power))
                result.Add(SydenorAttribute.Power);

            if (servicesArray.Contains(Simulators.Speed))
                result.Add(SydenorAttribute.Speed);

            if (servicesArray.Contains(Simulators.Cadence))
                result.Add(SydenorAttribute.Cadence);

            if (servicesArray.Contains(Simulators.HeartRate))
                result.Add(SydenorAttribute.HeartRate);

            return result;
        }
    }
}
