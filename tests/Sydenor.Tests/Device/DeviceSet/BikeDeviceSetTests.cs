/*
 * Checks that a bike device set built over one simulated device can be stored as data and rebuilt
 * from it, and that it passes on only the samples of the sources assigned to it. Each test gets a
 * new simulator adapter, built after IoC is pointed at a fresh event aggregator, and disposed
 * through IDisposable. Devices are always created through Create, so the simulator's setup runs
 * without xunit's synchronization context. The IoC collection keeps these tests from running in
 * parallel with others that replace the static IoC.GetInstance.
 */
using System;
using System.Linq;
using System.Threading;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Simulator;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.DeviceSet.Simulator;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Sydenor.Tests.Device.DeviceSet
{
    /// <summary>The bike's device set over a simulated device: its sources, its stored data and the samples it passes on.</summary>
    [Collection("IoC")]
    public class BikeDeviceSetTests : IDisposable
    {
        private readonly SimulatorDeviceAdapter adapter;

        public BikeDeviceSetTests()
        {
            Application.platform = RuntimePlatform.OSXPlayer;
            var messenger = new EventAggregator();
            // IoC resolves only the event aggregator and gives null for any other type.
            IoC.GetInstance = (type, key) => type == typeof(IEventAggregator) ? messenger : null;
            adapter = new SimulatorDeviceAdapter(DeviceEnvironment.GetInstance());
        }

        public void Dispose() => adapter.Dispose();

        /// <summary>Runs what creates simulated devices outside xunit's synchronization context, which would make the
        /// test wait for each device's own hardware information sequence (async void, 17 s).</summary>
        private static T OutsideTestContext<T>(Func<T> create)
        {
            var context = SynchronizationContext.Current;
            // With no context, the device's async continuations run on the thread pool instead of
            // being posted back to the test's context.
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                return create();
            }
            finally
            {
                // Restored in finally, so a throwing create still leaves the test's context in
                // place.
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }

        private BaseDevice Create(DeviceInfo info) => OutsideTestContext(() => adapter.CreateDevice(info));

        [Fact]
        public void DeviceSetIsStoredAsDataAndCreatedAgainFromIt()
        {
            var device = Create(adapter.GenerateDiscoveredDevice(0));
            // The same device fills two sources and also backs the resistance controller.
            var set = new BikeDeviceSet
            {
                PowerSource = device,
                HeartRateSource = device,
                ResistanceController = new ResistanceController(device),
            };
            Assert.True(set.ReadyForTraining);
            // SourceDevices lists the shared device once, not once per role.
            Assert.Equal(new[] { device }, set.SourceDevices);

            ISampleSourceSerializable serializable = set;
            var data = Assert.IsType<BikeDeviceSetData>(serializable.ToData());
            Assert.Equal(SampleSourceType.BikeDeviceSet, data.Type);
            Assert.Equal("::NFA1::", data.PowerSource.Devices.Single().Address);
            // The cadence source was never set, so its data stays null instead of being an empty
            // entry.
            Assert.Null(data.CadenceSource);

            var again = Assert.IsType<BikeDeviceSet>(SampleSourceFactory.CreateSource(data, adapter));
            // The factory resolves the stored address through the adapter, which returns the
            // instance it already created rather than a new device.
            Assert.Same(device, again.PowerSource.SourceDevices.Single());
            Assert.Same(device, again.ResistanceController.Device);
            Assert.Null(again.CadenceSource);
        }

        [Fact]
        public void DeviceSetPassesOnValidSamplesOfItsSources()
        {
            var device = Create(adapter.GenerateDiscoveredDevice(0));
            var set = new BikeDeviceSet { PowerSource = device };

            // Polls for up to 6 s, running engine frames so the simulated device can produce
            // samples.
            var end = DateTime.UtcNow.AddSeconds(6);
            while (set.CurrentValue(SydenorAttribute.Power) == null && DateTime.UtcNow < end)
            {
                PlayerLoop.RunFrame();
                Thread.Sleep(10);
            }
            // The test expects the simulated power to fall between 120 and 180.
            Assert.InRange(set.CurrentValue(SydenorAttribute.Power).Value, 120, 180);
            // The device also gives heart rate, but heart rate was not assigned as a source here,
            // so the set gives no value for it.
            Assert.Null(set.CurrentValue(SydenorAttribute.HeartRate));
        }
    }
}
