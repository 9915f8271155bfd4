using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Ble;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Messages;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Sydenor.Tests.Device.Ble
{
    /// <summary>
    /// The BLE backend (BleDeviceAdapter, BleOsxHwInterface, BleDevice and its services) against the native
    /// plugin's stand-in and its simulated trainer, heart-rate strap and speed/cadence sensor.
    /// </summary>
    [Collection("IoC")]
    public class BlePluginTests : IDisposable, IHandle<DeviceDiscoveredMessage>
    {
        /// <summary>
        /// Addresses of the simulated peripherals; the scan test expects exactly these three keys.
        /// </summary>
        private const string Trainer = "5D1E0001-0000-4000-8000-53494D554C41";
        private const string HeartRateStrap = "5D1E0002-0000-4000-8000-53494D554C41";
        private const string SpeedCadenceSensor = "5D1E0003-0000-4000-8000-53494D554C41";

        private readonly EventAggregator messenger = new EventAggregator();
        /// <summary>
        /// Written from the discovery handler and read by the test, keyed by address so repeated
        /// advertisements overwrite one entry.
        /// </summary>
        private readonly ConcurrentDictionary<string, DeviceInfo> discovered = new ConcurrentDictionary<string, DeviceInfo>();
        private readonly BleDeviceAdapter adapter;

        public BlePluginTests()
        {
            // Set before the adapter is built, so the backend sees a macOS player.
            Application.platform = RuntimePlatform.OSXPlayer;
            // Any lookup other than the event aggregator returns null.
            IoC.GetInstance = (type, key) => type == typeof(IEventAggregator) ? messenger : null;
            messenger.Subscribe(this);
            adapter = new BleDeviceAdapter(DeviceEnvironment.GetInstance());
            // The constructor fails the test if the adapter does not turn on within the default
            // five seconds.
            Assert.True(Wait(() => adapter.State == DeviceAdapterState.On), "the adapter is on");
        }

        public void Dispose()
        {
            adapter.Dispose();
            // A frame after Dispose lets the adapter's teardown be processed.
            PlayerLoop.RunFrame();
        }

        public void Handle(DeviceDiscoveredMessage message) => discovered[message.DeviceInfo.Address] = message.DeviceInfo;

        /// <summary>Runs frames until the condition holds or the time is up.</summary>
        private static bool Wait(Func<bool> condition, double seconds = 5)
        {
            // Polls by wall clock, not frame count; each round runs one frame and sleeps 10 ms,
            // and false on timeout lets the caller's assert name what was not reached.
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                    return false;
                PlayerLoop.RunFrame();
                Thread.Sleep(10);
            }
            return true;
        }

        private BaseDevice Connect(string address)
        {
            var device = adapter.CreateDevice(new DeviceInfo.DeviceInfoBuilder(ConnectionInterface.BLE, address).Build());
            Assert.NotNull(device);
            // CreateDevice returns the device before it is connected, so the status is awaited.
            Assert.True(Wait(() => device.ConnectionStatus == DeviceConnectionStatus.Connected), "connected");
            return device;
        }

        /// <summary>
        /// Null when the device has no current value for that attribute, which makes the
        /// comparisons in the waits false.
        /// </summary>
        private static double? Value(BaseDevice device, SydenorAttribute attribute) =>
            device.CurrentValue(attribute)?.Value;

        [Fact]
        public void ScanFindsTheSimulatedPeripherals()
        {
            Assert.True(adapter.StartScan());
            // The count is at least three because the dictionary keeps one entry per address; the
            // exact set is checked after the scan stops.
            Assert.True(Wait(() => discovered.Count >= 3), "three peripherals advertised");
            adapter.StopScan();

            Assert.Equal(new[] { Trainer, HeartRateStrap, SpeedCadenceSensor }, discovered.Keys.OrderBy(k => k));
            Assert.Equal("Sydenor Sim Trainer", discovered[Trainer].Name);
            Assert.All(discovered.Values, info => Assert.Equal(ConnectionInterface.BLE, info.Interface));
            Assert.NotNull(adapter.SignalStrength(Trainer));
        }

        [Fact]
        public void PeripheralUnknownToThePluginGivesNoDevice()
        {
            var info = new DeviceInfo.DeviceInfoBuilder(ConnectionInterface.BLE, "5D1E00FF-0000-4000-8000-53494D554C41").Build();
            // An address the plugin does not simulate gives no device and leaves the adapter's
            // device list empty.
            Assert.Null(adapter.CreateDevice(info));
            Assert.Empty(adapter.GetDevices());
        }

        [Fact]
        public void TrainerReportsPowerCadenceSpeedAndDeviceInformation()
        {
            var trainer = Connect(Trainer);
            // Device information arrives separately from the readings, so SwRevision is awaited
            // too before the fields are checked.
            Assert.True(Wait(() => Value(trainer, SydenorAttribute.Power) > 0 && Value(trainer, SydenorAttribute.Cadence) > 0
                                   && Value(trainer, SydenorAttribute.Speed) > 0
                                   && trainer.DeviceHwData.SwRevision != null), "readings and device information");

            Assert.InRange(Value(trainer, SydenorAttribute.Cadence).Value, 75, 95);
            Assert.InRange(Value(trainer, SydenorAttribute.Speed).Value, 2, 20);
            Assert.Equal("Sydenor", trainer.DeviceHwData.Manufacturer);
            Assert.Equal("SIM-T1", trainer.DeviceHwData.Model);
            Assert.Equal("T-0001", trainer.DeviceHwData.Serial);
            Assert.Equal("1.2.0", trainer.DeviceHwData.FwRevision);
            Assert.True(trainer.SupportsCommands(CommandType.SetTargetPower | CommandType.SetTargetSlope));
        }

        [Fact]
        public void HeartRateStrapAndSensorReportTheirValuesAndBattery()
        {
            var strap = Connect(HeartRateStrap);
            var sensor = Connect(SpeedCadenceSensor);
            // Both devices are polled in one wait, since their readings and battery levels arrive
            // independently.
            Assert.True(Wait(() => Value(strap, SydenorAttribute.HeartRate) > 0 && strap.DeviceHwData.Battery != null
                                   && Value(sensor, SydenorAttribute.Speed) > 0 && Value(sensor, SydenorAttribute.Cadence) > 0
                                   && sensor.DeviceHwData.Battery != null), "readings and battery");

            Assert.InRange(Value(strap, SydenorAttribute.HeartRate).Value, 100, 180);
            Assert.Equal(95, strap.DeviceHwData.Battery);
            Assert.InRange(Value(sensor, SydenorAttribute.Cadence).Value, 75, 100);
            Assert.Equal(80, sensor.DeviceHwData.Battery);
        }

        [Fact]
        public void TargetPowerAndSlopeChangeTheReportedPower()
        {
            var trainer = Connect(Trainer);
            // Command support is awaited because it is known only after connecting.
            Assert.True(Wait(() => trainer.SupportsCommands(CommandType.SetTargetPower)), "controllable");
            var control = new ResistanceController(trainer);

            // Wait retries the send until SetTargetPower returns true.
            Assert.True(Wait(() => control.SetTargetPower(260)), "target power sent");
            // Allows up to 10 s for the power to come within 5 W of 260.
            Assert.True(Wait(() => Math.Abs(Value(trainer, SydenorAttribute.Power).GetValueOrDefault() - 260) < 5, 10),
                "the power reaches the target");

            double? slope = null;
            // The callback stores the slope the trainer answers with; its value is compared to
            // four decimal places.
            Assert.True(Wait(() => trainer.SendCommand(CommandFactory.SetTargetSlope(0.08, (s, v) => slope = v))), "slope sent");
            Assert.True(Wait(() => slope != null), "slope answered");
            Assert.Equal(0.08, slope.Value, 4);
            // After the 8 % slope the power is expected to climb past 300 W, above the 260 W
            // target set before.
            Assert.True(Wait(() => Value(trainer, SydenorAttribute.Power) > 300, 10), "uphill takes more power");
        }
    }
}
