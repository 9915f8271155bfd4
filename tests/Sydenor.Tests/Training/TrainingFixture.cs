/*
 * Builds the services a training needs and keeps them in Caliburn's IoC for one test. These are an
 * event aggregator, the recording activity manager, storage, a user manager, and a BikeManager
 * whose power source and resistance control are a simulator device. The constructor binds the
 * frame loop to the current thread and installs the lookup. It then creates the device and runs
 * frames until the bike reports power. Route, User and RunUntil are static helpers for building
 * data and driving frames with a timeout, and Dispose releases the bike.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Simulator;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Storage;
using Sydenor.Backend.User;
using Sydenor.UI.Device;
using UnityEngine;
using UnityEngine.Headless;

namespace Sydenor.Tests.Training
{
    /// <summary>What a training takes from the container: the bike's devices on the simulator (a trainer giving
    /// 150 W), the user, and an activity manager that keeps what it is given to save and send.</summary>
    sealed class TrainingFixture : IDisposable
    {
        public readonly BikeManager Bike;
        public readonly RecordingActivityManager Activities = new RecordingActivityManager();

        /// <summary>
        /// The static constructor loads the app configuration once, before the first fixture is
        /// built.
        /// </summary>
        static TrainingFixture() => AppConfig.Load();

        public TrainingFixture(UserData user = null)
        {
            Application.platform = RuntimePlatform.OSXPlayer;
            // xunit's synchronization context stays: its own awaits after the test would wait for frames
            var xunitContext = SynchronizationContext.Current;
            PlayerLoop.BindToCurrentThread();
            SynchronizationContext.SetSynchronizationContext(xunitContext);
            var messenger = new EventAggregator();
            var services = new Dictionary<Type, object>
            {
                [typeof(IEventAggregator)] = messenger,
                [typeof(IActivityManager)] = Activities,
                [typeof(IStorageManager)] = new StorageManager(),
            };
            // The lookup reads the dictionary on each call, so services added to it later are
            // still found, and unknown types give null.
            IoC.GetInstance = (type, key) => services.TryGetValue(type, out var service) ? service : null;
            // Without a user argument, the main user is anna with id 7.
            services[typeof(IUserManager)] = new UserManager(user ?? User(7, "anna"), true);
            var adapter = new MainDeviceAdapter(DeviceEnvironment.GetInstance());
            Bike = new BikeManager(7, deviceAdapter: adapter) { UseSimulator = true };
            services[typeof(BikeManager)] = Bike;

            // Single throws unless exactly one simulator adapter is registered.
            var simulator = (SimulatorDeviceAdapter)adapter.GetAdapters(ConnectionInterface.Simulator).Single();
            // outside xunit's synchronization context, which would wait for the device's own async start
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            BaseDevice device;
            try
            {
                device = adapter.CreateDevice(simulator.GenerateDiscoveredDevice(SimulatorDeviceAdapter.SuperDevice));
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
            Bike.SetSource(DeviceSourceType.Power, device);
            Bike.SetControllable(new ResistanceController(device));
            // Waits up to 6 s for a power value, but the result is not checked, so the constructor
            // returns even if none arrived.
            RunUntil(() => Bike.DeviceSet.CurrentValue(SydenorAttribute.Power) != null, 6);
        }

        public static UserData User(int id, string name) =>
            new UserData { Id = id, Username = name, Weight = 70, Ftp = 200, SkinColor = "E0AB69", JerseyColor = "FF0000" };

        /// <summary>A straight route of 1 km rising 20 m, with a split at 400 m.</summary>
        public static RouteDetailData Route(int id = 1)
        {
            // Eleven points for i = 0 to 10, each 100 apart, so distance runs 0 to 1000 and
            // altitude 1000 to 1020.
            var geometry = Enumerable.Range(0, 11).Select(i => new RouteGeometryPointData
            {
                Latitude = 46.5 + i * 0.0008993, Longitude = 10.4, Distance = i * 100, Altitude = 1000 + 2 * i,
            }).ToList();
            return new RouteDetailData
            {
                Id = id,
                RouteInfo = new RouteInfoData { Id = id, Name = "Test climb", Length = 1000 },
                Geometry = geometry,
                Splits = new List<RouteDetailSplitData> { new RouteDetailSplitData { Distance = 400, Name = "Split 1" } },
            };
        }

        /// <summary>Runs frames (and step, if given) until done or the seconds have passed; whether it got done.</summary>
        public static bool RunUntil(Func<bool> done, double seconds, Action step = null)
        {
            // done is checked before the deadline, so a condition already met returns true without
            // running a frame. Each pass otherwise runs a frame, then step, then sleeps 20 ms.
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!done())
            {
                // A timeout returns false rather than failing, leaving callers to assert it or
                // ignore it.
                if (DateTime.UtcNow > end)
                    return false;
                PlayerLoop.RunFrame();
                step?.Invoke();
                Thread.Sleep(20);
            }
            return true;
        }

        public void Dispose() => Bike.Dispose();

        /// <summary>
        /// Keeps activities in memory. Save and StartImport add to their lists under a lock on that
        /// list. The other members do nothing, return completed tasks, or expose Saved.
        /// </summary>
        public sealed class RecordingActivityManager : IActivityManager
        {
            public readonly List<ActivityData> Saved = new List<ActivityData>();
            public readonly List<ActivityData> Sent = new List<ActivityData>();

            public void Save(ActivityData activity)
            {
                lock (Saved)
                {
                    // A LocalId of 0 becomes Count + 1, so the first activity saved gets 1 and the
                    // third gets 3, while a nonzero id is kept.
                    if (activity.LocalId == 0)
                        activity.LocalId = Saved.Count + 1;
                    Saved.Add(activity);
                }
            }

            public void StartImport(ActivityData activity)
            {
                lock (Sent) Sent.Add(activity);
            }

            public void Init() { }
            /// <summary>
            /// The list itself is returned, so callers also see later saves.
            /// </summary>
            public IReadOnlyList<ActivityData> GetAllNotImported() => Saved;
            public void DeleteActivity(ActivityData activity) { }
            public Task<ActivityApiData> GetActivityFromApi(int id) => Task.FromResult<ActivityApiData>(null);
            public Task RefreshAsync() => Task.CompletedTask;
        }
    }
}
