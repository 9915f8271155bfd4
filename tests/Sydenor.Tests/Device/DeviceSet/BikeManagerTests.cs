/*
 * Checks that a bike manager stores the user's paired trainer and resistance controller, restores
 * them in a later manager for the same user, and clears them again. The constructor loads the app
 * config once per class, points IoC at a fresh messenger, a minimal user manager and a storage
 * manager, and then waits until the main device adapter reports On. Wait drives the engine by
 * running frames, because connection and state changes only advance while frames run.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Device;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Storage;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Device;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Sydenor.Tests.Device.DeviceSet
{
    /// <summary>Pairing and unpairing the simulated BLE trainer with the user's bike, kept in the user's storage.</summary>
    [Collection("IoC")]
    public class BikeManagerTests : IDisposable
    {
        private const string Trainer = "5D1E0001-0000-4000-8000-53494D554C41";

        /// <summary>
        /// Minimal user manager: its only data is a weight of 70, and every save or settings change
        /// is ignored.
        /// </summary>
        private sealed class User : IUserManager
        {
            public UserData GetUser() => new UserData { Weight = 70 };
            public void SaveUser(UserData user, bool noSync = false) { }
            public UserSettingsData GetSettings() => new UserSettingsData();
            public void ChangeSettingsIf(Func<UserSettingsData, bool> changeFunc) { }
            public Task RefreshAsync() => Task.CompletedTask;
        }

        /// <summary>
        /// Random.Next excludes its upper bound, so the id lies between 1000 and 99999.
        /// </summary>
        private readonly int userId = new System.Random().Next(1000, 100000);
        private readonly MainDeviceAdapter adapter;

        static BikeManagerTests() => AppConfig.Load();

        public BikeManagerTests()
        {
            Application.platform = RuntimePlatform.OSXPlayer;
            var messenger = new EventAggregator();
            var user = new User();
            var storage = new StorageManager();
            IoC.GetInstance = (type, key) =>
                type == typeof(IEventAggregator) ? messenger :
                type == typeof(IUserManager) ? user :
                type == typeof(IStorageManager) ? (object)storage : null;
            adapter = new MainDeviceAdapter(DeviceEnvironment.GetInstance());
            // Fails construction if the adapter is not on within the default 5 s.
            Assert.True(Wait(() => adapter.State == DeviceAdapterState.On), "the adapter is on");
        }

        public void Dispose() => adapter.Dispose();

        /// <summary>
        /// The condition is checked before each frame, so a condition that already holds returns
        /// true without running a frame. It returns false once the deadline passes.
        /// </summary>
        private static bool Wait(Func<bool> condition, double seconds = 5)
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

        [Fact]
        public void PairedTrainerIsKeptForTheUserAndUnpairedAgain()
        {
            var manager = new BikeManager(userId, DeviceEnvironment.GetInstance(), adapter);
            var trainer = adapter.CreateDevice(new DeviceInfo.DeviceInfoBuilder(ConnectionInterface.BLE, Trainer).Build());
            Assert.True(Wait(() => trainer.IsConnected), "connected");

            manager.SetSource(DeviceSourceType.Power, trainer);
            manager.SetControllable(new ResistanceController(trainer));
            // The manager refuses the trainer as heart-rate source with an ArgumentException, and
            // the test expects the earlier pairings to stay as they were.
            Assert.Throws<ArgumentException>(() => manager.SetSource(DeviceSourceType.HeartRate, trainer));
            Assert.Equal(Trainer, manager.BikeData.BikeDeviceSet.PowerSource.Devices.Single().Address);
            // Disposing ends this session. The pairing must already be in storage for the next
            // manager to find it.
            manager.Dispose();

            // the next session of the user finds the trainer paired
            var again = new BikeManager(userId, DeviceEnvironment.GetInstance(), adapter);
            Assert.Equal(Trainer, again.DeviceSet.PowerSource.SourceDevices.Single().Address);
            Assert.Equal(Trainer, again.DeviceSet.ResistanceController.Device.Address);
            Assert.True(again.DeviceSet.ReadyForTraining);

            // Passing null unpairs. Both the stored data and the live set must lose the source and
            // the controller.
            again.SetSource(DeviceSourceType.Power, null);
            again.SetControllable(null);
            Assert.Null(again.BikeData.BikeDeviceSet.PowerSource);
            Assert.Null(again.BikeData.BikeDeviceSet.ResistanceControlDevice);
            Assert.False(again.DeviceSet.ReadyForTraining);
            again.Dispose();
        }
    }
}
