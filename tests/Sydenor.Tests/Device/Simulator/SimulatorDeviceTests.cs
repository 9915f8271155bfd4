/*
 * Checks the simulator adapter's scan and a simulated device that connects and reports power and
 * heart rate. The test class subscribes itself to its own event aggregator, which IoC hands to the
 * adapter, so every DeviceDiscoveredMessage the scan publishes lands in a dictionary keyed by
 * address. Wait runs engine frames until a condition holds, and Create builds devices without
 * xunit's synchronization context.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Messages;
using Sydenor.Backend.Device.Simulator;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Sydenor.Tests.Device.Simulator
{
    /// <summary>The simulator device adapter: its scan, and a simulated device connecting and giving values.</summary>
    [Collection("IoC")]
    public class SimulatorDeviceTests : IDisposable, IHandle<DeviceDiscoveredMessage>
    {
        private readonly EventAggregator messenger = new EventAggregator();
        /// <summary>
        /// Concurrent because the handler writes it while the test reads it during its polling.
        /// </summary>
        private readonly ConcurrentDictionary<string, DeviceInfo> discovered = new ConcurrentDictionary<string, DeviceInfo>();
        private readonly SimulatorDeviceAdapter adapter;

        public SimulatorDeviceTests()
        {
            Application.platform = RuntimePlatform.OSXPlayer;
            IoC.GetInstance = (type, key) => type == typeof(IEventAggregator) ? messenger : null;
            // Subscribing before the adapter exists ensures discoveries published during its setup
            // are not missed.
            messenger.Subscribe(this);
            adapter = new SimulatorDeviceAdapter(DeviceEnvironment.GetInstance());
        }

        public void Dispose() => adapter.Dispose();

        /// <summary>
        /// A device discovered again overwrites its earlier entry under the same address.
        /// </summary>
        public void Handle(DeviceDiscoveredMessage message) => discovered[message.DeviceInfo.Address] = message.DeviceInfo;

        private static bool Wait(Func<bool> condition, double seconds)
        {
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

        /// <summary>Creates the device outside xunit's synchronization context, which would make the test wait for
        /// the device's own hardware information sequence (async void, 17 s).</summary>
        private BaseDevice Create(DeviceInfo info)
        {
            var context = SynchronizationContext.Current;
            // Without the test's context, the device's information sequence does not post back to
            // it.
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                return adapter.CreateDevice(info);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }

        [Fact]
        public void ScannedSuperDeviceConnectsAndGivesValuesAroundItsPower()
        {
            Assert.True(adapter.StartScan());
            Assert.True(Wait(() => !discovered.IsEmpty, 5), "a simulated device discovered");
            // The scan is stopped before the device is created, so only what was found so far is
            // used.
            adapter.StopScan();
            var info = discovered["::NFA1::"];
            Assert.Equal("SuperDevice 1", info.Name);
            Assert.True(info.SupportsResistanceControl);

            var device = Create(info);
            // Asking the adapter again for the same info gives back the device it already holds.
            Assert.Same(device, adapter.CreateDevice(info));
            // A missing power value maps to NaN, which keeps the wait going until a real reading
            // arrives.
            Assert.True(Wait(() => device.ConnectionStatus == DeviceConnectionStatus.Connected
                                   && !double.IsNaN(device.CurrentValue(SydenorAttribute.Power)?.Value ?? double.NaN), 6),
                "connected with a power value");
            Assert.InRange(device.CurrentValue(SydenorAttribute.Power).Value, 120, 180);
            Assert.InRange(device.CurrentValue(SydenorAttribute.HeartRate).Value, 70, 210);
            Assert.True(device.SupportsCommands(CommandType.SetTargetGear));
        }
    }
}
